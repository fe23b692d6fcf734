/*
 * Builds one static PuzzleTransformConfig that describes how computer inventory is read from a
 * remote XML REST resource and reshaped into output tables. Its Connection JSON holds C# snippets
 * inside ScriptConfig elements. These snippets create the authenticated WebClient, probe the
 * endpoint, turn the computer list into per-computer URIs, wrap reader calls in a retrying proxy
 * and log each table write. Row director scripts rewrite parsed rows before field mapping: they
 * hash software keys, turn epoch values into dates or activity flags, scale memory and expand one
 * processor row into several. UnixTimeHelper supplies the epoch arithmetic those scripts call, and
 * a helper serializes the whole config to XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLDERA.API.TORLENO.ColliderTransform;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.CASPERTransform
{
/// <summary>
/// Holds only static members, so the config is built once when the type initializes and the same
/// instance is shared by every caller. In the FactorFlowReader snippet, each reader delegate
/// (FuncForward, FuncScopeName, FuncScopeValue, FuncIsEmptyScope) is first copied into a local and
/// then replaced by ConnectionHelper.GetInvokeProxy wrapped around that original. GetComputerIdList
/// selects computers/computer/id with XPath and appends /id/ plus each id value to the given
/// computers URI, so id 7 becomes that URI followed by /id/7, in document order.
/// </summary>
[Serializable]
public static class CASPERComputerIDConfig
{
#region UnixTimeHelper
/// <summary>
/// Converts between UTC DateTime values and Unix epoch counts. The row director scripts compiled
/// from this config reach it as CASPERComputerIDConfig.UnixTimeHelper, which is why those scripts
/// list SOLDERA.API.TORLENO.CASPERTransform in their usings. Renaming or moving the class breaks
/// them when the scripts are compiled, not when this project builds.
/// </summary>
public static class UnixTimeHelper
{
    /// <summary>
    /// The reference point for every conversion below. It is marked DateTimeKind.Utc so that values
    /// produced by AddSeconds or AddMilliseconds carry the Utc kind, matching DateTime.UtcNow.
    /// DateTime subtraction ignores Kind, so a local-kind epoch would not change the arithmetic but
    /// would mislabel the results.
    /// </summary>
    public readonly static DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Returns whole milliseconds since the epoch for the current UTC instant. This is the unit the
    /// director scripts assume for report_date_epoch and last_contact_time_epoch, since they divide
    /// those values by 1000 before converting them.
    /// </summary>
    public static long GetCurrentUnixTimestampMillis()
    {
        // TotalMilliseconds is a double, and the cast to long drops the fraction toward zero, so
        // 1234.9 ms elapsed becomes 1234. Any DateTime up to year 9999 stays well inside the long
        // range in milliseconds.
        return (long)(DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
    }

    /// <summary>
    /// Maps a millisecond count back to a UTC DateTime; negative counts give instants before 1970.
    /// AddMilliseconds throws ArgumentOutOfRangeException when the result would fall outside the
    /// DateTime range.
    /// </summary>
    public static DateTime DateTimeFromUnixTimestampMillis(long millis)
    {
        // Adding to the UTC epoch keeps the Utc kind; for example, 1500 gives one and a half
        // seconds past midnight of the epoch day.
        return UnixEpoch.AddMilliseconds(millis);
    }

    /// <summary>
    /// Seconds-resolution counterpart of the current timestamp, for sources that report epoch
    /// seconds rather than milliseconds.
    /// </summary>
    public static long GetCurrentUnixTimestampSeconds()
    {
        // Uses the same truncating cast as the millisecond version: 59.999 seconds elapsed yields
        // 59, so a caller comparing against it must allow up to one second of lag.
        return (long)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
    }

    public static DateTime DateTimeFromUnixTimestampSeconds(long seconds)
    {
        // The GS_WORKSTATION_STATUS director calls this with report_date_epoch/1000 and overwrites
        // /report_date_epoch in place with the result formatted as yyyy-MM-dd. The LastHWScan
        // field therefore maps a date string rather than the raw number. The sub-second remainder
        // and the time of day are both discarded, so inputs of 0 and 1999 produce the same date
        // text.
        return UnixEpoch.AddSeconds(seconds);
    }
}
#endregion

/// <summary>
/// The InvokeProxy snippet wraps each call so that it first checks cancellation through
/// connection.Context.ThrowIfCancelCSVCompilation. On failure, it retries only when the exception
/// or its inner exception has a type full name containing System.Net. and a message without
/// Unauthorized. The counter belongs to one wrapped call: with maxTryCount 5 and a 1.2-minute
/// (72-second) sleep, failures one to four each wait and retry, and the fifth rethrows, so one call
/// sleeps at most 288 seconds. Any other error, including an authorization failure or cancellation,
/// is traced and rethrown at once.
/// </summary>
public readonly static PuzzleTransformConfig CASPERComputerIDTransformConfig = 
new PuzzleTransformConfig
{
    Connection = @"
{
""Uri"":"""",
""UserName"":"""",
""Password"":"""",
""ApiPathComputers"":""JSSResource/computers"",
""Context"":null,
""InvokeProxy"":""
        <ScriptConfig Assemblies=\""System.Core.dll,System.dll,Microsoft.CSharp.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,\"" Usings=\""using System;using System.Linq;using SOLDERA.API.TORLENO.AbstractCollider;\"">
          <Code>/**<!*/[CDATA[
new Func<dynamic, Func<?>, Func<?>>(
(connection, call) => 
{
var LogWriteLine=new Action<string, Exception>((msg,ex)=>{});
LogWriteLine=new Action<string, Exception>((msg,ex)=>/***<LogWriteLine01>***/System.Diagnostics.Trace.WriteLine(msg)/***</LogWriteLine01>***/);

                        int tryCount=0;
                        int maxTryCount=5;
                        TimeSpan waitSpan=TimeSpan.FromMinutes(1.2);

                        return SOLDERA.API.TORLENO.StatementUp.ObjectAccessor.WrapAsTryInvoke(
                        call,
                        (srcCall)=>
                        {
                            return ()=>
                            {
connection.Context.ThrowIfCancelCSVCompilation();
                                return srcCall();
                            };
                        },
                        (ex, callInner, retryCall)=>
                        {
try
{
    connection.Context.ThrowIfCancelCSVCompilation();
}
catch(Exception exc)
{
    LogWriteLine(exc.Message, exc);
    throw;
}

                            tryCount++;
                            if(new Exception[]{ex,ex.InnerException,}.Any(err=>err!=null && 
                                err.GetType().FullName.Contains(\""System.Net.\"") &&
                                !err.Message.Contains(\""Unauthorized\"")))
                            {
                                if(tryCount<maxTryCount)
                                {
LogWriteLine(string.Format(\""net issue catched, retry after {0} minute.\"",waitSpan.TotalMinutes), ex);
                                    System.Threading.Thread.Sleep(waitSpan);
                                    return retryCall();
                                }
                                else
                                {
LogWriteLine(\""net issue catched, max retry exceeds.\"", ex);
                                    throw ex;
                                }
                            }
                            else
                            {
LogWriteLine(\""none-net issue catched.\"", ex);
                                throw ex;
                            }
                        });
})
]/**]>*/</Code>
        </ScriptConfig>
"",
""FactorWebClient"":""
        <ScriptConfig Assemblies=\""System.Core.dll,System.dll,Microsoft.CSharp.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,\"" Usings=\""using System;using System.Linq;\"">
          <Code>/**<!*/[CDATA[
new Func<dynamic, System.Net.WebClient>(
(connection) => 
{
                        var wc = new SOLDERA.API.TORLENO.StatementUp.OpenBehaviorWebClient(
                            TimeSpan.FromMinutes(2.5));
                        wc.Credentials = new System.Net.NetworkCredential
                        {
                            UserName = connection.UserName,
                            Password = connection.Password,
                        };
                        return wc;
})
]/**]>*/</Code>
        </ScriptConfig>
"",
""FactorFlowReader"":""
        <ScriptConfig Assemblies=\""System.Core.dll,System.dll,Microsoft.CSharp.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,System.Xml.dll,\"" Usings=\""using System;using System.Linq;using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders;\"">
          <Code>/**<!*/[CDATA[
new Func<dynamic, System.Xml.XmlReader, SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.IAtomFlowReader>(
(connection, xmlReader) => 
{
                        var flowReader = new OpenBehaviorFlowReader(new XmlFlowReader(xmlReader));

                        {
                            Func<bool> funcForward=flowReader.FuncForward;  
                            flowReader.FuncForward=SOLDERA.API.TORLENO.ColliderTransform.ConnectionHelper.
                                GetInvokeProxy((object)connection, funcForward);
                        }
                        {
                            Func<string> funcScopeName=flowReader.FuncScopeName;  
                            flowReader.FuncScopeName=SOLDERA.API.TORLENO.ColliderTransform.ConnectionHelper.
                                GetInvokeProxy((object)connection, funcScopeName);
                        }
                        {
                            Func<string> funcScopeValue=flowReader.FuncScopeValue;  
                            flowReader.FuncScopeValue=SOLDERA.API.TORLENO.ColliderTransform.ConnectionHelper.
                                GetInvokeProxy((object)connection, funcScopeValue);
                        }

                        /*{
                            Action funcScopeValue=flowReader.FuncMoveToAttribute;  
                            flowReader.FuncMoveToAttribute=
                                new Action(()=>SOLDERA.API.TORLENO.ColliderTransform.ConnectionHelper.
                                    GetInvokeProxy((object)connection, 
                                        new Func<object>(()=>
                                        {
                                            funcScopeValue();
                                            return null;
                                        }))());
                        }*/

                        {
                            Func<bool> funcIsEmptyScope=flowReader.FuncIsEmptyScope;  
                            flowReader.FuncIsEmptyScope=SOLDERA.API.TORLENO.ColliderTransform.ConnectionHelper.
                                GetInvokeProxy((object)connection, funcIsEmptyScope);
                        }

                        return flowReader;
})
]/**]>*/</Code>
        </ScriptConfig>
"",
""CheckConnection"":""
        <ScriptConfig Assemblies=\""System.Core.dll,System.dll,Microsoft.CSharp.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,\"" Usings=\""using System;using System.Linq;\"">
          <Code>/**<!*/[CDATA[
new Func<dynamic, bool>(
(connection) => 
{
var LogWriteLine=new Action<string, Exception>((msg,ex)=>{});
LogWriteLine=new Action<string, Exception>((msg,ex)=>/***<LogWriteLine01>***/System.Diagnostics.Trace.WriteLine(msg)/***</LogWriteLine01>***/);

LogWriteLine(\""begin Check Connection.\"", null);
                        using(var wc=SOLDERA.API.TORLENO.CASPERxml2TableCSV.XmlTetris.FactorWebClient(connection))
                        {
                            using(var stream=wc.OpenRead(new Uri((string)connection.Uri.TrimEnd('/')+\""/JSSResource/computers\"")))
                            {
                                return true;
                            }
                        }
})
]/**]>*/</Code>
        </ScriptConfig>
"",
""GetComputerIdList"":""
        <ScriptConfig Assemblies=\""System.Core.dll,System.Xml.dll,Microsoft.CSharp.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,\"" Usings=\""using System;using System.Linq;\"">
          <Code>/**<!*/[CDATA[
new Func<System.Xml.XmlReader, string, string[]>(
(xmlReader, uriComputers) => 
{ 
var LogWriteLine=new Action<string, Exception>((msg,ex)=>{});
LogWriteLine=new Action<string, Exception>((msg,ex)=>/***<LogWriteLine01>***/System.Diagnostics.Trace.WriteLine(msg)/***</LogWriteLine01>***/);

LogWriteLine(\""begin read id(s).\"", null);

                        var nav = new System.Xml.XPath.XPathDocument(xmlReader).CreateNavigator();
                        return nav.Select(\""computers/computer/id\"").Cast<System.Xml.XPath.XPathNavigator>().
                            Select(id => uriComputers + \""/id/\"" + id.Value).ToArray();
})
]/**]>*/</Code>
        </ScriptConfig>
"",
""GetWriteHandler"":""
        <ScriptConfig Assemblies=\""System.Core.dll,System.dll,Microsoft.CSharp.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,\"" Usings=\""using System;using System.Linq;using SOLDERA.API.TORLENO.AbstractCollider;\"">
          <Code>/**<!*/[CDATA[
new Func<dynamic, Func<Action<string, PuzzleBoxRow[]>, Action<string, PuzzleBoxRow[]>>>(
(connection) => 
{
var LogWriteLine=new Action<string, Exception>((msg,ex)=>{});
LogWriteLine=new Action<string, Exception>((msg,ex)=>/***<LogWriteLine01>***/System.Diagnostics.Trace.WriteLine(msg)/***</LogWriteLine01>***/);

                        var getWriteHandler = new Func<Action<string, PuzzleBoxRow[]>, Action<string, PuzzleBoxRow[]>>(
                        writeHandelerDefault=>
                        {
                            return new Action<string, PuzzleBoxRow[]>((table, rows)=>
                            {
                                writeHandelerDefault(table, rows);
LogWriteLine(string.Format(\""{0} with {1} lines written\"", table, rows.Length), null);
                            });
                        });
                        return getWriteHandler;
})
]/**]>*/</Code>
        </ScriptConfig>
""
}",
    OutGoingRowCountInBatch = "10000",
    OutGoingRowTiggerByShapeSize = "100000",
    OutGoingFileCountInBatch = "20",
    InputParallelOptions = "Auto",
    OutputParallelOptions = "Auto",
    Schema = new PuzzleConfig
    {
        CloseChild = "1",
        PathSeparator = "/",
        CloseSingleElement = "0",
        TrimNameAtPostRead = "1",
        TrimValueAtPostRead = "1",
    },
    Scripts = new List<ScriptConfig>
    {
        new ScriptConfig
        {
            // Row director shared by the five AddRemove_MASTER mappings, which refer to it by this
            // Name. Missing keys read as empty strings. It builds three groups: concatenated names
            // and packages, concatenated paths, and concatenated versions. It drops empty groups
            // so that no stray $^& separator appears, joins the rest with $^&, and writes
            // EncodingHelper.To32CharStringByMD5 of that token to @ADDREMOVE_KEY. For a row with
            // application name Foo, path /Apps/Foo and no version, the token is Foo$^&/Apps/Foo.
            // The same row comes back as the only element.
            Name = "CASPERRowDirector_AddRemoveMASTER",
            Assemblies = @"System.Core.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
            Usings = "using System;using System.Linq;using SOLDERA.API.TORLENO.AbstractCollider;",
            Code = @"
new SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.RowDirector(
(row, box, clusterStatus, sourceStatus, falloutRow) => 
{ 
                    var valueMap = row.ShapeValueMap;
                    var getValue = new Func<string, string>(name => valueMap.ContainsKey(name) ? valueMap[name] : """");

                    {
                        var token = string.Join(""$^&"", new string[]
                        {
                            getValue(""/licensed_software/name"")+
                            getValue(""/installed_by_casper/package"")+
                            getValue(""/installed_by_installer_swu/package"")+
                            getValue(""/application/name"")+
                            getValue(""/plugin/name""),
                        
                            getValue(""/application/path"")+
                            getValue(""/plugin/path"")+
                        
                            getValue(""/application/version"")+
                            getValue(""/plugin/version"")
                        }.Where(item => !string.IsNullOrEmpty(item)));

                        row.WriteValue(""@ADDREMOVE_KEY"", 
                            SOLDERA.API.TORLENO.StatementUp.EncodingHelper.
                                To32CharStringByMD5(token), true);
                    }
                    /*{
                        var token = string.Join(""$^&"", new string[]
                        {
                            getValue(""/licensed_software/name"")+
                            getValue(""/installed_by_casper/package"")+
                            getValue(""/installed_by_installer_swu/package"")+
                            getValue(""/application/name"")+
                            getValue(""/plugin/name""),
                        
                            getValue(""/application/path"")+
                            getValue(""/plugin/path"")
                        }.Where(item => !string.IsNullOrEmpty(item)));

                        row.WriteValue(""@ProdID"", 
                            SOLDERA.API.TORLENO.StatementUp.EncodingHelper.
                                To32CharStringByMD5(token), true);
                    }*/

                    return new PuzzleBoxRow[] { row, };
})
",
        },
    },
    Mapping = new TableClusterConfig
    {
        Tables = new List<TableMapConfig>
        {
            new TableMapConfig
            {
                // Five mappings share the name AddRemove_MASTER. They differ in the source path
                // feeding DisplayName (plus Publisher and Version for application and plugin rows)
                // and in the AdditionChildOf scope that attaches @ADDREMOVE_KEY. All five set
                // SkipOutput to 1 and list the same 13 Desire slots in the same order, so each
                // kind of software fills one common row shape. AddRemove_AH and AddRemove_AU name
                // AddRemove_MASTER as ShadowCopy and list 13 entries each, with a blank Desire for
                // slots they do not name. AU also tags ADDREMOVE_KEY with ClusterKeyName
                // AddRemove_AU_ADDREMOVE_KEY and caps its text slots at 256.
                Name = "AddRemove_MASTER",
                SkipOutput = "1",
                RowDirectorScript = new ScriptConfig{ Name = "CASPERRowDirector_AddRemoveMASTER", },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source = "", Desire = "ProdID", },
                    new FieldMapConfig{ Source = "/licensed_software/name", Desire = "DisplayName", },
                    new FieldMapConfig{ Source = "", Desire = "Publisher", },
                    new FieldMapConfig{ Source = "", Desire = "Version", },
                    new FieldMapConfig{ Source = "", Desire = "REASONS", },
                    new FieldMapConfig{ Source = "", Desire = "", },
                    new FieldMapConfig{ Source = "", Desire = "LaunchCount0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUserName0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUsedTime0", },
                    new FieldMapConfig{ Source = "", Desire = "FolderPath", },
                    new FieldMapConfig{ 
                        Source = "@ADDREMOVE_KEY", 
                        Desire = "ADDREMOVE_KEY", 
                        AdditionChildOf = "licensed_software", },
                    new FieldMapConfig{ Source = "", Desire = "InstallDate", },
                },
            },
            new TableMapConfig
            {
                Name = "AddRemove_MASTER",
                SkipOutput = "1",
                RowDirectorScript = new ScriptConfig{ Name = "CASPERRowDirector_AddRemoveMASTER", },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source = "", Desire = "ProdID", },
                    new FieldMapConfig{ Source = "/installed_by_casper/package", Desire = "DisplayName", },
                    new FieldMapConfig{ Source = "", Desire = "Publisher", },
                    new FieldMapConfig{ Source = "", Desire = "Version", },
                    new FieldMapConfig{ Source = "", Desire = "REASONS", },
                    new FieldMapConfig{ Source = "", Desire = "", },
                    new FieldMapConfig{ Source = "", Desire = "LaunchCount0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUserName0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUsedTime0", },
                    new FieldMapConfig{ Source = "", Desire = "FolderPath", },
                    new FieldMapConfig{ 
                        Source = "@ADDREMOVE_KEY", 
                        Desire = "ADDREMOVE_KEY", 
                        AdditionChildOf = "installed_by_casper", },
                    new FieldMapConfig{ Source = "", Desire = "InstallDate", },
                },
            },
            new TableMapConfig
            {
                Name = "AddRemove_MASTER",
                SkipOutput = "1",
                RowDirectorScript = new ScriptConfig{ Name = "CASPERRowDirector_AddRemoveMASTER", },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source = "", Desire = "ProdID", },
                    new FieldMapConfig{ Source = "/installed_by_installer_swu/package", Desire = "DisplayName", },
                    new FieldMapConfig{ Source = "", Desire = "Publisher", },
                    new FieldMapConfig{ Source = "", Desire = "Version", },
                    new FieldMapConfig{ Source = "", Desire = "REASONS", },
                    new FieldMapConfig{ Source = "", Desire = "", },
                    new FieldMapConfig{ Source = "", Desire = "LaunchCount0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUserName0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUsedTime0", },
                    new FieldMapConfig{ Source = "", Desire = "FolderPath", },
                    new FieldMapConfig{ 
                        Source = "@ADDREMOVE_KEY", 
                        Desire = "ADDREMOVE_KEY", 
                        AdditionChildOf = "installed_by_installer_swu", },
                    new FieldMapConfig{ Source = "", Desire = "InstallDate", },
                },
            },
            new TableMapConfig
            {
                Name = "AddRemove_MASTER",
                SkipOutput = "1",
                RowDirectorScript = new ScriptConfig{ Name = "CASPERRowDirector_AddRemoveMASTER", },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source = "", Desire = "ProdID", },
                    new FieldMapConfig{ Source = "/application/name", Desire = "DisplayName", },
                    new FieldMapConfig{ Source = "/application/path", Desire = "Publisher", },
                    new FieldMapConfig{ Source = "/application/version", Desire = "Version", },
                    new FieldMapConfig{ Source = "", Desire = "REASONS", },
                    new FieldMapConfig{ Source = "", Desire = "", },
                    new FieldMapConfig{ Source = "", Desire = "LaunchCount0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUserName0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUsedTime0", },
                    new FieldMapConfig{ Source = "", Desire = "FolderPath", },
                    new FieldMapConfig{ 
                        Source = "@ADDREMOVE_KEY", 
                        Desire = "ADDREMOVE_KEY", 
                        AdditionChildOf = "application", },
                    new FieldMapConfig{ Source = "", Desire = "InstallDate", },
                },
            },
            new TableMapConfig
            {
                Name = "AddRemove_MASTER",
                SkipOutput = "1",
                RowDirectorScript = new ScriptConfig{ Name = "CASPERRowDirector_AddRemoveMASTER", },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source = "", Desire = "ProdID", },
                    new FieldMapConfig{ Source = "/plugin/name", Desire = "DisplayName", },
                    new FieldMapConfig{ Source = "/plugin/path", Desire = "Publisher", },
                    new FieldMapConfig{ Source = "/plugin/version", Desire = "Version", },
                    new FieldMapConfig{ Source = "", Desire = "REASONS", },
                    new FieldMapConfig{ Source = "", Desire = "", },
                    new FieldMapConfig{ Source = "", Desire = "LaunchCount0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUserName0", },
                    new FieldMapConfig{ Source = "", Desire = "LastUsedTime0", },
                    new FieldMapConfig{ Source = "", Desire = "FolderPath", },
                    new FieldMapConfig{ 
                        Source = "@ADDREMOVE_KEY", 
                        Desire = "ADDREMOVE_KEY", 
                        AdditionChildOf = "software/plugins", },
                    new FieldMapConfig{ Source = "", Desire = "InstallDate", },
                },
            },
            new TableMapConfig
            {
                Name = "AddRemove_AH",
                ShadowCopy = "AddRemove_MASTER",
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Desire = "ResourceID", },
                    new FieldMapConfig{ Desire = "ProdID", DestMaxLength = "1024", },
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "", },
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "", },
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "ADDREMOVE_KEY", }, 
                    new FieldMapConfig{ Desire = "InstallDate", }, 
                },
            },
            new TableMapConfig
            {
                Name = "AddRemove_AU",
                ShadowCopy = "AddRemove_MASTER",
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "", },
                    new FieldMapConfig{ Desire = "DisplayName", DestMaxLength = "256", }, 
                    new FieldMapConfig{ Desire = "Publisher", DestMaxLength = "256", }, 
                    new FieldMapConfig{ Desire = "Version", DestMaxLength = "256", },
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "REASONS", DestMaxLength = "256", }, 
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "", },
                    new FieldMapConfig{ Desire = "", }, 
                    new FieldMapConfig{ Desire = "ADDREMOVE_KEY", ClusterKeyName = "AddRemove_AU_ADDREMOVE_KEY", }, 
                    new FieldMapConfig{ Desire = "", }, 
                },
            },
            new TableMapConfig
            {
                Name = "GS_LOGICAL_DISK",
                RowDirectorScript = new ScriptConfig
                {
                    Assemblies = @"System.Core.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                    Usings = "using System;using System.Linq;using SOLDERA.API.TORLENO.AbstractCollider;",
                    Code = @"
new SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.RowDirector(
(row, box, clusterStatus, sourceStatus, falloutRow) => 
{ 
                    if(!string.IsNullOrEmpty(row.ShapeValueMap[""/device/partition/partition_capacity_mb""]) &&
                        !string.IsNullOrEmpty(row.ShapeValueMap[""/device/partition/percentage_full""]))
                    {
                        var partition_capacity_mb=long.Parse(row.ShapeValueMap[""/device/partition/partition_capacity_mb""]);
                        var percentage_full=long.Parse(row.ShapeValueMap[""/device/partition/percentage_full""]);
                        decimal value=0;
//try
{
                        value=Math.Round((decimal)(partition_capacity_mb*(100-percentage_full)/100) ,0);
}
//catch
{
}
                        row.ShapeValueMap[""@FreeSpace0""]=value.ToString();
                    }
                    return new PuzzleBoxRow[] { row, };
})
",
                },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source="", Desire="Description0", DefaultValue = "Local Fixed Disk", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="FileSystem0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source = "@FreeSpace0", Desire = "FreeSpace0", DestMaxLength = "1024", AdditionChildOf="device/partition" },
                    new FieldMapConfig{ Source="/device/partition/percentage_full", Desire="", },
                    new FieldMapConfig{ Source="/storage/device/disk", Desire="Name0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/device/partition/partition_capacity_mb", Desire="Size0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/device/partition/name", Desire="VolumeName0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/storage/device/serial_number", Desire="VolumeSerialNumber0", DestMaxLength = "1024", },
                },
            },
            new TableMapConfig
            {
                Name = "GS_WORKSTATION_STATUS",
                RowDirectorScript = new ScriptConfig
                {
                    Assemblies = @"System.Core.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                    Usings = "using System;using System.Linq;using SOLDERA.API.TORLENO.AbstractCollider;using SOLDERA.API.TORLENO.CASPERTransform;",
                    Code = @"
new SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.RowDirector(
(row, box, clusterStatus, sourceStatus, falloutRow) => 
{ 
                    if(!string.IsNullOrEmpty(row.ShapeValueMap[""/report_date_epoch""]))
                    {
                        var report_date_epoch=long.Parse(row.ShapeValueMap[""/report_date_epoch""]);
                        row.ShapeValueMap[""/report_date_epoch""]=(CASPERComputerIDConfig.UnixTimeHelper.
                                DateTimeFromUnixTimestampSeconds(report_date_epoch/1000)).ToString(""yyyy-MM-dd"");
                    }
                    return new PuzzleBoxRow[] { row, };
})
",
                },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ 
                        Source = "/report_date_epoch", 
                        Desire = "LastHWScan", 
                        DestMaxLength = "1024", },
                },
            },
            new TableMapConfig
            {
                Name = "GS_OPERATING_SYSTEM",
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source="/computer/general/boot_rom", Desire="BootDevice0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/computer/general/os_build", Desire="BuildNumber0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/computer/general/os_name", Desire="Caption0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="CountryCode0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/computer/general/service_pack", Desire="CSDVersion0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="InstallDate0", },
                    new FieldMapConfig{ Source="", Desire="Manufacturer0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/computer/general/os_name", Desire="Name0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="OSLanguage0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="SystemDirectory0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="TotalVirtualMemorySize0", },
                    new FieldMapConfig{ Source="", Desire="TotalVisibleMemorySize0", },
                    new FieldMapConfig{ Source="/computer/general/os_version", Desire="Version0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="WindowsDirectory0", DestMaxLength = "1024", },
                },
            },
            new TableMapConfig
            {
                Name = "GS_PROCESSOR",
                RowDirectorScript = new ScriptConfig
                {
                    Assemblies = @"System.Core.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                    Usings = "using System;using System.Linq;using SOLDERA.API.TORLENO.AbstractCollider;",
                    Code = @"
new SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.RowDirector(
(row, box, clusterStatus, sourceStatus, falloutRow) => 
{ 
                    if(!string.IsNullOrEmpty(row.ShapeValueMap[""/number_processors""]))
                    {
                        var number_processors=long.Parse(row.ShapeValueMap[""/number_processors""]);
if(number_processors<0)
{
    number_processors=0;
}
                        return new object[number_processors].Select((fake, i)=>
                            {
                                var directorRow=row.Clone();
                                directorRow.ShapeValueMap[""@DeviceID0""]=""CPU""+i;
                                return directorRow;
                            }).ToArray();
                    }
                    return new PuzzleBoxRow[] { row, };
})
",
                },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ 
                        Source="@DeviceID0", 
                        Desire="DeviceID0", 
                        DestMaxLength = "1024", 
                        AdditionChildOf = "/computer/general/hardware" },
                    new FieldMapConfig{ Source="", Desire="Family0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="Manufacturer0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/number_processors", Desire="", },
                    new FieldMapConfig{ Source="/processor_speed_mhz", Desire="MaxClockSpeed0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/processor_type", Desire="Name0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="SocketDesignation0", DestMaxLength = "1024", },
                },
            },
            new TableMapConfig
            {
                Name = "GS_X86_PC_MEMORY",
                RowDirectorScript = new ScriptConfig
                {
                    Assemblies = @"System.Core.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                    Usings = "using System;using System.Linq;using SOLDERA.API.TORLENO.AbstractCollider;using SOLDERA.API.TORLENO.CASPERTransform;",
                    Code = @"
new SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.RowDirector(
(row, box, clusterStatus, sourceStatus, falloutRow) => 
{ 
                    if(!string.IsNullOrEmpty(row.ShapeValueMap[""/total_ram_mb""]))
                    {
                        var total_ram_mb=long.Parse(row.ShapeValueMap[""/total_ram_mb""]);
                        row.ShapeValueMap[""/total_ram_mb""]=(total_ram_mb*1024).ToString();
                    }
                    return new PuzzleBoxRow[] { row, };
})
",
                },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ 
                        Source = "/total_ram_mb", 
                        Desire = "TotalPhysicalMemory0", 
                        DestMaxLength = "1024", 
                    },
                },
            },
            new TableMapConfig
            {
                Name = "GS_PC_BIOS",
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source="/computer/hardware/make", Desire="Manufacturer0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/computer/general/serial_number", Desire="SerialNumber0", DestMaxLength = "1024", },
                },
            },
            new TableMapConfig
            {
                Name = "GS_COMPUTER_SYSTEM",
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source="/computer/hardware/make", Desire="Manufacturer0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/computer/hardware/model_identifier", Desire="Model0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/hardware/number_processors", Desire="NumberOfProcessors0", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/processor_architecture", Desire="SystemType0", DestMaxLength = "1024", },
                },
            },
            new TableMapConfig
            {
                Name = "GS_NETWORK_ADAPTER_CONFIG",
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{
                        Source="",
                        Desire="DefaultIPGateway0", 
                        AdditionChildOf = "computer/general",
                    },
                    new FieldMapConfig{
                        Source="",
                        Desire="DHCPEnabled0", 
                        AdditionChildOf = "computer/general",
                    },
                    new FieldMapConfig{
                        Source="",
                        Desire="DHCPServer0", 
                        AdditionChildOf = "computer/general",
                    },
                    new FieldMapConfig{ 
                        Source="/computer/general/ip_address", 
                        Desire="IPAddress0", 
                        DestMaxLength = "1024", 
                    },
                    new FieldMapConfig{
                        Source="", 
                        Desire="IPEnabled0", 
                        AdditionChildOf = "computer/general"
                    },
                    new FieldMapConfig{
                        Source="", 
                        Desire="IPSubnet0", 
                        AdditionChildOf = "computer/general"
                    },
                    new FieldMapConfig{ 
                        Source="/computer/general/mac_address", 
                        Desire="MACAddress0", 
                        DestMaxLength = "1024", 
                    },
                    new FieldMapConfig{
                        Source="", 
                        Desire="ServiceName0",
                        DefaultValue = "Default",
                        DestMaxLength = "1024", 
                    },
                },
            },
            new TableMapConfig
            {
                Name = "GS_NETWORK_ADAPTER",
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{
                        Source=@"", 
                        Desire="AdapterType0",
                        AdditionChildOf = "computer/general"
                    },
                    new FieldMapConfig{ 
                        Source="", 
                        Desire="Description0", 
                        DefaultValue = "Default",
                        DestMaxLength = "1024", 
                    },
                    new FieldMapConfig{
                        Source=@"/computer/general/mac_address", 
                        Desire="MACAddess0", 
                        DestMaxLength = "1024", 
                    },
                    new FieldMapConfig{
                        Source="",
                        Desire="Manufacturer0",
                        AdditionChildOf = "computer/general"
                    },
                    new FieldMapConfig{
                        Source="",
                        Desire="Name0", 
                        DefaultValue = "Default",
                        DestMaxLength = "1024", 
                    },
                    new FieldMapConfig{
                        Source=@"",
                        Desire="ProductName0",
                        AdditionChildOf = "computer/general"
                    },
                    new FieldMapConfig{
                        Source="",
                        Desire="ServiceName0", 
                        DefaultValue = "Default",
                        DestMaxLength = "1024", 
                    },
                },
            },
            new TableMapConfig
            {
                Name = "GUID",
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source = "/computer/general/udid", Desire = "GUID", DestMaxLength = "1024", },
                },
            },
            new TableMapConfig
            {
                Name = "System",
                RowDirectorScript = new ScriptConfig
                {
                    Assemblies = @"System.Core.dll,/***<ColliderAssembly01*1*>***/MsNet4_MOVEUP.Portal20140604.dll/***</ColliderAssembly01*1*>***/,",
                    Usings = "using System;using System.Linq;using SOLDERA.API.TORLENO.AbstractCollider;using SOLDERA.API.TORLENO.CASPERTransform;",
                    Code = @"
new SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.RowDirector(
(row, box, clusterStatus, sourceStatus, falloutRow) => 
{ 
                    if(!string.IsNullOrEmpty(row.ShapeValueMap[""/last_contact_time_epoch""]))
                    {
                        var last_contact_time_epoch=long.Parse(row.ShapeValueMap[""/last_contact_time_epoch""]);
                        var activeValue=(DateTime.UtcNow-CASPERComputerIDConfig.UnixTimeHelper.
                                DateTimeFromUnixTimestampSeconds(last_contact_time_epoch/1000)).TotalDays<60?1:0;
                        var obsoleteValue=activeValue==0?1:0;
                        row.ShapeValueMap[""@Active""]=activeValue.ToString();
                        row.ShapeValueMap[""@Obsolete""]=obsoleteValue.ToString();
                    }
                    return new PuzzleBoxRow[] { row, };
})
",
                },
                Fields = new List<FieldMapConfig>
                {
                    new FieldMapConfig{ Source = "/computer/general/id", Desire = "ResourceID", },
                    new FieldMapConfig{ Source="", Desire="AD_Site", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="", Desire="User_Domain", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/computer/location/username", Desire="User_Name", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/computer/general/name", Desire="Name", DestMaxLength = "1024", },
                    new FieldMapConfig{ Source="/active_directory_status", Desire="Domain", DestMaxLength = "1024", },
                    new FieldMapConfig{ 
                        Source="/last_contact_time_epoch", 
                        Desire="", 
                    },
                    new FieldMapConfig{ 
                        Source="@Active", 
                        Desire="Active", 
                        AdditionChildOf = "computer/general", 
                    },
                    new FieldMapConfig{ 
                        Source="@Obsolete", 
                        Desire="Obsolete", 
                        AdditionChildOf = "computer/general", 
                    },
                },
            },
        },
        },
        };
#region XmlSerializer
/// <summary>
/// Writes the configuration out as an indented XML file through XmlSerializer, giving a file view
/// of the same object the code uses. Both members are static and keep no state. Because the
/// serializer works from typeof(PuzzleTransformConfig), everything reachable from
/// CASPERComputerIDTransformConfig, including the embedded script strings, must be public
/// read/write state that XmlSerializer can handle.
/// </summary>
public static class CASPERComputerIDConfigUnitTest1
{
    /// <summary>
    /// Finds the case folder by walking upward from the running assembly until it reaches a
    /// directory named bin. It then steps two further levels up and appends a fixed relative case
    /// path. The returned string keeps its .. segments unresolved, because Path.Combine only joins
    /// text.
    /// </summary>
    private static string GetCasePath()
    {
        // Location is the full path of the loaded assembly file, so the first Name checked is the
        // file name itself, not its folder.
        string path = Assembly.GetExecutingAssembly().Location;
        // DirectoryInfo normalizes the .. segments, so Name reports the real last folder. The
        // comparison is ordinal and case-sensitive, so only a folder named exactly bin stops the
        // loop. Example: starting at C:\w\proj\bin\Debug\a.dll, the names checked are a.dll, then
        // Debug, then bin. The loop stops after two appends, with path
        // C:\w\proj\bin\Debug\a.dll\..\..\ .
        while (new DirectoryInfo(path).Name != "bin")
        {
            // Each pass appends one Windows-style ..\ segment, moving one level up once
            // normalized.
            path = Path.Combine(path, @"..\");
        }
        // From the bin folder, ..\..\ climbs past bin and then past its parent. In the example
        // above this lands in C:\w, and the fixed relative case path is appended there.
        return Path.Combine(Path.Combine(path, @"..\..\"),
            @"Portal20140604\Lab\ColliderTransform\XmlTetrisTestCases\CASPERXmlTestCases");
    }

    /// <summary>
    /// Serializes CASPERComputerIDTransformConfig to outputFolder\CASPERComputerIDConfig.xml under
    /// the case folder, replacing any existing file of that name.
    /// </summary>
    public static void Test_XmlSerializer_CASPERComputerIDConfig()
    {
        // Resolved once so that the output path below builds on the located case folder.
        string CasePath = GetCasePath();
        // The serializer is built for the declared type PuzzleTransformConfig. The nested
        // PuzzleConfig, ScriptConfig, TableClusterConfig, TableMapConfig and FieldMapConfig values
        // are written through their public members.
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(PuzzleTransformConfig));
        // Indent puts each element on its own indented line, which keeps the long field lists
        // readable. XmlWriter.Create does not create directories, so outputFolder must already
        // exist. The using block disposes the writer, which flushes and closes the file.
        using (XmlWriter writer = XmlWriter.Create(Path.Combine(CasePath, @"outputFolder\CASPERComputerIDConfig.xml"), new XmlWriterSettings { Indent = true }))
        {
            // Writes the whole object graph in one call. The Connection JSON and each Code string
            // go out as element text, with their angle brackets, ampersands and quotes escaped as
            // XML.
            xmlSerializer.Serialize(writer, CASPERComputerIDTransformConfig);
        }
    }
}
#endregion
        }
        }
