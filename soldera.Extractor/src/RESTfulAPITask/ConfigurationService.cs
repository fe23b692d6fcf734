/*
 * Implements IConfigurationService for the RESTful API extractor task with almost no behaviour:
 * all but three members throw NotSupportedException, so callers can use only those three.
 * GetResource forwards the key to SOLDERAPackageHelper.GetXMLResource, while GetDefaultWorkFolder
 * and TrySharedFolder return empty strings without touching disk or network. The class keeps no
 * state, so instances are interchangeable and call order does not matter.
 */
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.Model;
using torsatra.Common.ServiceInterfaces;
using System;
using System.Collections.Generic;
using torsatra.Common.Configuration;
using System.ServiceModel;
using torsatra.Common.Util;
using soldera.Extractor.Util;
using static soldera.Extractor.Util.DBResAdapter;

namespace soldera.Extractor.RESTfulAPITask
{
    /// <summary>
    /// A caller that reaches a throwing member fails at run time, not at compile time, because the
    /// interface still exposes every method.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        /// <summary>
        /// Like the other throwing members, this fails on every call whatever the argument, null
        /// included.
        /// </summary>
        public CatalogProcess GetCatalogConfig(CatalogProcess jobProcess)
        {
            throw new NotSupportedException();
        }

        public string GetCatalogVersion()
        {
            throw new NotSupportedException();
        }

        public string GetCompName()
        {
            throw new NotSupportedException();
        }

        public string GetCompNameWithNoSpecialChars()
        {
            throw new NotSupportedException();
        }

        public DataItem GetConsoleNormConfig()
        {
            throw new NotSupportedException();
        }

        public string GetDefaultResultFolder()
        {
            throw new NotSupportedException();
        }

        public string GetDefaultResultPowerpivot()
        {
            throw new NotSupportedException();
        }

        public string GetDefaultUnmatchFolder()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns an empty string in place of a folder; a caller that combines it with a file name
        /// gets the file name alone.
        /// </summary>
        public string GetDefaultWorkFolder()
        {
            return "";
        }

        public ITDiscoverySource GetDiscoverySource(string shortName)
        {
            throw new NotSupportedException();
        }

        public List<ITDiscoverySource> GetDiscoverySourceList()
        {
            throw new NotSupportedException();
        }

        public List<TableCfg> GetMashupCfg()
        {
            throw new NotSupportedException();
        }

        public NormalizeBICfg GetNormalizeBIConfig()
        {
            throw new NotSupportedException();
        }

        public NormalizeConfig GetNormalizeConfig(string shortName)
        {
            throw new NotSupportedException();
        }

        public List<NormalizeConfig> GetNormalizeConfigList()
        {
            throw new NotSupportedException();
        }

        public NormConfig GetNormConfig()
        {
            throw new NotSupportedException();
        }

        public string GetOneConsoleNormConfig(string key)
        {
            throw new NotSupportedException();
        }

        public List<TableCfg> GetPOCfg()
        {
            throw new NotSupportedException();
        }

        public ProxyCfg GetProxyConfig()
        {
            throw new NotSupportedException();
        }

        public string GetPublishSchemaName()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The only member that calls into other code; how a missing key behaves depends on
        /// GetXMLResource.
        /// </summary>
        public string GetResource(string resourceKey)
        {
            return SOLDERAPackageHelper.GetXMLResource(resourceKey);
        }

        public Dictionary<string, SCCMServer> GetSCCMServers()
        {
            throw new NotSupportedException();
        }

        public SSRSCfg GetSSRSConfig()
        {
            throw new NotSupportedException();
        }

        public string GetTAPIApplicationURL()
        {
            throw new NotSupportedException();
        }

        public TaskConfig GetTaskConfig()
        {
            throw new NotSupportedException();
        }

        public string GetTechnopediaWeb()
        {
            throw new NotSupportedException();
        }

        public string GetUserKey()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws instead of returning false, so a caller must not read the exception as meaning
        /// the file is absent.
        /// </summary>
        public bool IfExistsFileAtServer(string filePath)
        {
            throw new NotSupportedException();
        }

        public bool IfExistsFolderAtServer(string folderPath)
        {
            throw new NotSupportedException();
        }

        public void ImportCertificate()
        {
            throw new NotSupportedException();
        }

        public bool IsSQLExpress()
        {
            throw new NotSupportedException();
        }

        public bool IsSQLSvrOrSQLExpress()
        {
            throw new NotSupportedException();
        }

        public string ReadExtractorConfig(string fileName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No license state is changed; the call always fails.
        /// </summary>
        public void ResetLicense(string compName, string license)
        {
            throw new NotSupportedException();
        }

        public void SaveConsoleNormConfig(DataItem dataItem)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Nothing is saved for the job id; callers get an exception, not a path or message.
        /// </summary>
        public string SaveExtractorConfig(int jobId, string fileBody)
        {
            throw new NotSupportedException();
        }

        public void SaveOneConsoleNormConfig(string key, string val)
        {
            throw new NotSupportedException();
        }

        public string SaveProxyConfig(ProxyCfg proxyCfg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ignores all three arguments and returns an empty string without trying the folder,
        /// unlike TrySharedPath below, which throws.
        /// </summary>
        public string TrySharedFolder(string folderPath, string userName, string userPwd)
        {
            return string.Empty;
        }

        public string TrySharedPath(string filePath, string userName, string userPwd)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The catalog process passed in is neither read nor changed.
        /// </summary>
        public void UpdateCatalogConfig(CatalogProcess jobProcess)
        {
            throw new NotSupportedException();
        }
    }
}
