/*
 * Reads settings from the .config file next to this assembly and chooses which dictionary of
 * cached AD and AWS session credentials a connection config uses. GetMaxPageSize and
 * GetMaxRetryCount reopen the file on each call and fall back to 1000 and 5 when their keys are
 * absent. The constructor chooses among a private dictionary, one static dictionary for the whole
 * process, and a dictionary per thread group or per thread taken from a static pool under a lock.
 * Configs that receive the same dictionary share whatever entries are stored in it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using Athena;
using SOLDERALog;
using Amazon.Runtime;

namespace SOLDERA.Common.ADO.AthenaADO
{
    public class AthenaConnectionConfig
    {
        /// <summary>
        /// The value goes through int.Parse, so non-numeric text throws FormatException. Zero or a
        /// negative number is returned unchanged, and the reader then leaves MaxResults unset.
        /// </summary>
        public static int GetMaxPageSize()
        {
            int? MaxPageSize = null;

            // OpenExeConfiguration gets the assembly's path, so it loads that path plus ".config",
            // not the host executable's config.
            string exeConfigLocation = typeof(AthenaConnectionConfig).Assembly.Location;
            var configConfiguration = ConfigurationManager.OpenExeConfiguration(exeConfigLocation);
            var configAppSettings = (AppSettingsSection)configConfiguration.GetSection("appSettings");
            if (configAppSettings.Settings["ResumePage_MaxPageSize"] != null)
            {
                MaxPageSize = int.Parse(configAppSettings.Settings["ResumePage_MaxPageSize"].Value);
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Setting found in SOLDERA.Common.ADO.config, ResumePage with Max Page Size is " + MaxPageSize.Value + ".");
            }

            if (!MaxPageSize.HasValue)
            {
                MaxPageSize = 1000;
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], No Setting found in SOLDERA.Common.ADO.config, ResumePage with Max Page Size is " + MaxPageSize.Value + ".");
            }
            return MaxPageSize.Value;
        }

        /// <summary>
        /// The reader calls this on every retry. With the default of 5, a page request is tried
        /// once and retried up to five times, and the sixth failure throws.
        /// </summary>
        public static int GetMaxRetryCount()
        {
            int? MaxRetryCount = null;

            string exeConfigLocation = typeof(AthenaConnectionConfig).Assembly.Location;
            var configConfiguration = ConfigurationManager.OpenExeConfiguration(exeConfigLocation);
            var configAppSettings = (AppSettingsSection)configConfiguration.GetSection("appSettings");
            if (configAppSettings.Settings["ResumePage_MaxRetryCount"] != null)
            {
                MaxRetryCount = int.Parse(configAppSettings.Settings["ResumePage_MaxRetryCount"].Value);
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Setting found in SOLDERA.Common.ADO.config, ResumePage with Max Retry Count is " + MaxRetryCount.Value + ".");
            }

            if (!MaxRetryCount.HasValue)
            {
                MaxRetryCount = 5;
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], No Setting found in SOLDERA.Common.ADO.config, ResumePage with Max Retry Count is " + MaxRetryCount.Value + ".");
            }
            return MaxRetryCount.Value;
        }

        /// <summary>
        /// The credential cache chosen by the constructor, keyed by string. It can be the same
        /// instance that other configs hold, so its entries are shared rather than owned by this
        /// config.
        /// </summary>
        public Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>> SessionAWSCredentialsShared { get; set; }

        /// <summary>
        /// The single dictionary handed to every config built with ADCredentials_ProcessShared.
        /// </summary>
        static readonly Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>> _SessionAWSCredentialsGlobal = new Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>>();
        /// <summary>
        /// Keyed by thread group id or by managed thread id. Both modes use the same int keys, so
        /// group 1 and thread 1 get the same dictionary.
        /// </summary>
        static readonly Dictionary<int, Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>>> _SessionAWSCredentialsPool = new Dictionary<int, Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>>>();


        /// <summary>
        /// The reader's MakePageRequest adds the elapsed time of each page request to this total.
        /// </summary>
        public TimeSpan DEBUG_TimeSpanQuery { get; set; }

        public TimeSpan DEBUG_TimeSpanQuery_Open { get; set; }


        public Dictionary<string, List<AthenaExecConnection>> ExecConnectionMap { get; set; }
        /// <summary>
        /// The four settings are checked in order, and each one that matches replaces the earlier
        /// choice. ThreadShared therefore wins over ThreadGroupSharedCount, which wins over
        /// ProcessShared, which wins over SharedOff.
        /// </summary>
        public AthenaConnectionConfig()
        {
            ExecConnectionMap = new Dictionary<string, List<AthenaExecConnection>>();

            string exeConfigLocation = GetType().Assembly.Location;
            var configConfiguration = ConfigurationManager.OpenExeConfiguration(exeConfigLocation);
            var configAppSettings = (AppSettingsSection)configConfiguration.GetSection("appSettings");


            // bool.Parse accepts "true" or "false" in any case and throws FormatException on other
            // text. A value of "false" counts as if the key were absent.
            if (configAppSettings.Settings["ADCredentials_SharedOff"] != null && bool.Parse(configAppSettings.Settings["ADCredentials_SharedOff"].Value))
            {
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Setting found in SOLDERA.Common.ADO.config, ADCredentials Shared is Off.");
                // With SharedOff, this config gets a fresh empty dictionary that no other config
                // sees.
                SessionAWSCredentialsShared = new Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>>();
            }

            if (configAppSettings.Settings["ADCredentials_ProcessShared"] != null && bool.Parse(configAppSettings.Settings["ADCredentials_ProcessShared"].Value))
            {
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Setting found in SOLDERA.Common.ADO.config, ADCredentials Shared is in Process with count 1.");
                SessionAWSCredentialsShared = _SessionAWSCredentialsGlobal;
            }
            if (configAppSettings.Settings["ADCredentials_ThreadGroupSharedCount"] != null)
            {
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Setting found in SOLDERA.Common.ADO.config, ADCredentials Shared is in Thread Group with count " + int.Parse(configAppSettings.Settings["ADCredentials_ThreadGroupSharedCount"].Value) + ".");

                // Example: thread 13 with a count of 4 gives group 1, which threads 1, 5, 9 and 13
                // share. A count of 0 makes the modulo throw DivideByZeroException.
                var threadGroupId = Thread.CurrentThread.ManagedThreadId % int.Parse(configAppSettings.Settings["ADCredentials_ThreadGroupSharedCount"].Value);
                // The pool is shared by all connections in the process, so lookup, insert and read
                // are done under one lock.
                lock (_SessionAWSCredentialsPool)
                {
                    if (!_SessionAWSCredentialsPool.ContainsKey(threadGroupId))
                    {
                        _SessionAWSCredentialsPool.Add(threadGroupId, new Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>>());
                    }
                    SessionAWSCredentialsShared = _SessionAWSCredentialsPool[threadGroupId];
                }
            }
            if (configAppSettings.Settings["ADCredentials_ThreadShared"] != null && bool.Parse(configAppSettings.Settings["ADCredentials_ThreadShared"].Value))
            {
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Setting found in SOLDERA.Common.ADO.config, ADCredentials Shared is in Thread.");

                var threadId = Thread.CurrentThread.ManagedThreadId;
                lock (_SessionAWSCredentialsPool)
                {
                    if (!_SessionAWSCredentialsPool.ContainsKey(threadId))
                    {
                        _SessionAWSCredentialsPool.Add(threadId, new Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>>());
                    }
                    SessionAWSCredentialsShared = _SessionAWSCredentialsPool[threadId];
                }
            }
            // When no setting chose a dictionary, the fallback is per thread, the same as
            // ThreadShared.
            if (SessionAWSCredentialsShared == null)
            {
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], No Setting found in SOLDERA.Common.ADO.config, ADCredentials Shared is in Thread.");

                var threadId = Thread.CurrentThread.ManagedThreadId;
                lock (_SessionAWSCredentialsPool)
                {
                    if (!_SessionAWSCredentialsPool.ContainsKey(threadId))
                    {
                        _SessionAWSCredentialsPool.Add(threadId, new Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>>());
                    }
                    SessionAWSCredentialsShared = _SessionAWSCredentialsPool[threadId];
                }
            }
        }
    }
}
