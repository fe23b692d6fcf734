/*
 * Compiles a C# expression at runtime into a static class with one method, runs that method and
 * returns its result cast to T. The code is first tried as a method body as written, then again
 * with return put in front, and the errors from both attempts are reported together. A lock keeps
 * compilations on different threads from running at the same time. GetCSharpCode turns a
 * System.Type into the type text that can be passed as the type argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom.Compiler;
using System.Reflection;

namespace SOLDERA.API.TORLENO.StatementUp
{
    public static class DynamicExpression
    {
        static System.Object _compileMonitor = new System.Object();

        /// <summary>
        /// For expression "1+2" with type "int", the first body "1+2;" fails to compile, the second
        /// body "return 1+2;" compiles, and the boxed 3 unboxes to int. T must match type or the
        /// cast throws InvalidCastException.
        /// </summary>
        public static T Invoke<T>(string expression, Func<CompilerParameters> factorCompilerParams = null, string usingCollection = null, string type="string")
        {
            // The factory runs once per attempt, so each compile gets its own parameters object.
            factorCompilerParams = factorCompilerParams ?? (() => new CompilerParameters()
            {
                GenerateExecutable = false,
                GenerateInMemory = true,
            });
            usingCollection = usingCollection ?? "using System;";

            var errors = new List<CompilerError>();
            {
                CompilerResults result = null;
                var codeSnippet1 = System.String.Format(@"
{1}

public static class WRAPCLASS {{
public static {2} WRAPMETHOD()
{{ 
    {0};
}}
}}
                    ", expression, usingCollection, type);// failed to use Async inside
                lock (_compileMonitor)
                {
                    result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(factorCompilerParams(), codeSnippet1);
                }

                if (result.Errors.Count != 0)
                {
                    errors.AddRange(result.Errors.Cast<CompilerError>());

                    var codeSnippet2 = System.String.Format(@"
{1}

public static class WRAPCLASS {{
public static {2} WRAPMETHOD()
{{ 
    return {0};
}}
}}
                    ", expression, usingCollection, type);// failed to use Async inside
                    lock (_compileMonitor)
                    {
                        result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(factorCompilerParams(), codeSnippet2);
                    }
                }

                if (result.Errors.Count != 0)
                {
                    errors.AddRange(result.Errors.Cast<CompilerError>());

                    throw new AggregateException("Expression Compile Error. Expression:\n\r" + expression, errors.Select(err => new Exception(err.ToString())));
                }
                    
                // Invokes the first method of the first type found in the generated assembly, with
                // no instance and no arguments.
                var value = (T)result.CompiledAssembly.GetTypes()[0].GetMethods()[0].Invoke(null, null);
                return value;
            }
        }

        /// <summary>
        /// Returns keyword names for the listed primitives. Generic types drop the arity suffix and
        /// recurse, so List&lt;int&gt; gives "List&lt;int&gt;" with no namespace, which the using
        /// lines must cover. Other types give namespace, one enclosing type and name, for example
        /// N.Outer.Inner.
        /// </summary>
        public static string GetCSharpCode(this System.Type type)
        {
            if (type == typeof(System.Int32))
                return "int";
            if (type == typeof(System.Int16))
                return "short";
            if (type == typeof(System.Byte))
                return "byte";
            if (type == typeof(System.Boolean))
                return "bool";
            if (type == typeof(System.Int64))
                return "long";
            if (type == typeof(System.Single))
                return "float";
            if (type == typeof(System.Double))
                return "double";
            if (type == typeof(System.Decimal))
                return "decimal";
            if (type == typeof(string))
                return "string";
            if (type.IsGenericType)
            {
                var name = type.Name.Split('`')[0];
                return name + "<" + string.Join(", ",
                    type.GetGenericArguments().Select(x => GetCSharpCode(x)).ToArray()) + ">";
            }
            return type.Namespace
                   + (type.DeclaringType == null ? "" : "." + type.DeclaringType.Name)
                   + "." + type.Name;
        }
    }
}
