/*
 * Builds one transform configuration object, entirely from literal values, when the class is first
 * used. The object holds connection handler names, batch and parallelism settings, schema flags, a
 * list of named scripts and a long list of table mappings. Every setting is stored as a string,
 * including numbers and flags such as "1" and "Auto". Table entries link to the script list by
 * Name. Several output tables set ShadowCopy to the name of an earlier entry marked SkipOutput and
 * list only Desire columns. Callers reach the result only through the single public static
 * readonly field.
 */
using System.Collections.Generic;
using System.IO;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;

namespace SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO
{
    /// <summary>
    /// The attribute sits on a static class, which can have no instances. The class's only state is
    /// the single static field that the static constructor fills.
    /// </summary>
    [System.Serializable]
    public static class NormPuzzleTransformConfig
    {
        /// <summary>
        /// Holds the whole configuration graph. Because the field is static readonly, it can be
        /// assigned only in the static constructor below, so the reference never changes afterwards
        /// and every reader gets the same object. Whether the nested lists and properties inside
        /// that object can be altered depends on their own types, not on this field.
        /// </summary>
        public static readonly PuzzleTransformConfig NormPuzzleTransformConfig_SpecTuning;

        /// <summary>
        /// The runtime runs a static constructor at most once per application domain, before the
        /// first access to any static member. So the graph is built on the first read of the field.
        /// If anything in the initializer threw, callers would see a TypeInitializationException,
        /// and the class would stay unusable for the rest of that domain's life.
        /// </summary>
        static NormPuzzleTransformConfig()
        {
            // Connection is a verbatim string, so each doubled quote becomes a single quote and
            // the text starts with a line break. The result is a JSON object whose Context is null
            // and whose three other keys name handlers by string. The batch values are strings
            // that a consumer must convert: "10000" rows, "100000" for shape size and "20" files.
            // Both parallel options are "Auto", while their _EXPRESS counterparts are "1". Schema
            // sets four flags to "1", covering closing of children and single elements and
            // trimming of names and values after reading.
            NormPuzzleTransformConfig_SpecTuning = new PuzzleTransformConfig
            {
                Connection = @"
{
""Context"":null,
""CheckConnection"":""STREAMCOMPACT_CheckConnection"",
""GetWriteHandler"":""STREAMCOMPACT_GetWriteHandler"",
""GetSourceAction"":""STREAMCOMPACT_GetSourceAction""
}",

                OutGoingRowCountInBatch = "10000",
                OutGoingRowTiggerByShapeSize = "100000",
                OutGoingFileCountInBatch = "20",
                InputParallelOptions = "Auto",
                OutputParallelOptions = "Auto",
                InputParallelOptions_EXPRESS = "1",
                OutputParallelOptions_EXPRESS = "1",

                Schema = new PuzzleConfig
                {
                    CloseChild = "1",
                    CloseSingleElement = "1",
                    TrimNameAtPostRead = "1",
                    TrimValueAtPostRead = "1",
                },
                Scripts = new List<SOLDERA.Common.API.StreamAdapter.ColliderTransform.ScriptConfig>()
                {
                    new SOLDERA.Common.API.StreamAdapter.ColliderTransform.ScriptConfig()
                    {
                        // All three scripts in this list share the same Assemblies string, a
                        // comma-separated list ending with a trailing comma. Each Usings string
                        // chains several using directives, each closed by a semicolon. The shape
                        // director adds System.Collections.Generic and two more namespaces. In
                        // every entry, Code holds the same text as Name. Tables below that set
                        // only a script's Name carry no Assemblies, Usings or Code of their own,
                        // so they rely on the entry here with the matching Name. Renaming an entry
                        // here therefore means changing each table that names it. Tables that
                        // carry an inline script leave Name unset instead.
                        Name = "NormRowDirector_AddRemoveMASTER",
                        Assemblies = "System.Core.dll,System.dll,"
                                     + "/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/" +
                                     ",",
                        Usings = "using System;using System.Linq;using "
                                 + "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/"
                                 + ".AbstractCollider;",
                        Code = "NormRowDirector_AddRemoveMASTER",
                    },
                    new SOLDERA.Common.API.StreamAdapter.ColliderTransform.ScriptConfig()
                    {
                        Name = "NormRowDirector_GS_COMPUTER_SYSTEM",
                        Assemblies = "System.Core.dll,System.dll,"
                                     + "/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/" +
                                     ",",
                        Usings = "using System;using System.Linq;using "
                                 + "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/"
                                 + ".AbstractCollider;",
                        Code = "NormRowDirector_GS_COMPUTER_SYSTEM",
                    },

                    new SOLDERA.Common.API.StreamAdapter.ColliderTransform.ScriptConfig()
                    {
                        Name = "NormShapeDirector_GS_COMPUTER_SYSTEM",
                        Assemblies = "System.Core.dll,System.dll,"
                                     + "/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/" +
                                     ",",
                        Usings = "using System;using System.Linq;using System.Collections.Generic;using "
                                 + "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/"
                                 + ".AbstractCollider;" +
                                 "using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.ColliderTransform;" +
                                 "using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.XSFTransform;",
                        Code = "NormShapeDirector_GS_COMPUTER_SYSTEM",
                    },
                },
                Mapping = new TableClusterConfig()
                {
                    Tables = new List<TableMapConfig>()
                    {
                        #region Table<-NormRowDirector+MasterBuffer(Add&Remove) GS_COMPUTER_SYSTEM+PRODUCT
                        new TableMapConfig()
                        {
                            // This entry and the two after it share this Name, set SkipOutput to
                            // "1" and name the add-and-remove row script. The tables
                            // Pass-through_A_APU, GS_CCM_RECENTLY_USED_APPS and
                            // GS_CCM_RECENTLY_USED_APPS_HOST set ShadowCopy to this Name and list
                            // only Desire values. EXE, ProductFileInfo and SystemSoftwareFile do
                            // the same with EXE_MASTER. Source takes several forms: a bare name, a
                            // leading @ or @@, element@attribute, and element@attribute followed
                            // by a [@name="..."] filter. Some entries leave Source empty but still
                            // name a Desire column. DestMaxLength, DefaultValue, InvisibleInRow,
                            // ClusterKeyName and ClusterMutexName are all given as strings.
                            Name = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            SkipOutput = "1",
                            RowDirectorScript = new ScriptConfig
                            {
                                Name= "NormRowDirector_AddRemoveMASTER",
                            },
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source = "@@ProdID",	Desire="",},
                                new FieldMapConfig(){Source="application@name", Desire="DisplayName", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@publisher", Desire="Publisher", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@version", Desire="Version", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="", Desire="InstallDate",},
                                new FieldMapConfig(){Source="application@maindir", Desire="InstallDir", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@versionid", Desire="versionid", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedayslastmonth",Desire="usagedayslastmonth", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedayslastquarter",Desire="usagedayslastquarter", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedayslastyear",Desire="usagedayslastyear", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagehourslastmonth",Desire="usagehourslastmonth", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagehourslastquarter",Desire="usagehourslastquarter", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagehourslastyear",Desire="usagehourslastyear", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedailyaverage",Desire="usagedailyaverage", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedailypeak",Desire="usagedailypeak", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagepercent",Desire="usagepercent", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedayslastmonthfoc",Desire="usagedayslastmonthfoc", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedayslastquarterfoc",Desire="usagedayslastquarterfoc", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedayslastyearfoc",Desire="usagedayslastyearfoc", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagehourslastmonthfoc",Desire="usagehourslastmonthfoc", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagehourslastquarterfoc",Desire="usagehourslastquarterfoc", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagehourslastyearfoc",Desire="usagehourslastyearfoc", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedailyaveragefoc",Desire="usagedailyaveragefoc", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagedailypeakfoc",Desire="usagedailypeakfoc", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@usagepercentfoc",Desire="usagepercentfoc", AdditionChildOf = "application"},
                                new FieldMapConfig(){Source="application@lastUsed",Desire="lastUsed", AdditionChildOf = "application"},

                                new FieldMapConfig(){Source="@ADDREMOVE_KEY",	Desire="", AdditionChildOf = "application"},
                            }
                        },
                        new TableMapConfig()
                        {
                            Name = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            SkipOutput = "1",
                            RowDirectorScript = new ScriptConfig
                            {
                                Name= "NormRowDirector_AddRemoveMASTER",
                            },
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source = "@@ProdID",	Desire="",},
                                new FieldMapConfig(){Source="partialapp@name", Desire="DisplayName", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@publisher", Desire="Publisher", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@version", Desire="Version", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="", Desire="InstallDate",},
                                new FieldMapConfig(){Source="partialapp@maindir", Desire="InstallDir", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@versionid", Desire="versionid", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedayslastmonth",Desire="usagedayslastmonth", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedayslastquarter",Desire="usagedayslastquarter", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedayslastyear",Desire="usagedayslastyear", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagehourslastmonth",Desire="usagehourslastmonth", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagehourslastquarter",Desire="usagehourslastquarter", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagehourslastyear",Desire="usagehourslastyear", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedailyaverage",Desire="usagedailyaverage", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedailypeak",Desire="usagedailypeak", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagepercent",Desire="usagepercent", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedayslastmonthfoc",Desire="usagedayslastmonthfoc", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedayslastquarterfoc",Desire="usagedayslastquarterfoc", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedayslastyearfoc",Desire="usagedayslastyearfoc", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagehourslastmonthfoc",Desire="usagehourslastmonthfoc", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagehourslastquarterfoc",Desire="usagehourslastquarterfoc", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagehourslastyearfoc",Desire="usagehourslastyearfoc", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedailyaveragefoc",Desire="usagedailyaveragefoc", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagedailypeakfoc",Desire="usagedailypeakfoc", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@usagepercentfoc",Desire="usagepercentfoc", AdditionChildOf = "partialapp"},
                                new FieldMapConfig(){Source="partialapp@lastUsed",Desire="lastUsed", AdditionChildOf = "partialapp"},

                                new FieldMapConfig(){Source="@ADDREMOVE_KEY",	Desire="", AdditionChildOf = "partialapp"},
                            }
                        },
                        #endregion
                        #region Table<-NormRowDirector+NetPUZZLE(Add&Remove) GS_COMPUTER_SYSTEM+PRODUCT
                        new TableMapConfig()
                        {
                            Name = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            SkipOutput = "1",
                            RowDirectorScript = new ScriptConfig
                            {
                                Name= "NormRowDirector_AddRemoveMASTER",
                            },
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source = "@@ProdID",	Desire="",},
                                new FieldMapConfig(){Source="hwOSInstalledAppName", Desire="DisplayName"},
                                new FieldMapConfig(){Source="hwOSInstalledAppPublisher", Desire="Publisher", AdditionChildOf = "hwOSInstalledApps_value"},
                                new FieldMapConfig(){Source="hwOSInstalledAppVersion",Desire="Version", AdditionChildOf = "hwOSInstalledApps_value"},
                                new FieldMapConfig(){Source="",Desire="InstallDate",},
                                new FieldMapConfig(){Source="hwOSInstalledAppInstallDir", Desire="InstallDir", AdditionChildOf = "hwOSInstalledApps_value"},
                                new FieldMapConfig(){Source="",Desire="versionid"},
                                new FieldMapConfig(){Source="",Desire="usagedayslastmonth"},
                                new FieldMapConfig(){Source="",Desire="usagedayslastquarter"},
                                new FieldMapConfig(){Source="",Desire="usagedayslastyear"},
                                new FieldMapConfig(){Source="",Desire="usagehourslastmonth"},
                                new FieldMapConfig(){Source="",Desire="usagehourslastquarter"},
                                new FieldMapConfig(){Source="",Desire="usagehourslastyear"},
                                new FieldMapConfig(){Source="",Desire="usagedailyaverage"},
                                new FieldMapConfig(){Source="",Desire="usagedailypeak"},
                                new FieldMapConfig(){Source="",Desire="usagepercent"},
                                new FieldMapConfig(){Source="",Desire="usagedayslastmonthfoc"},
                                new FieldMapConfig(){Source="",Desire="usagedayslastquarterfoc"},
                                new FieldMapConfig(){Source="",Desire="usagedayslastyearfoc"},
                                new FieldMapConfig(){Source="",Desire="usagehourslastmonthfoc"},
                                new FieldMapConfig(){Source="",Desire="usagehourslastquarterfoc"},
                                new FieldMapConfig(){Source="",Desire="usagehourslastyearfoc"},
                                new FieldMapConfig(){Source="",Desire="usagedailyaveragefoc"},
                                new FieldMapConfig(){Source="",Desire="usagedailypeakfoc"},
                                new FieldMapConfig(){Source="",Desire="usagepercentfoc"},
                                new FieldMapConfig(){Source="",Desire="lastUsed"},
                                new FieldMapConfig(){Source="@ADDREMOVE_KEY",	Desire="", AdditionChildOf = "hwOSInstalledApps_value"},
                            }
                        },
                        new TableMapConfig()
                        {
                            Name = "Pass-through_A_APU",
                            ShadowCopy = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Desire="ResourceID",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="DisplayName"},
                                new FieldMapConfig(){Desire="Publisher"},
                                new FieldMapConfig(){Desire="Version"},
                                new FieldMapConfig(){Desire="InstallDate"},
                                new FieldMapConfig(){Desire="InstallDir"},
                                new FieldMapConfig(){Desire="versionid"},
                                new FieldMapConfig(){Desire="usagedayslastmonth"},
                                new FieldMapConfig(){Desire="usagedayslastquarter"},
                                new FieldMapConfig(){Desire="usagedayslastyear"},
                                new FieldMapConfig(){Desire="usagehourslastmonth"},
                                new FieldMapConfig(){Desire="usagehourslastquarter"},
                                new FieldMapConfig(){Desire="usagehourslastyear"},
                                new FieldMapConfig(){Desire="usagedailyaverage"},
                                new FieldMapConfig(){Desire="usagedailypeak"},
                                new FieldMapConfig(){Desire="usagepercent"},
                                new FieldMapConfig(){Desire="usagedayslastmonthfoc"},
                                new FieldMapConfig(){Desire="usagedayslastquarterfoc"},
                                new FieldMapConfig(){Desire="usagedayslastyearfoc"},
                                new FieldMapConfig(){Desire="usagehourslastmonthfoc"},
                                new FieldMapConfig(){Desire="usagehourslastquarterfoc"},
                                new FieldMapConfig(){Desire="usagehourslastyearfoc"},
                                new FieldMapConfig(){Desire="usagedailyaveragefoc"},
                                new FieldMapConfig(){Desire="usagedailypeakfoc"},
                                new FieldMapConfig(){Desire="usagepercentfoc"},
                                new FieldMapConfig(){},
                                new FieldMapConfig(){Desire=""},
                            }
                        },
                        new TableMapConfig()
                        {
                            Name = "GS_CCM_RECENTLY_USED_APPS",
                            ShadowCopy = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="ProdID",},
                                new FieldMapConfig(){Desire="DisplayName"},
                                new FieldMapConfig(){Desire="Publisher", },
                                new FieldMapConfig(){Desire="Version",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="LastUsedTime0",},
                                new FieldMapConfig(){Desire="GR_KEY",ClusterKeyName="GS_CCM_RECENTLY_USED_APPS_KEY"},
                                new FieldMapConfig(){Desire="FileName"},
                                new FieldMapConfig(){Desire="FileDescription",},
                                new FieldMapConfig(){Desire="FileVersion",},
                                new FieldMapConfig(){Desire="FileSize",},
                                new FieldMapConfig(){Desire="CompanyName",},
                                new FieldMapConfig(){Desire="ProductName",},
                                new FieldMapConfig(){Desire="ProductVersion",},
                                new FieldMapConfig(){Desire="ProductLanguage",},
                            }
                        },
                        new TableMapConfig()
                        {
                            Name = "GS_CCM_RECENTLY_USED_APPS_HOST",
                            ShadowCopy = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Desire="ResourceID",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="LastUsedTime0",},
                                new FieldMapConfig(){Desire="GR_KEY",},
                                new FieldMapConfig(){Desire="LaunchCount"},
                                new FieldMapConfig(){Desire="LastUserName0",},
                                new FieldMapConfig(){Desire="FolderPath",},
                            }
                        },

                        #endregion
                        #region Table
                        #region Table<-GS_LOGICAL_DISK
                        new TableMapConfig()
                        {
                            Name = "GS_LOGICAL_DISK",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="hwMountPointVolumeMedia", Desire="Description0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwMountPointVolumeType", Desire="FileSystem0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwMountPointVolumeFreeSpace", Desire="FreeSpace0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="", Desire="Name0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwMountPointVolumeTotalSize", Desire="Size0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwMountPointVolumeName", Desire="VolumeName0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwMountPointVolumeSerialNumber", Desire="VolumeSerialNumber0",DestMaxLength="1024"},
                            }
                        },
                        #endregion
                        #region Table<-GS_WORKSTATION_STATUS
                        new TableMapConfig()
                        {
                            Name = "GS_WORKSTATION_STATUS",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="hwScanDate",Desire="LastHWScan",DestMaxLength="1024"},
                            }
                        },
                        #endregion
                        #region Table<-GS_OPERATING_SYSTEM
                        new TableMapConfig()
                        {
                            Name = "GS_OPERATING_SYSTEM",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="",Desire="BootDevice0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwOSBuildLevel",Desire="BuildNumber0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwHostOS",Desire="Caption0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwLocaleCountryCode",Desire="CountryCode0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwOSServiceLevel",Desire="CSDVersion0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="InstallDate",Desire="InstallDate0"},
                                new FieldMapConfig(){Source="hwOSHostOsCategory",Desire="Manufacturer0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwHostOS",Desire="Name0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="",Desire="OSLanguage0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="",Desire="SystemDirectory0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="",Desire="TotalVirtualMemorySize0"},
                                new FieldMapConfig(){Source="",Desire="TotalVisibleMemorySize0"},
                                new FieldMapConfig(){Source="hwOSHostVersion",Desire="Version0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwOSBaseDir",Desire="WindowsDirectory0",DestMaxLength="1024"},
                            }
                        },
                        #endregion
                        #region Table<-GS_PROCESSOR
                        new TableMapConfig()
                        {
                            Name = "GS_PROCESSOR",
                            RowDirectorScript = new ScriptConfig
                            {
                                Assemblies = "System.Core.dll,System.dll,"
                                             +
                                             "/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/" +
                                             ",",
                                Usings = "using System;using System.Linq;using System.Collections.Generic;using "
                                         +
                                         "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/"
                                         + ".AbstractCollider;using " +
                                         "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.XSFTransform;",
                                Code = "NormRowDirector_GS_PROCESSOR",
                            },
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="hwCPUCount",Desire=""},
                                new FieldMapConfig(){Source="hwPhysicalCPUCount",Desire=""},
                                new FieldMapConfig(){Source="hwCPUPhysicalId",Desire=""},
                                new FieldMapConfig(){Source="@DeviceID0",Desire="DeviceID0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwCPUFamily",Desire="Family0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwCPUVendor",Desire="Manufacturer0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwCPUSpeed",Desire="MaxClockSpeed0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwCPUDescription",Desire="Name0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="@SocketDesignation0",Desire="SocketDesignation0",DestMaxLength="1024"},
                            }
                        },
                        #endregion
                        #region Table<-GS_X86_PC_MEMORY
                        new TableMapConfig()
                        {
                            Name = "GS_X86_PC_MEMORY",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "processedscanfile",Desire="",},
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="hwMemCMOSTotal",Desire="TotalPhysicalMemory0",DestMaxLength="1024"},
                            }
                        },
                        #endregion
                        #region Table<-GS_PC_BIOS
                        new TableMapConfig()
                        {
                            Name = "GS_PC_BIOS",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "processedscanfile",Desire="",},
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="hwsmbiosSystemManufacturer",Desire="Manufacturer0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwsmbiosSystemSerialNumber",Desire="SerialNumber0",DestMaxLength="1024"},
                            }
                        },
                        #endregion
                        #region Table<-GS_COMPUTER_SYSTEM
                        new TableMapConfig()
                        {
                            Name = "GS_COMPUTER_SYSTEM",
                            ShapeDirectorScript = new ScriptConfig
                            {
                                Name = "NormShapeDirector_GS_COMPUTER_SYSTEM",
                            },

                            RowDirectorScript = new ScriptConfig
                            {
                                Assemblies = "System.Core.dll,System.dll,"
                                             +
                                             "/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/" +
                                             ",",
                                Usings = "using System;using System.Linq;using System.Collections.Generic;using "
                                         +
                                         "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/"
                                         + ".AbstractCollider;using " +
                                         "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.ColliderTransform;" +
                                         "using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.XSFTransform;",
                                Code = "NormRowDirector_GS_COMPUTER_SYSTEM_PLUS",
                            },
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "processedscanfile",Desire="",},
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="hwOSEnvironmentName",Desire="",InvisibleInRow="1"},
                                new FieldMapConfig(){Source="hwOSEnvironmentValue",Desire="",InvisibleInRow="1"},
                                new FieldMapConfig(){Source="hwBiosManufacturer",Desire="Manufacturer0",DestMaxLength="1024",ClusterMutexName="GS_COMPUTER_SYSTEM_ManuModel"},
                                new FieldMapConfig(){Source="hwBiosMachineModel", Desire="Model0", DestMaxLength="1024",ClusterMutexName="GS_COMPUTER_SYSTEM_ManuModel"},
                                new FieldMapConfig(){Source="hwBiosSerialNumber", Desire="SerialNumber0"},
                                new FieldMapConfig(){Source="hwCPUCount", Desire="NumberOfProcessors0", DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]", Desire="SystemType0", DestMaxLength="1024"},
                            }
                        },
                        #endregion
                        #region Table<-GS_COMPUTER_SYSTEM
                        new TableMapConfig()
                        {
                            Name = "GS_COMPUTER_SYSTEM",
                            ShapeDirectorScript = new ScriptConfig
                            {
                                Name = "NormShapeDirector_GS_COMPUTER_SYSTEM",
                            },

                            RowDirectorScript = new ScriptConfig
                            {
                                Name = "NormRowDirector_GS_COMPUTER_SYSTEM",
                            },
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "processedscanfile",Desire="",},
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="hwOSEnvironmentName",Desire="",InvisibleInRow="1"},
                                new FieldMapConfig(){Source="hwOSEnvironmentValue",Desire="",InvisibleInRow="1"},
                                new FieldMapConfig(){Source="hwsmbiosSystemManufacturer",Desire="Manufacturer0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwsmbiosProductName", Desire="", ClusterMutexName="GS_COMPUTER_SYSTEM_ManuModel"},
                                new FieldMapConfig(){Source="hwsmbiosSystemSKUNumber", Desire="", ClusterMutexName="GS_COMPUTER_SYSTEM_ManuModel"},
                                new FieldMapConfig(){Source="@Model0",Desire="Model0",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwsmbiosSystemSerialNumber", Desire="SerialNumber0"},
                                new FieldMapConfig(){Source="hwCPUCount", Desire="NumberOfProcessors0", DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]", Desire="SystemType0", DestMaxLength="1024"},
                            }
                        },
                        #endregion
                        #region Table<-GUID
                        new TableMapConfig()
                        {
                            Name = "GUID",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="hwAssetTag",Desire="GUID",DestMaxLength="1024"},
                            }
                        },
                        #endregion
                        #region Table<-System
                        new TableMapConfig()
                        {
                            Name = "System",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="",Desire="AD_Site",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwDomainName",Desire="User_Domain",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwNetworkLogonName",Desire="User_Name",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwIPHostName",Desire="Name",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="hwIPDomain",Desire="Domain",DestMaxLength="1024"},
                                new FieldMapConfig(){Source="",Desire="Active",DefaultValue="1"},
                                new FieldMapConfig(){Source="",Desire="Obsolete",DefaultValue="0"},
                            }
                        },
                        #endregion
                        #region Table<-EXE_MASTER
                        new TableMapConfig()
                        {
                            Name = "EXE_MASTER",
                            SkipOutput = "1",
                            ShapeDirectorScript = new ScriptConfig
                            {
                                Assemblies = "System.Core.dll,System.dll,"
                                             + "/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/" + "," ,
                                Usings ="using System;using System.Linq;using System.Collections.Generic;using "
                                         + "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/" + ".AbstractCollider;using "
                                         + "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/" + ".XSFTransform;",
                                Code = "NormShapeDirector_EXE_MASTER",
                            },

                            RowDirectorScript = new ScriptConfig
                            {
                                Assemblies = "System.Core.dll,System.dll,"
                                             + "/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/" + "," ,
                                Usings = "using System;using System.Linq;using "
                                         + "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/" + ".AbstractCollider;using "
                                         + "/***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/" + ".XSFTransform;",
                                Code = "NormRowDirector_EXE_MASTER",
                            },
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Source = "@SrcUriIndex1Based",		Desire="ResourceID",},
                                new FieldMapConfig(){Source="@FileId",Desire="FileId", AdditionChildOf = "file"},
                                new FieldMapConfig(){Source="dir@name", Desire="InstallDir"},
                                new FieldMapConfig(){Source="file@name", Desire="FileName", AdditionChildOf = "file"},
                                new FieldMapConfig(){Source="verinfo@name", Desire="",InvisibleInRow="1"},
                                new FieldMapConfig(){Source="verinfo@value", Desire="",InvisibleInRow="1"},
                                new FieldMapConfig(){Source="", Desire="InstallDate"},
                                new FieldMapConfig(){Source="verinfo@value[@name=\"File Description\"]",Desire="FileDescription", AdditionChildOf = "file"},
                                new FieldMapConfig(){Source="verinfo@value[@name=\"File Version\"]", Desire="FileVersion",  AdditionChildOf = "file"},
                                new FieldMapConfig(){Source="file@size", Desire="FileSize",  AdditionChildOf = "file"},
                                new FieldMapConfig(){Source="verinfo@value[@name=\"Company Name\"]",Desire="CompanyName",  AdditionChildOf = "file"},
                                new FieldMapConfig(){Source="verinfo@value[@name=\"Product Name\"]",Desire="ProductName",  AdditionChildOf = "file"},
                                new FieldMapConfig(){Source="verinfo@value[@name=\"Product Version\"]",Desire="ProductVersion",  AdditionChildOf = "file"},
                                new FieldMapConfig(){Source="verinfo@value[@name=\"Language Code\"]",Desire="ProductLanguage",  AdditionChildOf = "file"},
                                new FieldMapConfig(){Source="file@versionid",Desire=""},
                            }
                        },
                        #endregion
                        #region Table<-EXE
                        new TableMapConfig()
                        {
                            Name = "EXE",
                            ShadowCopy = "EXE_MASTER",
                            SkipOutput = "1",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Desire=""},
                                new FieldMapConfig(){Desire=""},
                                new FieldMapConfig(){Desire="InstallDir"},
                                new FieldMapConfig(){Desire="FileName"},
                                new FieldMapConfig(){Desire=""},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="FileDescription"},
                                new FieldMapConfig(){Desire="FileVersion"},
                                new FieldMapConfig(){Desire="FileSize"},
                                new FieldMapConfig(){Desire="CompanyName"},
                                new FieldMapConfig(){Desire="ProductName"},
                                new FieldMapConfig(){Desire="ProductVersion"},
                                new FieldMapConfig(){Desire="ProductLanguage"},
                                new FieldMapConfig(){Desire="",},
                            }
                        },
                        #endregion
                        #region Table<-ProductFileInfo
                        new TableMapConfig()
                        {
                            Name = "ProductFileInfo",
                            ShadowCopy = "EXE_MASTER",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){},
                                new FieldMapConfig(){Desire="FileID",ClusterKeyName="ProductFileInfo_FileID"},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="FileName",DestMaxLength="1024"},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="FileDescription",DestMaxLength="2000"},
                                new FieldMapConfig(){Desire="FileVersion",  DestMaxLength="512"},
                                new FieldMapConfig(){Desire="FileSize",  DestMaxLength="64"},
                                new FieldMapConfig(){Desire="CompanyName",  DestMaxLength="1024"},
                                new FieldMapConfig(){Desire="ProductName",  DestMaxLength="1024"},
                                new FieldMapConfig(){Desire="ProductVersion",  DestMaxLength="512"},
                                new FieldMapConfig(){Desire="ProductLanguage",  DestMaxLength="256"},
                                new FieldMapConfig(){Desire="",},
                            }
                        },
                        #endregion
                        #region Table<-SystemSoftwareFile
                        new TableMapConfig()
                        {
                            Name = "SystemSoftwareFile",
                            ShadowCopy = "EXE_MASTER",
                            Fields = new List<FieldMapConfig>()
                            {
                                new FieldMapConfig(){Desire="ResourceID",},
                                new FieldMapConfig(){Desire="FileId",},
                                new FieldMapConfig(){Desire="InstallDir",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="InstallDate",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                                new FieldMapConfig(){Desire="",},
                            }
                        },
                        #endregion
                        #endregion
                    }
                }
                // EMD Mapping
            };
        }
    }
}
