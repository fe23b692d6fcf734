/*
 * Wraps the process-wide MemoryCache.Default with absolute expiry measured in hours and with typed
 * reads that swallow errors. It also reads the expiry length from an optional text file beside the
 * application binaries, in the same hour unit that Set's expiration argument takes.
 */
using System;
using System.Runtime.Caching;
using System.IO;
using SOLDERALog;

namespace torsatra.Common.Util
{
    public static class CacheUtil
    {
        /// <summary>
        /// Get Cache expiration time, unit: hours, default value: 2 hours
        /// </summary>
        /// <returns></returns>
        public static int GetCacheExpirationTime()
        {
            // Default used when the file is missing or holds no positive value.
            int expirationTime = 2;
            // The file is opened and parsed again on every call, and nothing is kept between
            // calls.
            string file = Path.Combine(FileUtil.GetAppHomeBinPath(), @"CacheExpiration.txt");
            SOLDERALogger.SETUP.DebugFormat("The cache expiration setting file is [{0}]", file);
            if (File.Exists(file))
            {
                using (StreamReader sr = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read)))
                {
                    string strTime = sr.ReadToEnd();
                    int timeValue = CommonUtil.GetObjTranNull<int>(strTime);
                    // Only a converted value above zero replaces the default, so a file holding 6
                    // gives 6 hours, while 0 or -3 keeps 2.
                    if (timeValue > 0)
                    {
                        expirationTime = timeValue;
                    }
                }
            }
            SOLDERALogger.SETUP.DebugFormat("The cache expiration setting is [{0}] hours", expirationTime);
            return expirationTime;
        }

        public static void Set(string key, object obj, int expiration)
        {
            var memoryCache = MemoryCache.Default;
            // Expiry counts from the current local time, so expiration 2 set at 10:00 expires at
            // 12:00. Setting a key that already exists replaces both its value and its policy.
            var item = new CacheItemPolicy
            {
                AbsoluteExpiration = DateTime.Now.AddHours(expiration)
            };
            memoryCache.Set(key, obj, item);
        }

        public static T Get<T>(string key)
        {
            try
            {
                var memoryCache = MemoryCache.Default;
                var item = memoryCache[key];
                // A missing key gives a null item, which is passed to GetObjTranNull like any
                // other value. Any exception from the lookup or the conversion is logged and
                // becomes default(T).
                return CommonUtil.GetObjTranNull<T>(item);
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Warn("Error occurred when getting cache value: ", ex);
                return default(T);
            }
        }

        public static bool IsKeyExists(string key)
        {
            var memoryCache = MemoryCache.Default;
            return memoryCache.Contains(key);
        }
    }
}
