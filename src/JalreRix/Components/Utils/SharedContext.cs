/*
 * Holds a user data folder path under roaming application data, ending in a backslash, and Init
 * does nothing.
 */
using System;

namespace JalreRix.Components.Utils
{
    internal class SharedContext : Singleton<SharedContext>
    {
        private string userDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SolraTia\\";
        public void Init()
        {

        }
        public string UserDataPath => this.userDataPath;
    }
}
