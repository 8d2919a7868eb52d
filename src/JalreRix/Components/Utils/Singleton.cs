/*
 * Gives each class T one lazily created shared instance through Instance. Double-checked locking
 * ensures that concurrent first calls construct T only once. T's public parameterless constructor
 * is still callable elsewhere.
 */
namespace JalreRix.Components.Utils
{
    public class Singleton<T> where T : class, new()
    {
        private static readonly object lockObject = new(); // 线程安全锁
        private static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObject) // 线程安全
                    {
                        if (instance == null)
                        {
                            instance = new T();
                        }
                    }
                }
                return instance;
            }
        }
    }
}
