// Stand-in for the program's own registry helper Utility.ModifyRegistry, which is not part of this
// library: only the members the library calls, reading the real registry.
using Microsoft.Win32;

namespace Utility.ModifyRegistry
{
    public class ModifyRegistry
    {
        public RegistryKey BaseRegistryKey { get; set; }
        public string SubKey { get; set; }

        /// <summary>
        /// The string stored under BaseRegistryKey\SubKey as name, or null where key or value is missing.
        /// </summary>
        public string Read(string name)
        {
            using (RegistryKey key = BaseRegistryKey.OpenSubKey(SubKey))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }
    }
}
