// Stands in for NVelocity.App.VelocityEngine of the NVelocity template library (not served by any
// package registry). Evaluates the Velocity subset the Extractor's config templates use:
// $name ${name} $!name references with .Property and .Method(args) chains (reflection, overload by
// argument count), "interpolated" and 'plain' strings, numbers, true/false, #set, #if/#elseif/#else/#end
// (== != < > <= >= && || !), #foreach ($x in $list) with $velocityCount, ## and #* *# comments.
// A reference whose value is null renders as written ($!name renders nothing). A line holding only
// a directive or comment leaves no output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;

namespace NVelocity.App
{
    public class VelocityEngine
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>
        /// Values are stored here, but nothing in this stub reads them, so no setting changes how
        /// templates are evaluated. NVelocity's VelocityEngine takes these properties as its
        /// runtime configuration.
        /// </summary>
        public void SetProperty(string key, object value)
        {
            properties[key] = value;
        }

        /// <summary>
        /// Init does nothing in this stub, so Evaluate works whether or not it was called.
        /// NVelocity's Init sets up the engine's runtime from the properties set before it.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// This returns true whenever it returns at all. A template that cannot be parsed makes the
        /// parser throw FormatException before anything is written, where NVelocity throws its
        /// ParseErrorException.
        /// </summary>
        public bool Evaluate(VelocityContext context, TextWriter writer, string logTag, string instring)
        {
            new TemplateParser(instring, logTag).Parse()(context, writer);
            return true;
        }
    }

    internal class TemplateParser
    {
        /// <summary>
        /// Only these six directives are recognised. Any other, such as #macro, #parse or #include,
        /// is copied to the output as plain text, where NVelocity would run it.
        /// </summary>
        private static readonly Regex Directive = new Regex(@"\G#(?:\{(set|if|elseif|else|end|foreach)\}|(set|if|elseif|else|end|foreach)(?![A-Za-z0-9_]))");
        private static readonly object None = new object();
        private readonly string s;
        private readonly string tag;
        private int p;

        public TemplateParser(string text, string logTag)
        {
            s = text ?? "";
            tag = logTag;
        }

        public Action<VelocityContext, TextWriter> Parse()
        {
            string term;
            Func<VelocityContext, object> cond;
            Action<VelocityContext, TextWriter> body = Block(out term, out cond);
            if (term != "") throw Error("#" + term + " without an opening directive");
            return body;
        }

        private FormatException Error(string message)
        {
            return new FormatException(string.Format("{0}: {1} at offset {2}", tag, message, p));
        }

        private Action<VelocityContext, TextWriter> Block(out string term, out Func<VelocityContext, object> cond)
        {
            List<Action<VelocityContext, TextWriter>> nodes = new List<Action<VelocityContext, TextWriter>>();
            StringBuilder text = new StringBuilder();
            Action flush = () =>
            {
                string t = text.ToString();
                if (t.Length > 0) nodes.Add((c, w) => w.Write(t));
                text.Clear();
            };
            Action<VelocityContext, TextWriter> all = (c, w) => { foreach (var n in nodes) n(c, w); };
            term = "";
            cond = null;
            while (p < s.Length)
            {
                int d = p;
                Match m;
                if (s[p] == '$')
                {
                    bool silent;
                    string raw;
                    Func<VelocityContext, object> r = Reference(out silent, out raw);
                    if (r != null)
                    {
                        flush();
                        nodes.Add((c, w) =>
                        {
                            object v = r(c);
                            w.Write(v == null ? (silent ? "" : raw) : Convert.ToString(v, CultureInfo.InvariantCulture));
                        });
                        continue;
                    }
                }
                else if (At("##"))
                {
                    while (p < s.Length && s[p] != '\n') p++;
                    int end = p;
                    Gobble(d, text);
                    if (p == end) p = Math.Min(p + 1, s.Length);
                    continue;
                }
                else if (At("#*"))
                {
                    int e = s.IndexOf("*#", p + 2, StringComparison.Ordinal);
                    if (e < 0) throw Error("unclosed #* comment");
                    p = e + 2;
                    Gobble(d, text);
                    continue;
                }
                else if (s[p] == '#' && (m = Directive.Match(s, p)).Success)
                {
                    p += m.Length;
                    string kw = m.Groups[1].Value + m.Groups[2].Value;
                    if (kw == "end" || kw == "else" || kw == "elseif")
                    {
                        if (kw == "elseif") cond = Paren();
                        Gobble(d, text);
                        flush();
                        term = kw;
                        return all;
                    }
                    if (kw == "set")
                    {
                        Expect("(");
                        Expect("$");
                        string name = Ident();
                        Expect("=");
                        Func<VelocityContext, object> e = Or();
                        Expect(")");
                        Gobble(d, text);
                        flush();
                        nodes.Add((c, w) => { object v = e(c); if (v != null) c.Put(name, v); });
                        continue;
                    }
                    else if (kw == "if")
                    {
                        Func<VelocityContext, object> ec = Paren();
                        Gobble(d, text);
                        flush();
                        var conds = new List<Func<VelocityContext, object>>();
                        var bodies = new List<Action<VelocityContext, TextWriter>>();
                        string t;
                        do
                        {
                            conds.Add(ec);
                            bodies.Add(Block(out t, out ec));
                            if (t == "else")
                            {
                                conds.Add(c => true);
                                bodies.Add(Block(out t, out ec));
                                if (t != "end") throw Error("#else not closed by #end");
                            }
                        } while (t == "elseif");
                        if (t != "end") throw Error("#if without #end");
                        nodes.Add((c, w) =>
                        {
                            for (int i = 0; i < conds.Count; i++)
                            {
                                if (Truth(conds[i](c))) { bodies[i](c, w); break; }
                            }
                        });
                        continue;
                    }
                    else
                    {
                        Expect("(");
                        Expect("$");
                        string name = Ident();
                        Expect("in");
                        Func<VelocityContext, object> e = Or();
                        Expect(")");
                        Gobble(d, text);
                        flush();
                        string t;
                        Func<VelocityContext, object> unused;
                        Action<VelocityContext, TextWriter> body = Block(out t, out unused);
                        if (t != "end") throw Error("#foreach without #end");
                        nodes.Add((c, w) =>
                        {
                            IEnumerable items = e(c) as IEnumerable;
                            if (items == null || items is string) return;
                            object old = c.Get(name), oldCount = c.Get("velocityCount");
                            int count = 0;
                            foreach (object item in items)
                            {
                                c.Put(name, item);
                                c.Put("velocityCount", ++count);
                                body(c, w);
                            }
                            c.Put(name, old);
                            c.Put("velocityCount", oldCount);
                        });
                        continue;
                    }
                }
                text.Append(s[p++]);
            }
            flush();
            return all;
        }

        /// <summary>
        /// When the construct from d to p stands alone on its line, drops the line's indent and newline.
        /// </summary>
        private void Gobble(int d, StringBuilder text)
        {
            int i = d;
            while (i > 0 && (s[i - 1] == ' ' || s[i - 1] == '\t')) i--;
            if ((i > 0 && s[i - 1] != '\n') || text.Length < d - i) return;
            int j = p;
            while (j < s.Length && (s[j] == ' ' || s[j] == '\t' || s[j] == '\r')) j++;
            if (j < s.Length && s[j] != '\n') return;
            text.Length -= d - i;
            p = Math.Min(j + 1, s.Length);
        }

        private bool At(string t)
        {
            return string.CompareOrdinal(s, p, t, 0, t.Length) == 0;
        }

        private bool Eat(string t)
        {
            while (p < s.Length && char.IsWhiteSpace(s[p])) p++;
            if (!At(t)) return false;
            p += t.Length;
            return true;
        }

        private void Expect(string t)
        {
            if (!Eat(t)) throw Error("expected '" + t + "'");
        }

        private static bool IdentStart(char c)
        {
            return char.IsLetter(c) || c == '_';
        }

        private string Ident()
        {
            int st = p;
            while (p < s.Length && (char.IsLetterOrDigit(s[p]) || s[p] == '_')) p++;
            if (p == st) throw Error("expected a name");
            return s.Substring(st, p - st);
        }

        /// <summary>
        /// Reads $name, $!name, ${name} with its .Property / .Method(args) chain; null when p is at no reference.
        /// </summary>
        private Func<VelocityContext, object> Reference(out bool silent, out string raw)
        {
            int st = p, q = p + 1;
            raw = null;
            silent = q < s.Length && s[q] == '!';
            if (silent) q++;
            bool formal = q < s.Length && s[q] == '{';
            if (formal) q++;
            if (q >= s.Length || !IdentStart(s[q])) return null;
            p = q;
            string name = Ident();
            Func<VelocityContext, object> f = c => c.Get(name);
            while (p + 1 < s.Length && s[p] == '.' && IdentStart(s[p + 1]))
            {
                p++;
                string member = Ident();
                Func<VelocityContext, object> prev = f;
                if (p < s.Length && s[p] == '(')
                {
                    p++;
                    var args = new List<Func<VelocityContext, object>>();
                    if (!Eat(")"))
                    {
                        do args.Add(Or()); while (Eat(","));
                        Expect(")");
                    }
                    f = c =>
                    {
                        object o = prev(c);
                        object r = o == null ? None : Call(o, member, args.Select(a => a(c)).ToArray());
                        return r == None ? null : r;
                    };
                }
                else
                {
                    f = c => { object o = prev(c); return o == null ? null : Property(o, member); };
                }
            }
            if (formal)
            {
                if (p >= s.Length || s[p] != '}') { p = st; return null; }
                p++;
            }
            raw = s.Substring(st, p - st);
            return f;
        }

        private Func<VelocityContext, object> Paren()
        {
            Expect("(");
            Func<VelocityContext, object> e = Or();
            Expect(")");
            return e;
        }

        /// <summary>
        /// Only the symbol forms of the operators are read. Velocity's word operators (and, or,
        /// not, eq, ne, lt, gt, le, ge) and arithmetic with + - * / % are not, and in an #if or
        /// #set they end in a FormatException here.
        /// </summary>
        private Func<VelocityContext, object> Or()
        {
            Func<VelocityContext, object> l = And();
            while (Eat("||")) { var a = l; var b = And(); l = c => Truth(a(c)) || Truth(b(c)); }
            return l;
        }

        private Func<VelocityContext, object> And()
        {
            Func<VelocityContext, object> l = Comparison();
            while (Eat("&&")) { var a = l; var b = Comparison(); l = c => Truth(a(c)) && Truth(b(c)); }
            return l;
        }

        private Func<VelocityContext, object> Comparison()
        {
            Func<VelocityContext, object> l = Primary();
            foreach (string op in new[] { "==", "!=", "<=", ">=", "<", ">" })
            {
                if (Eat(op)) { var r = Primary(); return c => Compare(op, l(c), r(c)); }
            }
            return l;
        }

        private Func<VelocityContext, object> Primary()
        {
            if (Eat("!")) { var x = Primary(); return c => !Truth(x(c)); }
            if (p >= s.Length) throw Error("expected a value");
            char ch = s[p];
            if (ch == '(') return Paren();
            if (ch == '$')
            {
                bool silent;
                string raw;
                Func<VelocityContext, object> r = Reference(out silent, out raw);
                if (r == null) throw Error("bad reference");
                return r;
            }
            if (ch == '"' || ch == '\'')
            {
                int e = s.IndexOf(ch, p + 1);
                if (e < 0) throw Error("unclosed string");
                string body = s.Substring(p + 1, e - p - 1);
                p = e + 1;
                if (ch == '\'') return c => body;
                Action<VelocityContext, TextWriter> tpl = new TemplateParser(body, tag).Parse();
                return c => { StringWriter sw = new StringWriter(); tpl(c, sw); return sw.ToString(); };
            }
            if (Eat("true")) return c => true;
            if (Eat("false")) return c => false;
            Match m = Regex.Match(s.Substring(p), @"^-?\d+(\.\d+)?");
            if (!m.Success) throw Error("expected a value");
            p += m.Length;
            object n = m.Groups[1].Success ? (object)double.Parse(m.Value, CultureInfo.InvariantCulture) : int.Parse(m.Value, CultureInfo.InvariantCulture);
            return c => n;
        }

        private static bool Truth(object o)
        {
            return o is bool ? (bool)o : o != null;
        }

        private static bool IsNumber(object o)
        {
            TypeCode t = o == null ? TypeCode.Empty : Type.GetTypeCode(o.GetType());
            return t >= TypeCode.SByte && t <= TypeCode.Decimal;
        }

        private static object Compare(string op, object a, object b)
        {
            int r;
            if (IsNumber(a) && IsNumber(b)) r = Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            else if (op == "==" || op == "!=") r = Equals(a, b) || (a != null && b != null && a.ToString() == b.ToString()) ? 0 : 1;
            else r = Comparer.Default.Compare(a, b);
            switch (op)
            {
                case "==": return r == 0;
                case "!=": return r != 0;
                case "<": return r < 0;
                case ">": return r > 0;
                case "<=": return r <= 0;
                default: return r >= 0;
            }
        }

        /// <summary>
        /// $o.Name: a public property, else the indexer o["Name"] (dictionaries, DataRow); null when neither has it.
        /// </summary>
        private static object Property(object o, string name)
        {
            PropertyInfo pi = o.GetType().GetProperties().FirstOrDefault(x => x.GetIndexParameters().Length == 0 && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (pi != null) return pi.GetValue(o, null);
            try
            {
                object r = Call(o, "get_Item", new object[] { name });
                return r == None ? null : r;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Calls the public method of that name and argument count whose parameters take the arguments,
        /// first as they are, then converted (numbers, strings, booleans); None when there is no such method.
        /// </summary>
        private static object Call(object o, string name, object[] args)
        {
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (MethodInfo m in o.GetType().GetMethods())
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length || !string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)) continue;
                    object[] a = new object[args.Length];
                    bool ok = true;
                    for (int i = 0; i < args.Length && ok; i++)
                    {
                        Type t = ps[i].ParameterType;
                        a[i] = args[i];
                        if (args[i] == null ? !t.IsValueType : t.IsInstanceOfType(args[i])) continue;
                        ok = pass == 1 && args[i] is IConvertible && typeof(IConvertible).IsAssignableFrom(t);
                        try { if (ok) a[i] = Convert.ChangeType(args[i], t, CultureInfo.InvariantCulture); }
                        catch (Exception) { ok = false; }
                    }
                    if (!ok) continue;
                    try
                    {
                        return m.Invoke(o, a);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            return None;
        }
    }
}
