/*
 * Builds one static PuzzleTransformConfig and provides a nested helper that writes it out as
 * indented XML. The configuration holds connection, batching and parallel settings, a shared
 * script list, and a list of TableMapConfig entries. Each entry pairs Source strings with Desire
 * column names. Some tables read their own Sources. Others use ShadowCopy to name a master table
 * and list entries with no Source that line up with the master's fields one by one. Directors are
 * given either by a shared script Name or as inline Assemblies, Usings and Code. The helper only
 * reads the static instance; nothing in this class changes it after it is built.
 */
using System;
using System.Collections.Generic;

namespace SOLDERA.API.TORLENO.XSFTransform
{
    using SOLDERA.API.TORLENO.ColliderTransform;

    /// <summary>
    /// Static holder for the SpecTuning configuration and for the nested serialization helper. It
    /// has no instance state. Every reader of the field gets the same object, which the static
    /// field initializer builds once before any static member of the class is first used.
    /// </summary>
    [Serializable]
    public static class TORLENOPuzzleTransformConfig
    {
        /// <summary>
        /// Every setting here is a string, including the counts "10000", "100000" and "20" and the
        /// "1" flags, so nothing at this point checks that they parse as numbers. Connection is a
        /// verbatim literal, so each doubled quote becomes a single quote character. Because the
        /// literal opens at the end of a line, the stored text starts with a line break. For
        /// example, ""Context"":null is stored as "Context":null. The plain parallel options are
        /// "Auto" while the _EXPRESS pair is "1", and all four Schema flags are "1".
        /// </summary>
        public static readonly PuzzleTransformConfig TORLENOPuzzleTransformConfig_SpecTuning = new PuzzleTransformConfig()
            {
                Connection = 
@"
{
""Context"":null,
""CheckConnection"":""XSFCOMPACT_CheckConnection"",
""GetWriteHandler"":""XSFCOMPACT_GetWriteHandler"",
""GetSourceAction"":""XSFCOMPACT_GetSourceAction""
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
                Scripts = new List<ScriptConfig>
                {
                    new ScriptConfig
                    {
                        // Shared scripts are declared once here with their assemblies, usings and
                        // code, and tables refer to them by Name alone. The three master tables
                        // below name "TORLENORowDirector_AddRemoveMASTER" and both GS_COMPUTER_SYSTEM
                        // tables name their directors this way, so renaming an entry here means
                        // renaming every reference to it. Inline scripts further down
                        // (GS_PROCESSOR, the first GS_COMPUTER_SYSTEM, EXE_MASTER) carry their own
                        // Assemblies, Usings and Code and no Name. In each Assemblies list the
                        // trailing comma leaves an empty last item, and the bracketed markers
                        // around the assembly and namespace text are kept exactly as written.
                        Name = "TORLENORowDirector_AddRemoveMASTER",
                        Assemblies = "System.Core.dll,System.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                        Usings = "using System;using System.Linq;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.AbstractCollider;",
                        Code = "TORLENORowDirector_AddRemoveMASTER",
                    },
                    new ScriptConfig
                    {
                        Name = "TORLENORowDirector_GS_COMPUTER_SYSTEM",
                        Assemblies = "System.Core.dll,System.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                        Usings = "using System;using System.Linq;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.AbstractCollider;",
                        Code = "TORLENORowDirector_GS_COMPUTER_SYSTEM",
                    },        
                    new ScriptConfig 
                    {
                        Name = "TORLENOShapeDirector_GS_COMPUTER_SYSTEM",
                        Assemblies = "System.Core.dll,System.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                        Usings = "using System;using System.Linq;using System.Collections.Generic;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.AbstractCollider;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.ColliderTransform;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.XSFTransform;",
                        Code = "TORLENOShapeDirector_GS_COMPUTER_SYSTEM"
                    }
                },
                Mapping = new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
                    {
                        new TableMapConfig
                        {
                            // This is the first of three tables named
                            // "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO". All three set SkipOutput
                            // "1" and the shared AddRemoveMASTER row director. Each has 28 fields
                            // in one order: ResourceID, an unnamed @@ProdID slot, DisplayName
                            // through InstallDir, versionid, nine usage columns, their nine foc
                            // counterparts, lastUsed, and an unnamed @ADDREMOVE_KEY slot. This
                            // table reads attributes of the application element. The shadow tables
                            // below name this string and list the same 28 positions. A change of
                            // count or order here must therefore be matched in the other two
                            // masters and in every shadow to keep them aligned.
                            Name = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            SkipOutput = "1",
                            RowDirectorScript = new ScriptConfig
                            {
                                Name = "TORLENORowDirector_AddRemoveMASTER",
                            },
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // Sources of the form element@attribute pair an element name
                                    // with an attribute name, as in application@name. Sources that
                                    // begin with "@" or "@@" name no element. Every table that
                                    // lists Sources has "@SrcUriIndex1Based" as its ResourceID
                                    // field. An empty Desire, as on @@ProdID, keeps a field in the
                                    // list without naming a column for it. An empty Source, as on
                                    // InstallDate, names a column with nothing read for it.
                                    // AdditionChildOf repeats the element name of each
                                    // application@ Source.
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "@@ProdID",
                                    Desire = "",
                                },

                                //Application Table Mappings
                                new FieldMapConfig
                                {
                                    Source = "application@name",
                                    Desire = "DisplayName",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig
                                {
                                    Source = "application@publisher",
                                    Desire = "Publisher",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@version",
                                    Desire = "Version",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "InstallDate",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@maindir",
                                    Desire = "InstallDir",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@versionid",
                                    Desire = "versionid",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedayslastmonth",
                                    Desire = "usagedayslastmonth",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedayslastquarter",
                                    Desire = "usagedayslastquarter",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedayslastyear",
                                    Desire = "usagedayslastyear",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagehourslastmonth",
                                    Desire = "usagehourslastmonth",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagehourslastquarter",
                                    Desire = "usagehourslastquarter",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagehourslastyear",
                                    Desire = "usagehourslastyear",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedailyaverage",
                                    Desire = "usagedailyaverage",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedailypeak",
                                    Desire = "usagedailypeak",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagepercent",
                                    Desire = "usagepercent",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedayslastmonthfoc",
                                    Desire = "usagedayslastmonthfoc",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedayslastquarterfoc",
                                    Desire = "usagedayslastquarterfoc",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedayslastyearfoc",
                                    Desire = "usagedayslastyearfoc",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagehourslastmonthfoc",
                                    Desire = "usagehourslastmonthfoc",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagehourslastquarterfoc",
                                    Desire = "usagehourslastquarterfoc",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagehourslastyearfoc",
                                    Desire = "usagehourslastyearfoc",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedailyaveragefoc",
                                    Desire = "usagedailyaveragefoc",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagedailypeakfoc",
                                    Desire = "usagedailypeakfoc",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@usagepercentfoc",
                                    Desire = "usagepercentfoc",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "application@lastUsed",
                                    Desire = "lastUsed",
                                    AdditionChildOf = "application",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "@ADDREMOVE_KEY",
                                    Desire = "",
                                    AdditionChildOf = "application",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            SkipOutput = "1",
                            RowDirectorScript = new ScriptConfig
                            {
                                Name = "TORLENORowDirector_AddRemoveMASTER",
                            },
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // This is the second master under the same shared name, with
                                    // the same SkipOutput and row director as the first. It
                                    // repeats the first master's 28 fields in the same order and
                                    // with the same Desire names. The only difference is that
                                    // every element-bound Source and AdditionChildOf uses
                                    // partialapp in place of application. The InstallDate slot
                                    // again has an empty Source and no AdditionChildOf.
                                    // @ADDREMOVE_KEY carries AdditionChildOf "partialapp" even
                                    // though its Source names no element.
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "@@ProdID",
                                    Desire = "",
                                },

                                //Partialapp Table Mappings
                                new FieldMapConfig
                                {
                                    Source = "partialapp@name",
                                    Desire = "DisplayName",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig
                                {
                                    Source = "partialapp@publisher",
                                    Desire = "Publisher",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@version",
                                    Desire = "Version",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "InstallDate",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@maindir",
                                    Desire = "InstallDir",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@versionid",
                                    Desire = "versionid",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedayslastmonth",
                                    Desire = "usagedayslastmonth",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedayslastquarter",
                                    Desire = "usagedayslastquarter",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedayslastyear",
                                    Desire = "usagedayslastyear",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagehourslastmonth",
                                    Desire = "usagehourslastmonth",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagehourslastquarter",
                                    Desire = "usagehourslastquarter",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagehourslastyear",
                                    Desire = "usagehourslastyear",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedailyaverage",
                                    Desire = "usagedailyaverage",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedailypeak",
                                    Desire = "usagedailypeak",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagepercent",
                                    Desire = "usagepercent",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedayslastmonthfoc",
                                    Desire = "usagedayslastmonthfoc",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedayslastquarterfoc",
                                    Desire = "usagedayslastquarterfoc",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedayslastyearfoc",
                                    Desire = "usagedayslastyearfoc",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagehourslastmonthfoc",
                                    Desire = "usagehourslastmonthfoc",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagehourslastquarterfoc",
                                    Desire = "usagehourslastquarterfoc",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagehourslastyearfoc",
                                    Desire = "usagehourslastyearfoc",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedailyaveragefoc",
                                    Desire = "usagedailyaveragefoc",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagedailypeakfoc",
                                    Desire = "usagedailypeakfoc",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@usagepercentfoc",
                                    Desire = "usagepercentfoc",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "partialapp@lastUsed",
                                    Desire = "lastUsed",
                                    AdditionChildOf = "partialapp",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "@ADDREMOVE_KEY",
                                    Desire = "",
                                    AdditionChildOf = "partialapp",
                                },                                                 
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            SkipOutput = "1",
                            RowDirectorScript = new ScriptConfig
                            {
                                Name = "TORLENORowDirector_AddRemoveMASTER",
                            },
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // This third master under the shared name reads
                                    // hwOSInstalledApp* sources instead of element attributes.
                                    // Only DisplayName, Publisher, Version and InstallDir read
                                    // values. InstallDate, versionid, all eighteen usage columns
                                    // and lastUsed keep their Desire names but have empty Sources,
                                    // so the list still has 28 entries in the masters' order.
                                    // DisplayName is the only field that reads a value yet has no
                                    // AdditionChildOf. Publisher, Version, InstallDir and
                                    // @ADDREMOVE_KEY all use "hwOSInstalledApps_value".
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "@@ProdID",
                                    Desire = "",
                                },

                                //Installed applications Table Mappings
                                new FieldMapConfig
                                {
                                    Source = "hwOSInstalledAppName",
                                    Desire = "DisplayName",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSInstalledAppPublisher",
                                    Desire = "Publisher",
                                    AdditionChildOf = "hwOSInstalledApps_value",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "hwOSInstalledAppVersion",
                                    Desire = "Version",
                                    AdditionChildOf = "hwOSInstalledApps_value",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "InstallDate",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "hwOSInstalledAppInstallDir",
                                    Desire = "InstallDir",
                                    AdditionChildOf = "hwOSInstalledApps_value",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "versionid",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedayslastmonth",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedayslastquarter",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedayslastyear",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagehourslastmonth",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagehourslastquarter",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagehourslastyear",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedailyaverage",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedailypeak",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagepercent",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedayslastmonthfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedayslastquarterfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedayslastyearfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagehourslastmonthfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagehourslastquarterfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagehourslastyearfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedailyaveragefoc",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagedailypeakfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "usagepercentfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "",
                                    Desire = "lastUsed",
                                },
                                new FieldMapConfig 
                                {
                                    Source = "@ADDREMOVE_KEY",
                                    Desire = "",
                                    AdditionChildOf = "hwOSInstalledApps_value",
                                },
                            }
                        },

                        new TableMapConfig
                        {
                            Name = "Pass-through_A_APU",
                            ShadowCopy = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // This shadow of the shared master name has no Sources; its
                                    // entries sit against the master's 28 fields position by
                                    // position. It keeps ResourceID and the columns from
                                    // DisplayName through usagepercentfoc under the masters'
                                    // Desire names. Position 2, the @@ProdID slot, has an empty
                                    // Desire. Position 27, lastUsed, is an empty initializer that
                                    // sets no property at all. Position 28, @ADDREMOVE_KEY, sets
                                    // Desire to an empty string. Unlike the masters, this table
                                    // sets no SkipOutput. ShadowCopy names a string that three
                                    // tables share.
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Desire = "",
                                },

                                new FieldMapConfig
                                {
                                    Desire = "DisplayName",
                                },
                                new FieldMapConfig
                                {
                                    Desire = "Publisher",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "Version",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "InstallDate",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "InstallDir",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "versionid",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedayslastmonth",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedayslastquarter",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedayslastyear",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagehourslastmonth",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagehourslastquarter",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagehourslastyear",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedailyaverage",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedailypeak",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagepercent",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedayslastmonthfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedayslastquarterfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedayslastyearfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagehourslastmonthfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagehourslastquarterfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagehourslastyearfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedailyaveragefoc",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagedailypeakfoc",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "usagepercentfoc",
                                },
                                new FieldMapConfig{},
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "GS_CCM_RECENTLY_USED_APPS",
                            ShadowCopy = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // This table has 36 entries against the master's 28. Position
                                    // 1 leaves ResourceID unnamed. Position 2 names the @@ProdID
                                    // slot ProdID, and positions 3 to 5 keep DisplayName,
                                    // Publisher and Version. Positions 6 to 26 are unnamed.
                                    // Position 27 names lastUsed as LastUsedTime0, and position 28
                                    // names @ADDREMOVE_KEY as GR_KEY. GR_KEY alone carries
                                    // ClusterKeyName "GS_CCM_RECENTLY_USED_APPS_KEY". The eight
                                    // entries after position 28, FileName through ProductLanguage,
                                    // lie past the end of the master's list. They use the same
                                    // Desire names that EXE_MASTER produces.
                                    Desire = "",
                                },
                                new FieldMapConfig
                                {
                                    Desire = "ProdID",
                                },
                                new FieldMapConfig
                                {
                                    Desire = "DisplayName",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "Publisher",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "Version",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "LastUsedTime0",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "GR_KEY",
                                    ClusterKeyName = "GS_CCM_RECENTLY_USED_APPS_KEY",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "FileName",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "FileDescription",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "FileVersion",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "FileSize",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "CompanyName",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "ProductName",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "ProductVersion",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "ProductLanguage",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "GS_CCM_RECENTLY_USED_APPS_HOST",
                            ShadowCopy = "Pass-through_A_APU_MASTER+KEYVAL-KEYPRO",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // This table has 31 entries against the master's 28.
                                    // ResourceID is at position 1 and positions 2 to 26 are
                                    // unnamed. LastUsedTime0 and GR_KEY sit at positions 27 and
                                    // 28, as in GS_CCM_RECENTLY_USED_APPS. LaunchCount,
                                    // LastUserName0 and FolderPath follow, past the master's end.
                                    // Here GR_KEY carries no ClusterKeyName, so that key name is
                                    // set only on the sibling table. None of these entries names a
                                    // Source, so each column's place in this list is what ties it
                                    // to a master field.
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "LastUsedTime0",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "GR_KEY",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "LaunchCount",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "LastUserName0",
                                },
                                new FieldMapConfig 
                                {
                                    Desire = "FolderPath",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "GS_LOGICAL_DISK",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // This table reads its own Sources, with no director and no
                                    // shadow. All seven columns after ResourceID carry
                                    // DestMaxLength "1024", while ResourceID has no cap. Name0 has
                                    // an empty Source. The other six take hwMountPointVolume*
                                    // sources: media, type, free space, total size, name and
                                    // serial number. These feed Description0, FileSystem0,
                                    // FreeSpace0, Size0, VolumeName0 and VolumeSerialNumber0, in
                                    // that order.
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwMountPointVolumeMedia",
                                    Desire = "Description0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwMountPointVolumeType",
                                    Desire = "FileSystem0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwMountPointVolumeFreeSpace",
                                    Desire = "FreeSpace0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "Name0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwMountPointVolumeTotalSize",
                                    Desire = "Size0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwMountPointVolumeName",
                                    Desire = "VolumeName0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwMountPointVolumeSerialNumber",
                                    Desire = "VolumeSerialNumber0",
                                    DestMaxLength = "1024",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "GS_WORKSTATION_STATUS",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // This is the smallest table: ResourceID plus LastHWScan, read
                                    // from hwScanDate and capped at 1024. No director script is
                                    // attached, and no field sets a format or conversion for the
                                    // date-named source.
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwScanDate",
                                    Desire = "LastHWScan",
                                    DestMaxLength = "1024",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "GS_OPERATING_SYSTEM",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // hwHostOS is the Source for two columns, Caption0 and Name0.
                                    // InstallDate0 reads a Source named "InstallDate" with no hw
                                    // prefix and no length cap. BootDevice0, OSLanguage0,
                                    // SystemDirectory0 and the two memory-size columns have empty
                                    // Sources, and the memory columns also set no DestMaxLength.
                                    // Manufacturer0 comes from hwOSHostOsCategory, Version0 from
                                    // hwOSHostVersion, BuildNumber0 from hwOSBuildLevel, and
                                    // WindowsDirectory0 from hwOSBaseDir.
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "BootDevice0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSBuildLevel",
                                    Desire = "BuildNumber0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwHostOS",
                                    Desire = "Caption0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwLocaleCountryCode",
                                    Desire = "CountryCode0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSServiceLevel",
                                    Desire = "CSDVersion0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "InstallDate",
                                    Desire = "InstallDate0",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSHostOsCategory",
                                    Desire = "Manufacturer0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwHostOS",
                                    Desire = "Name0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "OSLanguage0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "SystemDirectory0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "TotalVirtualMemorySize0",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "TotalVisibleMemorySize0",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSHostVersion",
                                    Desire = "Version0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSBaseDir",
                                    Desire = "WindowsDirectory0",
                                    DestMaxLength = "1024",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "GS_PROCESSOR",
                            RowDirectorScript = new ScriptConfig
                            {
                                Assemblies = "System.Core.dll,System.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                                Usings = "using System;using System.Linq;using System.Collections.Generic;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.AbstractCollider;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.XSFTransform;",
                                Code = "TORLENORowDirector_GS_PROCESSOR",
                            },
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // The CPU count, physical CPU count and physical id are read
                                    // but have an empty Desire, so they reach no column by name;
                                    // the row director "TORLENORowDirector_GS_PROCESSOR" is the only
                                    // code here that can use them. DeviceID0 and
                                    // SocketDesignation0 come from "@" sources rather than scan
                                    // elements.
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwCPUCount",
                                    Desire = "",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwPhysicalCPUCount",
                                    Desire = "",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwCPUPhysicalId",
                                    Desire = "",
                                },
                                new FieldMapConfig
                                {
                                    Source = "@DeviceID0",
                                    Desire = "DeviceID0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwCPUFamily",
                                    Desire = "Family0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwCPUVendor",
                                    Desire = "Manufacturer0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwCPUSpeed",
                                    Desire = "MaxClockSpeed0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwCPUDescription",
                                    Desire = "Name0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source= "@SocketDesignation0",
                                    Desire= "SocketDesignation0",
                                    DestMaxLength = "1024",
                                },
                            }
                        },
                        new TableMapConfig 
                        {
                            Name = "GS_X86_PC_MEMORY",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // "processedscanfile" opens this table, GS_PC_BIOS and both
                                    // GS_COMPUTER_SYSTEM tables, always with an empty Desire and
                                    // always before ResourceID. It is read but never named as a
                                    // column. The only column that carries data here is
                                    // TotalPhysicalMemory0, from hwMemCMOSTotal, capped at 1024.
                                    // No director is attached.
                                    Source = "processedscanfile",
                                    Desire = "",
                                },

                                new FieldMapConfig
                                {
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwMemCMOSTotal",
                                    Desire = "TotalPhysicalMemory0",
                                    DestMaxLength = "1024",
                                },
                                
                            }
                        },
                        new TableMapConfig 
                        {
                            Name = "GS_PC_BIOS",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // This table reads hwsmbiosSystemManufacturer and
                                    // hwsmbiosSystemSerialNumber. The second GS_COMPUTER_SYSTEM
                                    // table uses the same two Sources for its Manufacturer0 and
                                    // SerialNumber0, so a change to those element names touches
                                    // both tables. Here both columns are capped at 1024.
                                    // SerialNumber0 in either GS_COMPUTER_SYSTEM table sets no
                                    // DestMaxLength.
                                    Source = "processedscanfile",
                                    Desire = "",
                                },
                                new FieldMapConfig
                                {
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwsmbiosSystemManufacturer",
                                    Desire = "Manufacturer0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwsmbiosSystemSerialNumber",
                                    Desire = "SerialNumber0",
                                    DestMaxLength = "1024",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "GS_COMPUTER_SYSTEM",
                            ShapeDirectorScript = new ScriptConfig
                            {
                                Name = "TORLENOShapeDirector_GS_COMPUTER_SYSTEM",
                            },
                            RowDirectorScript= new ScriptConfig
                            {
                                Assemblies = "System.Core.dll,System.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                                Usings = "using System;using System.Linq;using System.Collections.Generic;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.AbstractCollider;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.ColliderTransform;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.XSFTransform;",
                                Code = "TORLENORowDirector_GS_COMPUTER_SYSTEM_PLUS"
                            },
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // First of two GS_COMPUTER_SYSTEM tables with the same name
                                    // and shape director. This one reads the hwBios* sources and
                                    // uses the inline row director
                                    // "TORLENORowDirector_GS_COMPUTER_SYSTEM_PLUS"; the second reads
                                    // the hwsmbios* sources and uses the shared
                                    // "TORLENORowDirector_GS_COMPUTER_SYSTEM". Manufacturer0 and
                                    // Model0 share ClusterMutexName
                                    // "GS_COMPUTER_SYSTEM_ManuModel", the same name the second
                                    // table puts on its product name and SKU fields, so that name
                                    // links fields across both tables. The environment name and
                                    // value fields are marked InvisibleInRow.
                                    Source = "processedscanfile",
                                    Desire = "",
                                },
                                new FieldMapConfig
                                {
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSEnvironmentName",
                                    Desire = "",
                                    InvisibleInRow = "1",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSEnvironmentValue",
                                    Desire = "",
                                    InvisibleInRow = "1",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwBiosManufacturer",
                                    Desire = "Manufacturer0",
                                    DestMaxLength = "1024",
                                    ClusterMutexName = "GS_COMPUTER_SYSTEM_ManuModel",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwBiosMachineModel",
                                    Desire = "Model0",
                                    DestMaxLength = "1024",
                                    ClusterMutexName = "GS_COMPUTER_SYSTEM_ManuModel",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwBiosSerialNumber",
                                    Desire = "SerialNumber0",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwCPUCount",
                                    Desire = "NumberOfProcessors0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]",
                                    Desire = "SystemType0",
                                    DestMaxLength = "1024",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "GS_COMPUTER_SYSTEM",
                            ShapeDirectorScript = new ScriptConfig
                            {
                                Name = "TORLENOShapeDirector_GS_COMPUTER_SYSTEM",
                            },
                            RowDirectorScript= new ScriptConfig
                            {
                                Name = "TORLENORowDirector_GS_COMPUTER_SYSTEM"
                            },
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // Both GS_COMPUTER_SYSTEM tables name the same six columns in
                                    // the same order: ResourceID, Manufacturer0, Model0,
                                    // SerialNumber0, NumberOfProcessors0 and SystemType0. This one
                                    // has 11 entries against the first table's 9, because of the
                                    // two extra unnamed product name and SKU fields. Model0 here
                                    // reads "@Model0", a source that names no element, instead of
                                    // reading hwsmbiosProductName directly. Manufacturer0 in this
                                    // table has no ClusterMutexName, unlike its counterpart in the
                                    // first table. The NumberOfProcessors0 and SystemType0 fields
                                    // are identical in both tables.
                                    Source = "processedscanfile",
                                    Desire = "",
                                },
                                new FieldMapConfig
                                {
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSEnvironmentName",
                                    Desire = "",
                                    InvisibleInRow = "1",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSEnvironmentValue",
                                    Desire = "",
                                    InvisibleInRow = "1",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwsmbiosSystemManufacturer",
                                    Desire = "Manufacturer0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwsmbiosProductName",
                                    Desire = "",
                                    ClusterMutexName = "GS_COMPUTER_SYSTEM_ManuModel",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwsmbiosSystemSKUNumber",
                                    Desire = "",
                                    ClusterMutexName = "GS_COMPUTER_SYSTEM_ManuModel",
                                },
                                new FieldMapConfig
                                {
                                    Source = "@Model0",
                                    Desire = "Model0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwsmbiosSystemSerialNumber",
                                    Desire = "SerialNumber0",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwCPUCount",
                                    Desire = "NumberOfProcessors0",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]",
                                    Desire = "SystemType0",
                                    DestMaxLength = "1024",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "GUID",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // This table has two fields: ResourceID and a column named
                                    // GUID, which takes its value from hwAssetTag and is capped at
                                    // 1024. No field here generates an identifier or checks its
                                    // form; the column holds whatever the hwAssetTag source
                                    // supplies.
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwAssetTag",
                                    Desire = "GUID",
                                    DestMaxLength = "1024",
                                },
                            }
                        },
                        new TableMapConfig
                        {
                            Name = "System",
                            Fields = new List<FieldMapConfig>
                            {
                                new FieldMapConfig
                                {
                                    // Active and Obsolete have empty Sources and are the only
                                    // fields in this configuration that set DefaultValue. Their
                                    // defaults are the strings "1" and "0", and neither sets a
                                    // length cap. AD_Site also has an empty Source but no default.
                                    // User_Domain comes from hwDomainName, Domain from hwIPDomain
                                    // and Name from hwIPHostName. One row therefore holds two
                                    // domain columns taken from different sources.
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "AD_Site",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwDomainName",
                                    Desire = "User_Domain",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwNetworkLogonName",
                                    Desire = "User_Name",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwIPHostName",
                                    Desire = "Name",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "hwIPDomain",
                                    Desire = "Domain",
                                    DestMaxLength = "1024",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "Active",
                                    DefaultValue = "1",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "Obsolete",
                                    DefaultValue = "0",
                                },
                            }
                        },
                         new TableMapConfig
                         {
                             Name = "EXE_MASTER",
                             SkipOutput = "1",
                             ShapeDirectorScript = new ScriptConfig()
                             {
                                 Assemblies = "System.Core.dll,System.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                                 Usings = "using System;using System.Linq;using System.Collections.Generic;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.AbstractCollider;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.XSFTransform;",
                                 Code = "TORLENOShapeDirector_EXE_MASTER",
                             },
                             RowDirectorScript = new ScriptConfig()
                             {
                                 Assemblies = "System.Core.dll,System.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                                 Usings = "using System;using System.Linq;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.AbstractCollider;using /***<ColliderNamespace01*1*>***/MsNet4_MOVEUP.Portal20140604.Lab/***</ColliderNamespace01*1*>***/.XSFTransform;",
                                 Code = "TORLENORowDirector_EXE_MASTER",
                             },
                             Fields = new List<FieldMapConfig>
                             {
                                new FieldMapConfig
                                {
                                    // This is the master for the EXE, ProductFileInfo and
                                    // SystemSoftwareFile shadows. It sets SkipOutput "1" and has
                                    // inline shape and row directors, whose Usings differ only in
                                    // that the shape director adds System.Collections.Generic. Its
                                    // 15 fields fix the order the shadows follow. The verinfo name
                                    // and value pair is hidden by InvisibleInRow. Six columns each
                                    // pick one verinfo value through a bracketed name condition:
                                    // for example, "File Version" feeds FileVersion and "Language
                                    // Code" feeds ProductLanguage. dir@name feeds InstallDir
                                    // without AdditionChildOf. @FileId uses AdditionChildOf "file"
                                    // though it names no element. The last field, file@versionid,
                                    // is read with an empty Desire.
                                    Source = "@SrcUriIndex1Based",
                                    Desire = "ResourceID",
                                },
                                new FieldMapConfig
                                {
                                    Source = "@FileId",
                                    Desire = "FileId",
                                    AdditionChildOf = "file",
                                },
                                new FieldMapConfig
                                {
                                    Source = "dir@name",
                                    Desire = "InstallDir",
                                },
                                new FieldMapConfig
                                {
                                    Source = "file@name",
                                    Desire = "FileName",
                                    AdditionChildOf = "file",
                                },
                                new FieldMapConfig
                                {
                                    Source = "verinfo@name",
                                    Desire = "",
                                    InvisibleInRow = "1",
                                },
                                new FieldMapConfig
                                {
                                    Source = "verinfo@value",
                                    Desire = "",
                                    InvisibleInRow = "1",
                                },
                                new FieldMapConfig
                                {
                                    Source = "",
                                    Desire = "InstallDate",
                                },
                                new FieldMapConfig
                                {
                                    Source = "verinfo@value[@name=\"File Description\"]",
                                    Desire = "FileDescription",
                                    AdditionChildOf = "file",
                                },
                                new FieldMapConfig
                                {
                                    Source = "verinfo@value[@name=\"File Version\"]",
                                    Desire = "FileVersion",
                                    AdditionChildOf = "file",
                                },
                                new FieldMapConfig
                                {
                                    Source = "file@size",
                                    Desire = "FileSize",
                                    AdditionChildOf = "file",
                                },
                                new FieldMapConfig
                                {
                                    Source = "verinfo@value[@name=\"Company Name\"]",
                                    Desire = "CompanyName",
                                    AdditionChildOf = "file",
                                },
                                new FieldMapConfig
                                {
                                    Source = "verinfo@value[@name=\"Product Name\"]",
                                    Desire = "ProductName",
                                    AdditionChildOf = "file",
                                },
                                new FieldMapConfig
                                {
                                    Source = "verinfo@value[@name=\"Product Version\"]",
                                    Desire = "ProductVersion",
                                    AdditionChildOf = "file",
                                },
                                new FieldMapConfig
                                {
                                    Source = "verinfo@value[@name=\"Language Code\"]",
                                    Desire = "ProductLanguage",
                                    AdditionChildOf = "file",
                                },
                                new FieldMapConfig
                                {
                                    Source = "file@versionid",
                                    Desire = "",
                                },
                             }
                         },
                         new TableMapConfig 
                         {
                             Name = "EXE",
                             ShadowCopy = "EXE_MASTER",
                             SkipOutput = "1",
                             Fields = new List<FieldMapConfig>
                             {
                                 new FieldMapConfig
                                 {
                                     // This is the only one of EXE_MASTER's three shadows that
                                     // sets SkipOutput "1". Of its 15 entries, InstallDir,
                                     // FileName and the seven version-detail columns sit at the
                                     // master's positions 3, 4 and 8 to 14. ResourceID, FileId,
                                     // the hidden verinfo pair, InstallDate and versionid are left
                                     // unnamed. ProductFileInfo, the next shadow, differs in
                                     // several ways. It leaves position 3 unnamed and names
                                     // position 2 FileID with ClusterKeyName
                                     // "ProductFileInfo_FileID". It caps FileName at 1024 and
                                     // gives each version-detail column its own DestMaxLength,
                                     // from "64" for FileSize to "2000" for FileDescription. Its
                                     // position 1 is an empty initializer.
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "InstallDir",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "FileName",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "FileDescription",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "FileVersion",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "FileSize",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "CompanyName",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "ProductName",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "ProductVersion",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "ProductLanguage",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                             }
                         },
                        new TableMapConfig 
                        {
                            Name = "ProductFileInfo",
                            ShadowCopy = "EXE_MASTER",
                            Fields = new List<FieldMapConfig>
                            {
                                 new FieldMapConfig{},
                                 new FieldMapConfig
                                 {
                                     Desire = "FileID",
                                     ClusterKeyName = "ProductFileInfo_FileID"
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "FileName",
                                     DestMaxLength = "1024"
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "FileDescription",
                                     DestMaxLength = "2000"
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "FileVersion",
                                     DestMaxLength = "512"
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "FileSize",
                                     DestMaxLength = "64"
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "CompanyName",
                                     DestMaxLength = "1024"
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "ProductName",
                                     DestMaxLength = "1024"
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "ProductVersion",
                                     DestMaxLength = "512"
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "ProductLanguage",
                                     DestMaxLength = "256"
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire = "",
                                 }
                            }
                        },
                        new TableMapConfig 
                        {
                             Name = "SystemSoftwareFile",
                             ShadowCopy = "EXE_MASTER",
                             Fields = new List<FieldMapConfig>
                             {
                                 new FieldMapConfig
                                 {
                                     // This is the third EXE_MASTER shadow, and like
                                     // ProductFileInfo it sets no SkipOutput. It names only
                                     // ResourceID, FileId and InstallDir at positions 1 to 3, and
                                     // InstallDate at position 7, which has an empty Source in the
                                     // master. The other eleven of its 15 entries are unnamed. The
                                     // file-detail columns therefore appear in ProductFileInfo
                                     // rather than here.
                                     Desire= "ResourceID",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "FileId",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "InstallDir",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "InstallDate",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                                 new FieldMapConfig
                                 {
                                     Desire= "",
                                 },
                             }
                        },
                    }
                }
            };


        #region internal and private functions
        /// <summary>
        /// Container of unit tests that uses XmlSerialier to serialized 
        /// compilable PuzzleTransformConfig(s).
        /// </summary>
        public static class TORLENOPuzzleTransformConfigUnitTest1
        {
            /// <summary>
            /// Get path to xml files that used for deserializing and transform data
            /// </summary>
            /// <returns>Path to xml files</returns>
            private static string GetCasePath()
            {
                // Location is the full path of the assembly file itself, file name included, for
                // example C:\app\bin\Tests.dll, not the folder that contains it.
                string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Combining with ..\ and then the case folder gives
                // C:\app\bin\Tests.dll\..\SOLDERA.API.TORLENO\XSFTransform\XmlTetrisTestCases.
                // Path.Combine does not resolve the .. step. The step cancels the file name only
                // when the file-system calls that use the path normalize it, which lands on
                // C:\app\bin\SOLDERA.API.TORLENO\XSFTransform\XmlTetrisTestCases. The separators
                // are written as backslashes in the string.
                return System.IO.Path.Combine(System.IO.Path.Combine(assemblyPath, @"..\"), @"SOLDERA.API.TORLENO\XSFTransform\XmlTetrisTestCases");
            }
            /// <summary>
            /// Create a folder on <paramref name="path"/> if the folder doesn't 
            /// exist.
            /// </summary>
            /// <param name="path">Path of folder.</param>
            public static void CreateNewFolder(string path)
            {
                // Directory.Exists returns false for a missing folder. It also returns false when
                // a file, not a folder, sits at that path, so the create call still runs in that
                // case.
                if (!System.IO.Directory.Exists(path))
                {
                    // CreateDirectory also builds every missing parent folder, so the case folder
                    // need not exist beforehand. If a file already occupies the path, the call
                    // throws IOException instead of creating anything.
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            /// <summary>
            /// Serialize <see cref="TORLENOPuzzleTransformConfig.TORLENOPuzzleTransformConfig_SpecTuning"/> to
            /// outputFolder\TORLENOPuzzleConfig_SpecTuning.xml
            /// </summary>
            public static void Test_XmlSerializer_TORLENOPuzzleTransformConfig_SpecTuning()
            {
                // The case folder is resolved once here, and both the output folder and the target
                // file path are built from it, so they always share one root.
                var caseBasePath = GetCasePath();
                // The output folder must exist before the writer opens. XmlWriter.Create with a
                // file path opens a file stream that does not create missing folders, and it would
                // throw DirectoryNotFoundException.
                CreateNewFolder(System.IO.Path.Combine(caseBasePath,"outputFolder"));
                // The serializer is built for the declared type PuzzleTransformConfig. It writes
                // that type's public readable and writable members, and the nested lists become
                // repeated child elements.
                var xmlser = new System.Xml.Serialization.XmlSerializer(typeof(PuzzleTransformConfig));
                // XmlWriter.Create with a path creates the file, or overwrites one that already
                // exists. Indent = true puts nested elements on their own indented lines. The
                // using block disposes the writer, which flushes buffered output and closes the
                // file even if Serialize throws.
                using (var writer = System.Xml.XmlWriter.Create(System.IO.Path.Combine(caseBasePath, @"outputFolder\TORLENOPuzzleConfig_SpecTuning.xml"), new System.Xml.XmlWriterSettings { Indent = true}))
                {
                    // This serializes the shared static instance itself, so the file shows
                    // whatever state that object holds when the call runs. The method returns
                    // nothing and asserts nothing, so the written file is its only result.
                    xmlser.Serialize(writer, TORLENOPuzzleTransformConfig.TORLENOPuzzleTransformConfig_SpecTuning);
                }
            }
        }
        #endregion
    }
}
