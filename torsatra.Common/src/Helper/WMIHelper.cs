using System;
using System.Management;
using torsatra.Common.WMI;

namespace torsatra.Common.Helper
{
    /// <summary>
    /// Registry reads through WMI's StdRegProv, locally or on a remote host.
    /// </summary>
    public static class WMIHelper
    {
        /// <summary>
        /// Registry hives, with the values StdRegProv expects.
        /// </summary>
        public enum BaseKey : uint
        {
            HKEY_LOCAL_MACHINE = 0x80000002
        }

        public enum ValueType
        {
            STRING,
            EXPANDED_STRING,
            DWORD
        }

        /// <summary>
        /// Connects to the root\default namespace of the host, where StdRegProv lives.
        /// </summary>
        public static ManagementScope Connect(string userName, string password, string host, bool enablePrivileges)
        {
            using (WMIConnection conn = new WMIConnection(host, userName, password, enablePrivileges))
            {
                conn.CreateWMIPath(@"\root\default");
                return conn.CreateWMIScope();
            }
        }

        /// <summary>
        /// The value as text; null when the key or value does not exist.
        /// </summary>
        public static string GetValue(ManagementScope scope, BaseKey baseKey, string keyPath, string valueName, ValueType valueType)
        {
            using (ManagementClass registry = new ManagementClass(scope, new ManagementPath("StdRegProv"), null))
            {
                string method = valueType == ValueType.DWORD ? "GetDWORDValue" : valueType == ValueType.EXPANDED_STRING ? "GetExpandedStringValue" : "GetStringValue";
                ManagementBaseObject inParams = registry.GetMethodParameters(method);
                inParams["hDefKey"] = (uint)baseKey;
                inParams["sSubKeyName"] = keyPath;
                inParams["sValueName"] = valueName;
                ManagementBaseObject outParams = registry.InvokeMethod(method, inParams, null);
                if (Convert.ToUInt32(outParams["ReturnValue"]) != 0)
                {
                    return null;
                }
                object value = outParams[valueType == ValueType.DWORD ? "uValue" : "sValue"];
                return value == null ? null : value.ToString();
            }
        }
    }
}
