/*
 * Encrypts configured properties of an object in place through one shared manager. The runtime
 * type's simple name is used as the table and each public property name as a field.
 * LoadConfiguration replaces that manager with one built from a named file.
 */
using System;
using System.Reflection;
using soldera.Normalize.Encryption.Common;

namespace soldera.Normalize.Encryption
{
    public class Encryptor
    {
        /// <summary>
        /// Built with the default configuration file when the class is first used.
        /// </summary>
        static FilterManager manager = new EncryptionManager();
        public static object Encrypt(object o)
        {
            Type t = o.GetType();
            if (manager.CheckTable(t.Name))
            {
                // The chain is set up only for configured tables; for other types CheckField looks
                // under a table that is not listed.
                manager.InitFilterChain(t.Name);
            }
            PropertyInfo[] properties = t.GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                if (manager.CheckField(properties[i].Name, t.Name))
                {
                    // A null property value is left as it is; the processed string is written back, so
                    // the property must accept a string.
                    object value = properties[i].GetValue(o, null);
                    if (value != null)
                    {
                        properties[i].SetValue(o, manager.Process(value.ToString()), null);
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// The new manager is used by every later Encrypt call.
        /// </summary>
        public static void LoadConfiguration(String fileName)
        {
            manager = new EncryptionManager(fileName);
        }
    }
}
