/*
 * Turns a script description (code, assembly list, usings, debug level) into a runtime object and
 * caches it. The string overload deserializes XML text and hands the result to the ScriptConfig
 * overload, which resolves assembly paths and passes the code to DynamicExpression.Invoke. Both
 * consult RuntimeObjContext, then RuntimeObjCache, which they share but key differently: by XML
 * text or by Code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using SOLDERALog;
using System.Reflection;

namespace SOLDERA.API.TORLENO.ColliderTransform
{
    [Serializable]
    public class ScriptConfig
    {
      /// <summary>
      /// Checked before the cache, so an object stored here wins over any compiled one; the code
      /// here only reads it.
      /// </summary>
      public static readonly IDictionary<string,object> RuntimeObjContext=new Dictionary<string,object>();
      public static readonly IDictionary<string, object> RuntimeObjCache = new Dictionary<string, object>();

      /// <summary>
      /// Null or empty text returns default(T). A compiled object is cached under the whole XML
      /// text and, by the inner call, under its Code.
      /// </summary>
      public static T GetRuntimeObj<T>(string scriptConfig)
      {
          if (string.IsNullOrEmpty(scriptConfig)) return default(T);
          if (RuntimeObjContext.ContainsKey(scriptConfig)) return (T)RuntimeObjContext[scriptConfig];
          if (RuntimeObjCache.ContainsKey(scriptConfig)) return (T)RuntimeObjCache[scriptConfig];
          XmlSerializer xs = new XmlSerializer(typeof(ScriptConfig));
          using (var txt = new StringReader(scriptConfig))
          using (var reader = XmlReader.Create(txt))
          {
              try
              {
                  // On any failure the raw XML text is logged as a warning and the exception
                  // rethrown unchanged.
                  var item = (ScriptConfig)xs.Deserialize(reader);
                  var runtimeObj = SOLDERA.API.TORLENO.ColliderTransform.ScriptConfig.GetRuntimeObj<T>(item);
                  RuntimeObjCache[scriptConfig]=runtimeObj;
                  return runtimeObj;
              }
              catch
              {
                  SOLDERALogger.DEFAULT.Warn(scriptConfig);
                  throw;
              }
          }
      }

      /// <summary>
      /// Code is the key and must not be null, as Dictionary throws on a null key.
      /// </summary>
      public static T GetRuntimeObj<T>(ScriptConfig script)
      {
          if (RuntimeObjContext.ContainsKey(script.Code))
              return (T)RuntimeObjContext[script.Code];
          if (RuntimeObjCache.ContainsKey(script.Code))
          {
              return (T)RuntimeObjCache[script.Code];
          }
          var runtimeObj = StatementUp.DynamicExpression.Invoke<T>(
              script.Code,
              () =>
              {
                    // DebugLevel 1 keeps debug information and temp files, 0 compiles in memory,
                    // and other values get neither.
                    var compileParameter = new System.CodeDom.Compiler.CompilerParameters
                    {
                        GenerateExecutable = false,
                        IncludeDebugInformation = script.DebugLevel == 1,
                        GenerateInMemory = script.DebugLevel == 0,
                        TempFiles = new System.CodeDom.Compiler.TempFileCollection(Environment.GetEnvironmentVariable("TEMP"), script.DebugLevel == 1),
                    };
                  
                  // Names come from a comma list, with empty entries dropped and names trimmed;
                  // null means none. Each name is tried as given, then beside the executing
                  // assembly, then in the runtime directory. The first existing file is
                  // referenced, and a name found nowhere throws with itself as the message.
                  var asms = (script.Assemblies ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                  foreach (var asm in asms.Select(l => l.Trim()))
                  {
                      var absolutePath = asm;
                      if (System.IO.File.Exists(absolutePath))
                      {
                          compileParameter.ReferencedAssemblies.Add(absolutePath);
                          continue;
                      }
                      var relatePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), asm);
                      if (System.IO.File.Exists(relatePath))
                      {
                          compileParameter.ReferencedAssemblies.Add(relatePath);
                          continue;
                      }

                      var envPath = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), asm);
                      if (System.IO.File.Exists(envPath))
                      {
                          compileParameter.ReferencedAssemblies.Add(envPath);
                          continue;
                      }

                      throw new Exception(asm);
                  }
                  return compileParameter;
              },
              script.Usings,
              "object");
          RuntimeObjCache[script.Code] = runtimeObj;
          return runtimeObj;
      }
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Assemblies;

        [XmlAttribute]
        public string Usings;

        [XmlIgnore]
        public string Code;

        [XmlAttribute]
        public int DebugLevel;

        [XmlElement("Code")]
        public XmlNode CodeNode
        {
            get
            {
                return SOLDERA.API.TORLENO.StatementUp.EncodingHelper.FactorCDATANode(this.Code);
            }
            set
            {
                this.Code = value.Value;
            }
        }

        /// <summary>
        /// 常量值
        /// </summary>
        [XmlIgnore]
        public Object Value;
    }
}
