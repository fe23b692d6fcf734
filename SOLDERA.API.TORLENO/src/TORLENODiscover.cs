/*
 * Finds the probe's install folder from a Windows uninstall registry entry. When both xmlenricher
 * scan folders exist under it, their paths are written into the setup configuration as input and
 * output paths. Init must run first, because it parses the JSON setup text into the configuration
 * that GetDiscoverInfo later edits and returns, converted to the caller's type. Any exception in
 * either step is rethrown as a DiscoverException.
 */
using SOLDERA.Common.API;
using torsatra.Common.DTO.Setup;
using torsatra.Common.Helper;
using torsatra.Common.Util;
using System;
using System.IO;
using SOLDERALog;
using SOLDERA.API.TORLENO.I18N;

namespace SOLDERA.API.TORLENO
{
    /// <summary>
    /// To discover DataFlowProbe Home Path
    /// </summary>
    public class TORLENODiscover : IDiscover
    {
        /// <summary>
        /// Set once GetDiscoverInfo finishes its lookup without an exception, even when no probe
        /// folder was found or its scan folders were missing.
        /// </summary>
        private bool _isDiscovered;
        /// <summary>
        /// Parsed in Init; GetDiscoverInfo overwrites its InputPath and OutputPath only when both
        /// scan folders exist.
        /// </summary>
        private TORLENOSetupConf _torlenoSetupConf;

        /// <summary>
        /// Get DataFlowProbe Home Path
        /// </summary>
        private string GetDataFlowProbeHomeFromReg()
        {
            // Reads the InstallLocation string value under the local machine uninstall key; the
            // value is returned as read, with no check that it is a usable path.
            string installLocation = WMIHelper.GetValue(

                WMIHelper.BaseKey.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\HP UCMDB Data Flow Probe",
                "InstallLocation", WMIHelper.ValueType.String);

            SOLDERALogger.SETUP.DebugFormat("Find DataFlowProbe from regedit=[{0}]", installLocation);
            return installLocation;
        }

        /// <summary>
        /// find data flow probe path
        /// </summary>
        private string FindDataFlowProbePath()
        {
            string homePathFormReg = GetDataFlowProbeHomeFromReg();
            // Directory.Exists returns false for null or empty text, so a missing registry value
            // falls through to the empty result.
            if (Directory.Exists(homePathFormReg))
            {
                SOLDERALogger.SETUP.DebugFormat("Find DataFlowProbe Home Path=[{0}]", homePathFormReg);

                return homePathFormReg;
            }

            // An empty string tells GetDiscoverInfo to leave the configured paths as Init parsed
            // them.
            return string.Empty;
        }

        /// <summary>
        /// Combin InputFolder
        /// </summary>
        private string CombinInputFolder(string homePath)
        {
            // Example: a home path of D:\Probe gives
            // D:\Probe\runtime\xmlenricher\Scans\ProcessedNew.
            return Path.Combine(homePath, @"runtime\xmlenricher\Scans\ProcessedNew");
        }

        /// <summary>
        /// Combin outputFolder
        /// </summary>
        private string CombinOutputFolder(string homePath)
        {
            return Path.Combine(homePath, @"runtime\xmlenricher\Scans\ProcessedCore");
        }

        /// <summary>
        /// Only primitive types such as int, bool or double count; string and decimal are not
        /// primitive in .NET, so they take the JSON path.
        /// </summary>
        private bool IsBaseType(Type t)
        {
            return t.IsPrimitive;
        }

        /// <summary>
        /// Primitives are converted straight from the text by GetObjTranNull, and every other type
        /// is parsed as JSON.
        /// </summary>
        private T JsonDeserialize<T>(string info)
        {

            if (IsBaseType(typeof(T)))
            {
                return CommonUtil.GetObjTranNull<T>(info);
            }
            else
            {
                return CommonUtil.JsonDeserialize<T>(info);
            }
        }
        
        private string _baseInfo = "";

        public void Init<T>(string discoverInfo)
        {
            try
            {
                _baseInfo = discoverInfo;
                _torlenoSetupConf = JsonDeserialize<TORLENOSetupConf>(discoverInfo);

                // A null parse result is logged with the input text and thrown, so the catch below
                // wraps it the same way as any parse error.
                if (_torlenoSetupConf == null)
                {
                    SOLDERALogger.SETUP.ErrorFormat(Resource.CannotDeserializeObject, discoverInfo);
                    throw new Exception("Can't Deserialize object");
                }
            }
            catch (Exception ex)
            {
                throw new DiscoverException("Init Discover of TORLENO failed", ex);
            }
        }

        public bool IsDiscovered { get { return _isDiscovered; } }
        public T GetDiscoverInfo<T>()
        {
            try
            {
                string homePath = FindDataFlowProbePath();
                if (!string.IsNullOrEmpty(homePath))
                {
                    SOLDERALogger.SETUP.InfoFormat(Resource.UpdateInputOutputFolder, homePath);

                    string inputfolder = CombinInputFolder(homePath);
                    string outputfolder = CombinOutputFolder(homePath);

                    // If either folder is missing, the paths stay unchanged and a warning logs the
                    // two existence flags.
                    if (Directory.Exists(inputfolder) && Directory.Exists(outputfolder))
                    {
                        _torlenoSetupConf.InputPath = inputfolder;
                        _torlenoSetupConf.OutputPath = outputfolder;
                    
                    }
                    else
                    {
                        SOLDERALogger.SETUP.WarnFormat(Resource.CheckExistsOfFolder,
                            Directory.Exists(inputfolder),
                            Directory.Exists(outputfolder));
                    }
                }
                _isDiscovered = true;
            }
            catch (Exception ex)
            {
                throw new DiscoverException("Init Discover of TORLENO failed", ex);
            }

            // The configuration is converted to T even when no probe was found, so callers then
            // get back the values Init parsed.
            return CommonUtil.GetObjTranNull<T>(_torlenoSetupConf);
        }
    }
}
