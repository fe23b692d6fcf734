/*
 * Holds configuration as a SessionManager chain. Four managed items (retry, web proxy, session and
 * endpoint settings) each get a session of their own, either with no source or with the app
 * settings section read from an XmlNode. The business service, task extractor settings, table
 * property nodes and flow settings are copied into the target config by reference.
 * CreateOpenSession and CreateNewSession supply the blank ConfigBase that SessionManager links
 * into its chain. The Keys region holds uppercased names used to look up custom settings, such as
 * the process flow that CalculateFieldFlowCtx reads.
 */
namespace SOLDERA.Common.API
{
    using System;
    using System.Configuration;
    using System.Collections.Generic;
    using System.Xml;

    public class ConfigBase : SessionManager
    {
        public IBussinessService BussinessService { get; set; }
        public torsatra.Common.DTO.TaskExtractorConfig TaskExtractorConfig { get; set; }
        public Dictionary<string, XmlNode> TablePropertySettings { get; set; }


        public ConfigItem.FlowConfig FlowConfig { get; set; }
        /// <summary>
        /// These four items get their own session in the Attach methods. FlowConfig and the three
        /// properties above are shared by reference instead.
        /// </summary>
        public ConfigItem.SessionConfig SessionConfig { get; set; }
        public ConfigItem.RetryHandling RetryHandling { get; set; }
        public ConfigItem.WebProxyConfig WebProxyConfig { get; set; }
        public ConfigItem.EndPointsBase EndPointsConfig { get; set; }

        #region OpenSession

        /// <summary>
        /// Fills config with an open session of each managed item and returns that same config. A
        /// null value opens sessions with no source. An XmlNode is parsed into a ConnectionSection
        /// whose app settings feed every item. Any other type throws NotSupportedException carrying
        /// the value's text. Each managed property must be non-null on this instance, and each
        /// result is cast back to its item's type.
        /// </summary>
        protected ConfigBase AttachOpenSession(object value, ConfigBase config)
        {
            #region Base on Value Type

            if (value == null)
            {
                config.RetryHandling = (ConfigItem.RetryHandling)RetryHandling.OpenSession(null);
                config.WebProxyConfig = (ConfigItem.WebProxyConfig)WebProxyConfig.OpenSession(null);
                config.SessionConfig = (ConfigItem.SessionConfig)SessionConfig.OpenSession(null);
                config.EndPointsConfig = (ConfigItem.EndPointsBase)EndPointsConfig.OpenSession(null);
                // Called in both branches, so config always ends up holding this instance's
                // unmanaged values.
                AttachUnmanagedItems(config);
                return config;
            }
            else if (value is XmlNode)
            {
                // One ConnectionSection per call, and all four items read the same app settings
                // section.
                var connections = new ConfigItem.ConnectionSection((XmlNode)value);
                var appSettings = connections.AppSettingsSection;

                config.RetryHandling = (ConfigItem.RetryHandling)RetryHandling.OpenSession(appSettings);
                config.WebProxyConfig = (ConfigItem.WebProxyConfig)WebProxyConfig.OpenSession(appSettings);
                config.SessionConfig = (ConfigItem.SessionConfig)SessionConfig.OpenSession(appSettings);
                config.EndPointsConfig = (ConfigItem.EndPointsBase)EndPointsConfig.OpenSession(appSettings);
                AttachUnmanagedItems(config);
                return config;
            }

            else throw new NotSupportedException((value ?? "").ToString());

            #endregion
        }


        /// <summary>
        /// Same shape as AttachOpenSession, but each managed item gets NewSession instead of
        /// OpenSession. Null, XmlNode and other-type inputs are handled the same way.
        /// </summary>
        protected ConfigBase AttachNewSession(object value, ConfigBase config)
        {
            #region Base on Value Type

            if (value == null)
            {
                config.RetryHandling = (ConfigItem.RetryHandling)RetryHandling.NewSession(null);
                config.WebProxyConfig = (ConfigItem.WebProxyConfig)WebProxyConfig.NewSession(null);
                config.SessionConfig = (ConfigItem.SessionConfig)SessionConfig.NewSession(null);
                config.EndPointsConfig = (ConfigItem.EndPointsBase)EndPointsConfig.NewSession(null);
                AttachUnmanagedItems(config);
                return config;
            }
            else if (value is XmlNode)
            {
                var connections = new ConfigItem.ConnectionSection((XmlNode)value);
                var appSettings = connections.AppSettingsSection;

                config.RetryHandling = (ConfigItem.RetryHandling)RetryHandling.NewSession(appSettings);
                config.WebProxyConfig = (ConfigItem.WebProxyConfig)WebProxyConfig.NewSession(appSettings);
                config.SessionConfig = (ConfigItem.SessionConfig)SessionConfig.NewSession(appSettings);
                config.EndPointsConfig = (ConfigItem.EndPointsBase)EndPointsConfig.NewSession(appSettings);
                AttachUnmanagedItems(config);
                return config;
            }

            else throw new NotSupportedException((value ?? "").ToString());

            #endregion
        }

        /// <summary>
        /// Copies references, not contents. Afterwards config and this instance share the same
        /// service, task extractor settings, table property dictionary and flow settings objects,
        /// so changes made to those objects are seen through both.
        /// </summary>
        private void AttachUnmanagedItems(ConfigBase config)
        {
            config.BussinessService = BussinessService;
            config.TaskExtractorConfig = TaskExtractorConfig;
            config.TablePropertySettings = TablePropertySettings;
            config.FlowConfig = FlowConfig;
        }

        /// <summary>
        /// Returns a blank ConfigBase and ignores value. Its properties stay null until something,
        /// such as the Attach methods, fills them.
        /// </summary>
        protected override SessionManager CreateOpenSession(object value)
        {
            return new ConfigBase();
        }
        protected override SessionManager CreateNewSession(object value)
        {
            return new ConfigBase();
        }

        #endregion

        /// <summary>
        /// Closes the retry and proxy items' sessions first. The base class then closes any nested
        /// session and clears this object's links. Both items must be non-null here.
        /// </summary>
        public override void CloseSession()
        {
            RetryHandling.CloseSession();
            WebProxyConfig.CloseSession();

            base.CloseSession();
        }

        #region Keys

        /// <summary>
        /// Each key is ToUpper applied to a literal at type initialization. The keys therefore
        /// equal only uppercased text, unless the comparing dictionary ignores case.
        /// </summary>
        public static readonly string CONTEXT_TRUE = "<true>".ToUpper();
        public static readonly string CONTEXT_INPUT = "<input>".ToUpper();
        public static readonly string CONTEXT_SKIP = "<skip>".ToUpper();
        public static readonly string CONTEXT_NEXT = "<next>".ToUpper();
        public static readonly string CONTEXT_ROOT = "<root>".ToUpper();
        public static readonly string CONTEXT_RESERVED_ = "_RESERVED_".ToUpper();

        /// <summary>
        /// The text of most HEADER-named keys ends in a colon, as here. The ListRepeatFromRoot and
        /// ListRepeatFromCopy ones do not.
        /// </summary>
        public static readonly string CUSTOM_SessionHttpRequest_SetCookie = "Custom_SessionHttpRequest_SetCookie".ToUpper();
        public static readonly string CUSTOM_SessionHttpRequest_HttpRequestMessageHEADER = "Custom_SessionHttpRequest_HttpRequestMessageHeader:".ToUpper();
        public static readonly string CUSTOM_SessionHttpRequest_HttpRequestMessageContentHEADER = "Custom_SessionHttpRequest_HttpRequestMessageContentHeader:".ToUpper();

        public static readonly string CONTEXT_QUERY_QueryKey = "CONTEXT_QUERY_QueryKey".ToUpper();
        public static readonly string CONTEXT_QUERY_StopReadAtRowIndex = "QUERY_StopReadAtRowIndex".ToUpper();

        public static readonly string CONTEXT_LogOptions_DebugResponseVsParsed = "LogOptions_DebugResponseVsParsed".ToUpper();
        public static readonly string CONTEXT_TABLE_DropDataWhenErrors_ScopeLevel = "TABLE_DropDataWhenErrors_ScopeLevel".ToUpper();

        public static readonly string CONTEXT_TABLE_FieldMapping_RenameHEADER = "TABLE_FieldMapping_Rename:".ToUpper();

        public static readonly string CONTEXT_TABLE_READER_PATH_PathOptionsHEADER = "TABLE_READER_PATH_ListRepeat_PathOptions:".ToUpper();

        public static readonly string CONTEXT_TABLE_READER_PATH_ListRepeatFrom = "TABLE_READER_PATH_ListRepeatFrom".ToUpper();

        public static readonly string CONTEXT_TABLE_READER_PATH_ListRepeatFromROOT = "Root".ToUpper();
        public static readonly string CONTEXT_TABLE_READER_PATH_ListRepeatFromRootHEADER = "TABLE_READER_PATH_ListRepeatFromRoot".ToUpper();

        public static readonly string CONTEXT_TABLE_READER_PATH_ListRepeatFromCOPY = "Copy".ToUpper();
        public static readonly string CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER = "TABLE_READER_PATH_ListRepeatFromCopy".ToUpper();

        public static readonly string CONTEXT_TABLE_READER_PATH_ListRepeatFromSPLIT = "Split".ToUpper();
        public static readonly string CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER = "TABLE_READER_PATH_ListRepeatFromSplit:".ToUpper();

        /// <summary>
        /// These three keep their leading underscore after uppercasing ("_ROOT", "_TABLE",
        /// "_QUERYKEY"), so "_ROOT" differs from the "ROOT" value above.
        /// </summary>
        public static readonly string CONTEXT_TABLE_READER_PATH_MountFromROOT = "_Root".ToUpper();
        public static readonly string CONTEXT_TABLE_READER_PATH_MountFromTABLE = "_Table".ToUpper();
        public static readonly string CONTEXT_TABLE_READER_PATH_OptionQueryKey = "_QueryKey".ToUpper();

        //CONTEXT_TABLE_READER_CalculateField_ProcessFlow
        public static readonly string CONTEXT_TABLE_READER_CalculateField_ProcessFlow = "TABLE_READER_CalculateField_ProcessFlow".ToUpper();

        //CONTEXT_TABLE_READER_TableRequestScheduledState
        public static readonly string CONTEXT_TABLE_READER_TableRequestScheduledState = "TABLE_READER_TableRequestScheduledState".ToUpper();

        //CONTEXT_TABLE_READER_ListRepeatBySplitTable_SerializedCtx
        public static readonly string CONTEXT_TABLE_READER_ListRepeatBySplitTable_SerializedCtx = "TABLE_READER_ListRepeatBySplitTable_SerializedCtx".ToUpper();
        #endregion
    }

}
