/*
 * Defines the XML-serialised configuration for an extraction task: a root ExtractorTask that owns
 * one object per output rule or action, plus the database-login, schema, zip-output and FTP
 * settings classes. On-off options are kept as "1"/"0" string attributes, and each has a bool
 * wrapper marked XmlIgnore. ZipOutputRule also resolves where the output zip goes.
 * TryResolveOutput fills in its directory and name from a user path. InvokeOutputName then reads
 * the stored name or builds a timestamped default from the label.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace soldera.Extractor.DTO
{
    public class ExtractorTask : ConfigObj
    {
        [XmlElement]
        public ZipOutputRule ZipOutputRule { get; set; }

        [XmlElement]
        public SchemaRule SchemaRule { get; set; }

        [XmlElement]
        public DBAction DBAction { get; set; }

        [XmlElement]
        public FTPAction FTPAction { get; set; }

        [XmlElement]
        public XSFAction XSFAction { get; set; }

        [XmlElement]
        public TaniumAction TaniumAction { get; set; }

        [XmlElement]
        public RESTfulAPIAction RESTfulAPIAction { get; set; }

        [XmlElement]
        public ILMTRESTfulAPIAction ILMTRESTfulAPIAction { get; set; }
		
        /// <summary>
        /// Has no attribute, so XmlSerializer writes it as a child element named after the
        /// property.
        /// </summary>
        public TemplateAction TemplateAction { get; set; }

        public ExtractorTask()
        {
            ZipOutputRule = new ZipOutputRule();
            SchemaRule = new SchemaRule();
            DBAction = new DBAction();
            FTPAction = new FTPAction();
            XSFAction = new XSFAction();
            TaniumAction = new TaniumAction();
            RESTfulAPIAction = new RESTfulAPIAction();
            ILMTRESTfulAPIAction = new ILMTRESTfulAPIAction();
            TemplateAction = new TemplateAction();
            // Called last, once every one of the nine properties holds an object rather than null.
            DeepDisable();
        }
    }

    public class DatabaseLogin : ConfigObj
    {
        [XmlAttribute]
        public string HostName;

        [XmlAttribute]
        public string Catalog;

        [XmlAttribute]
        public string PortNumber;

        [XmlAttribute]
        public string IntegratedLogin;

        [XmlAttribute]
        public string LoginUserName;

        [XmlAttribute]
        public string LoginPassword;

        [XmlIgnore]
        public bool IsIntegratedLogin
        {
            // Only the exact string "1" reads as true, so null, "0" or any other text means false.
            get { return IntegratedLogin == "1"; }
            set { IntegratedLogin = value ? "1" : "0"; }
        }
    }

    public class SchemaRule : ConfigObj
    {
        [XmlAttribute]
        public string SchemaFilePath;

        [XmlAttribute]
        public string SchemaFileKey;
    }

    public class ZipOutputRule : ConfigObj
    {
        private string _invokeOutputName;
        private string zipOutputFileDir;
        private string _zipOutputLabel;
        private string _zipOutputName;
        private string _appendFileNames;

        public static string ResolveLabelFormat(string label)
        {
            // The doubled braces survive as a "{0}" placeholder for a later timestamp, for example
            // "Sales" gives "Sales_{0}.zip" and null or empty gives "Extractor_{0}.zip".
            return string.Format("{0}_{{0}}.zip", string.IsNullOrEmpty(label) ? "Extractor" : label);
        }

        /// <summary>
        /// Returns false without changes when the rule is disabled, otherwise sets
        /// ZipOutputDirectory and ZipOutputName. An empty output becomes the Personal folder plus
        /// the default name, for example "Extractor_240101120000.zip".
        /// </summary>
        public static bool TryResolveOutput(string defaultFormat, ZipOutputRule zipOutput, string output)
        {
            if (!zipOutput.IsEnabled)
                return false;

            string userHome = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (string.IsNullOrEmpty(output))
                output = Path.Combine(userHome, string.Format(defaultFormat, DateTime.Now.ToString("yyMMddHHmmss")));

            // An existing directory keeps its path and gets a timestamped default file name.
            if (Directory.Exists(output))
            {
                zipOutput.ZipOutputDirectory = output;
                zipOutput.ZipOutputName = string.Format(
                        defaultFormat,
                        DateTime.Now.ToString("yyMMddHHmmss"));
            }
            else
            {
                zipOutput.ZipOutputDirectory = Path.GetDirectoryName(output);
                // A bare name such as "out" has no directory part. If the Personal folder holds a
                // subfolder of that name, it becomes the directory. Otherwise the Personal folder
                // is the directory and "out" becomes the file name.
                if (string.IsNullOrEmpty(zipOutput.ZipOutputDirectory))
                {
                    if (Directory.Exists(Path.Combine(userHome, output)))
                    {
                        zipOutput.ZipOutputDirectory = Path.Combine(userHome, output);
                        zipOutput.ZipOutputName = string.Format(
                                defaultFormat,
                                DateTime.Now.ToString("yyMMddHHmmss"));
                        return true;
                    }
                    else // home path not exist and no directory info => invalid input
                        zipOutput.ZipOutputDirectory = userHome;
                }
                else if (!Directory.Exists(zipOutput.ZipOutputDirectory))
                {
                    // Stops the retry below from looping: its path already lies under the Personal
                    // folder, or is rooted and so stays as it is.
                    if (zipOutput.ZipOutputDirectory.StartsWith(userHome) || Path.IsPathRooted(output))
                        return false;

                    // A relative path such as "data\out.zip" whose folder is missing is retried
                    // once under the Personal folder, and fails there if that folder is missing
                    // too.
                    return TryResolveOutput(defaultFormat, zipOutput, Path.Combine(userHome, output));
                }

                // Reached when the directory part exists, or after falling back to the Personal
                // folder for a bare name.
                zipOutput.ZipOutputName = Path.GetFileName(output);
            }

            return true;
        }

        /// <summary>
        /// Returns false for an empty name, a name over 255 characters, or a name containing any of
        /// * \ / : ? &lt; &gt; | or a double quote. It returns true otherwise, and
        /// GenInvokeOutputName depends on that sense.
        /// </summary>
        public static bool IsInvalidFileName(string fileName)
        {
            if (fileName.Length > 255 || string.IsNullOrEmpty(fileName))
                return false;

            Regex rgx = new System.Text.RegularExpressions.Regex(@"[\*\\/:?<>|""]");
            return !rgx.IsMatch(fileName);
        }

        [XmlAttribute]
        public string AppendFileNames
        {
            get { return _appendFileNames; }
            set { _appendFileNames = value; }
        }
        [XmlIgnore]
        public string FNMSTenantUID { get; set; }

        [XmlIgnore]
        public string FNMSComplianceComputerStatusID { get; set; }

        [XmlAttribute]
        public string ZipOutputLabel
        {
            get { return _zipOutputLabel; }
            set { _zipOutputLabel = value; }
        }

        [XmlAttribute]
        public string ZipOutputName
        {
            get { return _zipOutputName; }
            set { _zipOutputName = value; }
        }

        [XmlAttribute]
        public string ZipOutputDirectory
        {
            get { return zipOutputFileDir; }
            set { zipOutputFileDir = value; }
        }

        [XmlIgnore]
        public string InvokeOutputName
        {
            get
            {
                // Computed once and cached: after the first read, later changes to ZipOutputName
                // or ZipOutputLabel no longer change the result.
                if (string.IsNullOrEmpty(_invokeOutputName))
                {
                    if (string.IsNullOrEmpty(ZipOutputName))
                        _invokeOutputName = GenInvokeOutputName();
                    else
                        _invokeOutputName = ZipOutputName;
                }
                return _invokeOutputName;
            }
        }

        [XmlIgnore]
        public string InvokeOutputDir
        {
            get
            {
                // Only null falls back to the process working directory, and an empty string is
                // returned unchanged.
                if (zipOutputFileDir == null)
                    return Environment.CurrentDirectory;

                return zipOutputFileDir;
            }
        }

        [XmlIgnore]
        public string InvokeOutputPath
        {
            // Combines the stored directory with the cached name, not with the InvokeOutputDir
            // fallback.
            get { return Path.Combine(ZipOutputDirectory, InvokeOutputName); }
        }

        private string GenInvokeOutputName()
        {
            string timeStr = DateTime.Now.ToString("yyMMddHHmmss");
            string result = string.Format(ResolveLabelFormat(ZipOutputLabel), timeStr);
            // A label that yields a disallowed name, for example one containing ':', is replaced
            // by the fixed "Extractor_" prefix with the same timestamp.
            if (!IsInvalidFileName(result))
                result = "Extractor_" + timeStr + ".zip";

            return result;
        }
    }

    public class FTPAction : ConfigObj
    {
        [XmlAttribute]
        public string FTPSelected;

        [XmlAttribute]
        public string SFTPSelected;

        [XmlAttribute]
        public string LoginUserName;

        [XmlAttribute]
        public string LoginPassword;

        [XmlAttribute]
        public string InvokeDownload;

        [XmlAttribute]
        public string DownloadInvokeUnzip;

        [XmlAttribute]
        public string DownloadDeleteSource;

        [XmlIgnore]
        public bool IsFTPSelected
        {
            // Each flag pair below follows the same rule: the getter is true only for "1", and the
            // setter writes "1" or "0".
            get { return FTPSelected == "1"; }
            set { FTPSelected = value ? "1" : "0"; }
        }

        [XmlIgnore]
        public bool IsSFTPSelected
        {
            get { return SFTPSelected == "1"; }
            set { SFTPSelected = value ? "1" : "0"; }
        }

        [XmlIgnore]
        public bool IsInvokeDownload
        {
            get { return InvokeDownload == "1"; }
            set { InvokeDownload = value ? "1" : "0"; }
        }

        [XmlIgnore]
        public bool IsDownloadInvokeUnzip
        {
            get { return DownloadInvokeUnzip == "1"; }
            set { DownloadInvokeUnzip = value ? "1" : "0"; }
        }

        [XmlIgnore]
        public bool IsDownloadDeleteSource
        {
            get { return DownloadDeleteSource == "1"; }
            set { DownloadDeleteSource = value ? "1" : "0"; }
        }
    }
}
