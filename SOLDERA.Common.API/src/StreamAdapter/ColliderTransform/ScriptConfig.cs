/*
 * Describes a script as code plus comma-separated assembly references, usings and a debug level,
 * and turns it into a runtime object through DynamicExpression.Invoke. Results live in two static
 * dictionaries shared by every caller: RuntimeObjContext is checked first, so objects placed there
 * take priority, and RuntimeObjCache stores compiled results. The string overload deserializes a
 * ScriptConfig from XML and delegates to the instance overload, so one compiled object ends up
 * cached under both the XML text and the code text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Data.SqlTypes;
using System.CodeDom.Compiler;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Collections.Concurrent;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using System.Data.Common;
using System.Web.Helpers;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform
{
    [Serializable]
    public class ScriptConfig
    {
        static public readonly IDictionary<string, object> RuntimeObjContext = new Dictionary<string, object>();
        static public readonly IDictionary<string, object> RuntimeObjCache = new Dictionary<string, object>();
        static public T GetRuntimeObj<T>(string scriptConfig)
        {
            // Null or empty text yields default(T) without touching either dictionary.
            if (String.IsNullOrEmpty(scriptConfig))
            {
                return default(T);
            }
            if (RuntimeObjContext.ContainsKey(scriptConfig))
            {
                return (T)RuntimeObjContext[scriptConfig];
            }
            if(RuntimeObjCache.ContainsKey(scriptConfig))
            {
                return (T)RuntimeObjCache[scriptConfig];
            }
            if (RuntimeObjContext.ContainsKey(scriptConfig))
            {
                return (T)RuntimeObjContext[scriptConfig];
            }
            // On a miss the text must be XML of a ScriptConfig; a parse or compile failure is
            // logged as a warning with the full text and rethrown, and the reader is disposed
            // either way.
            var scriptSer = new System.Xml.Serialization.XmlSerializer(typeof(ScriptConfig));
            var reader = XmlReader.Create(new StringReader(scriptConfig));
            try
            {
                var des = scriptSer.Deserialize(reader) as ScriptConfig;
                var rtObj = GetRuntimeObj<T>(des);
                RuntimeObjCache[scriptConfig] = rtObj;
                return rtObj;
            }
            catch
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Warn(scriptConfig);
                throw;
            }
            finally
            {
                if(reader != null)
                {
                    reader.Dispose();
                }
                
            }
        }
        /// <summary>
        /// Keyed by the code text, so two configs with identical Code share one object; Code must
        /// not be null, since Dictionary lookups throw on a null key.
        /// </summary>
        static public T GetRuntimeObj<T>(ScriptConfig script)
        {
            if(RuntimeObjContext.ContainsKey(script.Code))
            {
                return (T)RuntimeObjContext[script.Code];
            }
            if (RuntimeObjCache.ContainsKey(script.Code))
            {
                return (T)RuntimeObjCache[script.Code];
            }
            var rtObj = DynamicExpression.Invoke<T>(script.Code, () =>
            {
                // DebugLevel 0 compiles in memory without debug info; 1 adds debug info, compiles
                // outside memory and keeps temp files under TEMP; any other value gets neither
                // in-memory output nor debug info, and temp files are not kept.
                var compilerParameters = new CompilerParameters()
                {
                    GenerateExecutable = false,
                    IncludeDebugInformation = script.DebugLevel == 1,
                    GenerateInMemory = script.DebugLevel == 0,
                    TempFiles = new TempFileCollection(System.Environment.GetEnvironmentVariable("TEMP")
                        , script.DebugLevel == 1)
                };
                // Each trimmed name is tried as given, then beside the executing assembly, then in
                // the runtime directory; a name found nowhere throws, and null Assemblies adds no
                // references.
                var assemblyNames = (script.Assemblies ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var assemblyName in assemblyNames.Select(name => name.Trim()))
                {
                    if (File.Exists(assemblyName))
                    {
                        compilerParameters.ReferencedAssemblies.Add(assemblyName);
                        continue;
                    }
                    var localPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);
                    if (File.Exists(localPath))
                    {
                        compilerParameters.ReferencedAssemblies.Add(localPath);
                        continue;
                    }
                    var runtimePath = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), assemblyName);
                    if (File.Exists(runtimePath))
                    {
                        compilerParameters.ReferencedAssemblies.Add(runtimePath);
                        continue;
                    }
                    throw new Exception("assembly not found. " + assemblyName);
                }
                return compilerParameters;
            }, script.Usings, "object");
            RuntimeObjCache[script.Code] = rtObj;
            return rtObj;
        }
        [XmlElement("Code")]
        public XmlNode CodeNode { get { return EncodingHelper.FactorCDATANode(Code); } set { Code = value.Value; } }
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Assemblies;
        [XmlAttribute]
        public string Usings;
        [XmlIgnore]
        public string Code;
        /// <summary>
        /// Not serialized; TableClusterConfig stores the compiled object here so later lookups
        /// reuse it.
        /// </summary>
        [XmlIgnore]
        public object Value;
        [XmlAttribute]
        public int DebugLevel;
    }
}
