using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;

namespace InstInterface
{
    public static class RegistryActions
    {
        /// <summary>
        /// Opens every subkey of the key for reading; a null key has none.
        /// </summary>
        public static List<RegistryKey> GetSubKeys(RegistryKey key)
        {
            if (key == null)
            {
                return new List<RegistryKey>();
            }
            return key.GetSubKeyNames().Select(name => key.OpenSubKey(name)).ToList();
        }
    }
}
