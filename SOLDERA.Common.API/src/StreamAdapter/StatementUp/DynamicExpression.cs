/*
 * Compiles a C# snippet at runtime with CSharpCodeProvider and runs it. The snippet is wrapped in
 * a static class whose single static method returns the given type name. It is first compiled as a
 * statement body, and on failure it is recompiled with "return " in front. The compile errors from
 * both attempts are raised together. GetCSharpCode produces type names that are suitable for the
 * type argument.
 */
namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.CSharp;
    using System.CodeDom.Compiler;
    public static class DynamicExpression
    {
        /// <summary>
        /// Serializes compilations across threads. The generated result is then used outside the
        /// lock.
        /// </summary>
        private static object _compileMonitor = new object();
        public static T Invoke<T>(string expression, Func<CompilerParameters> factorCompilerParams = null, string usingCollection = null, string type = "string")
        {
            // By default the code is compiled to an in-memory library rather than an executable.
            factorCompilerParams = factorCompilerParams ?? (() => {
                return new CompilerParameters
                    {
                        GenerateExecutable = false, 
                        GenerateInMemory = true
                    };
                }
            );
            usingCollection = usingCollection ?? "using System;";
            CompilerResults result = null;
            var compileErrors = new List<CompilerError>();
            // The first attempt treats the text as a full body. For example, "return 1+1" compiles
            // as is, while "1+1" fails here and succeeds on the retry as "return 1+1;".
            var soruceCode = string.Format
            (
                @"
{1}

public static class WRAPCLASS {{
public static {2} WRAPMETHOD()
{{ 
    {0};
}}
}}
                    ",
                expression, usingCollection, type
            );
            var codeProvider = new CSharpCodeProvider();
            lock (_compileMonitor)
            {
                result = codeProvider.CompileAssemblyFromSource(factorCompilerParams(), soruceCode);
            }
            if (result.Errors.Count != 0)
            {
                compileErrors.AddRange(result.Errors.Cast<CompilerError>());
                var soruceCodeF = string.Format
                (
                    @"
{1}

public static class WRAPCLASS {{
public static {2} WRAPMETHOD()
{{ 
    return {0};
}}
}}
                    ",
                expression, usingCollection, type
                );
                lock (_compileMonitor)
                {
                    result = codeProvider.CompileAssemblyFromSource(factorCompilerParams(), soruceCodeF);
                }
            }
            if (result.Errors.Count != 0)
            {
                compileErrors.AddRange(result.Errors.Cast<CompilerError>());
                // The aggregate holds the errors of both attempts, so a snippet that failed twice
                // reports both sets of errors.
                throw new AggregateException("Expression Compile Error. Expression:\n\r" + expression, compileErrors.Select(err => new Exception(err.ToString())));
            }
            // The result depends on WRAPCLASS being the first type and WRAPMETHOD the first method
            // returned. T must match the type string, or the cast throws.
            var output = new Func<T>(() =>
                   (T)result.CompiledAssembly.GetTypes()[0].GetMethods()[0].Invoke(null, null)
            )();
            return output;
        }
        /// <summary>
        /// The listed primitives map to keywords. A generic type becomes its bare name with its
        /// arguments converted recursively, for example List&lt;int&gt; gives "List&lt;int&gt;"
        /// with no namespace, so usingCollection must import that namespace. Any other type gets
        /// its namespace, one level of declaring type and its name, for example "N.Outer.Inner".
        /// </summary>
        public static string GetCSharpCode(this Type type)
        {
            if (type == typeof(int))
                return "int";
            else if (type == typeof(short))
                return "short";
            else if (type == typeof(byte))
                return "byte";
            else if (type == typeof(bool))
                return "bool";
            else if (type == typeof(long))
                return "long";
            else if (type == typeof(float))
                return "float";
            else if (type == typeof(double))
                return "double";
            else if (type == typeof(decimal))
                return "decimal";
            else if (type == typeof(string))
                return "string";
            else if (type.IsGenericType)
                return type.Name.Split('`')[0] + "<" + string.Join(", ", type.GetGenericArguments().Select(x => GetCSharpCode(x)).ToArray()) + ">";
            else
                return type.Namespace + (type.DeclaringType == null ? "" : ("." + type.DeclaringType.Name)) + "." + type.Name;
        }
    }
}
