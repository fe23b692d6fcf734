/*
 * Static helpers that create, test, read and delete subkeys and string values under
 * HKEY_CURRENT_USER. Each call opens the key it needs itself, so calls can come in any order.
 */
using Microsoft.Win32;

namespace soldera.Extractor.Util
{
    /// <summary>
    /// 对注册表HKEY_CURRENT_USER键的操作
    /// </summary>
    static class RegistryUtil
    {
        #region 增加注册表项 
        /// <summary>      
        ///  在注册表HKEY_CURRENT_USER下面增加新的
        ///   键值对      
        /// </summary>      
        /// <param name="subKey">注册表中所建项的名称</param>      
        /// <param name="strName">注册表中值的名称</param>      
        /// <param name="strValue">注册表中值的内容</param> 
        public static void SaveRegistry(string subKey, string strName, string strValue)
        {
            // CreateSubKey opens the subkey for writing, creating it first if it is missing; the
            // value is stored as a string.
            RegistryKey sAppName = Registry.CurrentUser.CreateSubKey(subKey);
            sAppName.SetValue(strName, strValue);
            sAppName.Close();
        }
        #endregion

        #region 判断指定注册表项是否存在

        /// <summary>    
        ///    判断指定注册表项是否存在    
        /// </summary>    
        /// <param name="subKey">注册表中子项的名称</param> 
        public static bool SubkeyExists(string subKey)
        { 
            // Opens read-only; a null result means the subkey is absent.
            RegistryKey sAppName = Registry.CurrentUser.OpenSubKey(subKey);
            if (sAppName == null)
                return false;
            else 
                return true;
        }
        #endregion

        #region 读取注册表信息

        /// <summary>      
        /// 读取HKEY_CURRENT_USER下面
        /// 子项下的某个键值对
        /// </summary>      
        /// <param name="subKey">注册表中子项的名称 </param>      
        /// <param name="strName">键值对的名称</param>
        public static object ReadRegistry(string subKey, string strName)
        {
            object objReturn;
            // A missing subkey and a missing value both return "", so callers cannot tell them
            // apart from a stored empty string.
            RegistryKey sAppName = Registry.CurrentUser.OpenSubKey(subKey);
            if (sAppName == null) 
            { 
                return ""; 
            } 
            if (sAppName.GetValue(strName) != null)
            {
                objReturn = sAppName.GetValue(strName);
            }
            else
            {
                objReturn = "";
            }
            sAppName.Close();
            return objReturn;
        }
        #endregion

        #region 删除注册表子项

        /// <summary>      
        /// 删除注册表子项
        /// </summary>      
        /// <param name="strKey">注册表中所建项的名称 </param>      
        public static void DeleteRegistry(string strKey)
        {
            // DeleteSubKey throws if the subkey does not exist or still has child subkeys.
            Registry.CurrentUser.DeleteSubKey(strKey); 
        }
        #endregion

        #region 删除注册表子项下指定的键

        /// <summary>     
        /// 删除子项下的某个键值对
        /// </summary>      
        /// <param name="subKey">注册表中所建项的名称</param>      
        /// <param name="strName">键值对的名称</param>
        public static void DeleteSubRegistry(string subKey, string strName)
        {
            // CreateSubKey leaves an empty subkey behind if none existed; passing false to
            // DeleteValue means a missing value does not throw.
            RegistryKey sAppName = Registry.CurrentUser.CreateSubKey(subKey);
            sAppName.DeleteValue(strName, false);
        }
        #endregion
    }
}
