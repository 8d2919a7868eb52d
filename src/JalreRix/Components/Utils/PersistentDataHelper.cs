/*
 * Persists small settings in two ways. PersistentDataHelper stores strings as UTF-8 files in
 * per-user, per-application isolated storage, one file per key, with typed properties over fixed
 * keys. PersistentProperty<T> holds one value-type setting. It loads that setting at construction
 * from an AES-encrypted file in the app's roaming Settings folder and writes it back whenever
 * Value changes. A file that cannot be decrypted or converted is deleted and replaced in memory by
 * default(T).
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace JalreRix.Components.Utils
{
    public class PersistentDataHelper
    {
        /// <summary>
        /// Each get reads the storage file and each set rewrites it, with no in-memory cache. Every
        /// property is a string, even flag-like ones such as IsSmartMode, so callers compare text.
        /// </summary>
        public static string DeviceID
        {
            get
            {
                return LoadData("DeviceIDKey");
            }
            set
            {
                SaveData("DeviceIDKey", value);
            }
        }

        public static string UserToken
        {
            get
            {
                return LoadData("UserTokenKey");
            }
            set
            {
                SaveData("UserTokenKey", value);
            }
        }

        public static string IsSmartMode
        {
            get
            {
                return LoadData("IsSmartMode");
            }
            set
            {
                SaveData("IsSmartMode", value);
            }
        }

        public static string AgreementAccepted
        {
            get
            {
                return LoadData("AgreementAccepted");
            }
            set
            {
                SaveData("AgreementAccepted", value);
            }
        }

        public static string FirstShowDynamic
        {
            get
            {
                return LoadData("FirstShowDynamic");
            }
            set
            {
                SaveData("FirstShowDynamic", value);
            }
        }

        public static string CheckVersionDate
        {
            get
            {
                return LoadData("CheckVersionDate");
            }
            set
            {
                SaveData("CheckVersionDate", value);
            }
        }

        public static void SaveData(string key, string value)
        {
            // Assigning null is ignored and leaves the stored value in place. DeleteData is the
            // way to remove a key.
            if (value == null) return;
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(key, FileMode.Create, storage))
                {
                    byte[] data = Encoding.UTF8.GetBytes(value);
                    stream.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Returns null for a missing key unless defaultValue is given. An existing file is
        /// returned as read, even when its content is empty.
        /// </summary>
        public static string LoadData(string key, string defaultValue = null)
        {
            string value = null;
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storage.FileExists(key))
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(key, FileMode.Open, storage))
                    {
                        byte[] data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        value = Encoding.UTF8.GetString(data);
                    }
                }
            }
            if (value == null && defaultValue != null) return defaultValue;
            return value;
        }

        public static void DeleteData(string key)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storage.FileExists(key))
                {
                    storage.DeleteFile(key);
                }
            }
        }
    }

    public class PersistentProperty<T> where T : struct
    {
        private readonly string _fileName;
        private T _value;

        /// <summary>
        /// The file name is the Base64 of propertyName + ".file", so "a" is stored as "YS5maWxl"
        /// under the roaming Settings folder. A missing file gives defaultValue, while an
        /// unreadable one gives default(T) through LoadValue.
        /// </summary>
        public PersistentProperty(string propertyName, T defaultValue = default)
        {
            string saveName = propertyName + ".file";
            string fixFileName = EncryptionHelper.EncryptFileName(saveName);
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), JalreRix.Data.AppConfig.AppName, "Settings");

            Directory.CreateDirectory(folder);
            _fileName = Path.Combine(folder, fixFileName);

            if (File.Exists(_fileName))
            {
                _value = this.LoadValue();
            }
            else
            {
                _value = defaultValue;
            }
        }

        public T Value
        {
            get => _value;
            set
            {
                // Assigning an equal value skips the disk write, and a changed value is saved at
                // once.
                if (!_value.Equals(value))
                {
                    this._value = value;
                    this.SaveValue(value);
                }
            }
        }
        public void Increment() // 扩展功能，自增
        {
            // Uses dynamic dispatch, so it works for numeric T such as int. For a T without a +
            // int operator it throws RuntimeBinderException at run time.
            Value = (dynamic)Value + 1;
        }

        private void SaveValue(T value)
        {
            try
            {
                using FileStream fs = new(_fileName, FileMode.Create, FileAccess.Write);
                using BinaryWriter writer = new(fs);

                // 将 T 类型的值转换成字符串，然后加密
                byte[] encryptedData = EncryptionHelper.Encrypt(value.ToString());
                // Write(byte[]) writes the raw bytes with no length prefix, which is why LoadValue
                // reads back the whole file length. Write errors are swallowed, so the in-memory
                // value can differ from the file.
                writer.Write(encryptedData);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The stored text comes from T.ToString() and is parsed back with Convert.ChangeType. For
        /// example, an int 3 is stored as "3" and a bool true as "True".
        /// </summary>
        private T LoadValue()
        {
            try
            {
                using FileStream fs = new(_fileName, FileMode.Open, FileAccess.Read);
                using BinaryReader reader = new(fs);

                // 解密字节流
                string decryptedString = EncryptionHelper.Decrypt(reader.ReadBytes((int)fs.Length));

                // 尝试转换为 T 类型
                return (T)Convert.ChangeType(decryptedString, typeof(T));
            }
            catch (Exception)
            {
                // 删除解密失败的文件
                this.DeleteFile();

                // 返回默认值
                return default;
            }
        }

        private void DeleteFile()
        {
            try
            {
                if (File.Exists(this._fileName))
                {
                    File.Delete(_fileName);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
