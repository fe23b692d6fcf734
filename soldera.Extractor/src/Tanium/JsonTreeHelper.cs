namespace soldera.Extractor.Tanium
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SOLDERALog;
    using Newtonsoft.Json;

    /// <summary>
    /// A helper class for handing big json document or json list.
    /// </summary>
    public static class JsonTreeHelper
    {
        /// <summary>
        /// Read a json text file.
        /// - If the json is in data array, the collection of data array should be limited, for example, 1000 object in array.
        /// - Elsehandle the tokens in event and invoke action on them.
        /// </summary>
        /// <param name="read">json stream reader.</param>
        /// <param name="alterRead">An action to re-create the specified stream reader when read is failure, return null to stop reading.</param>
        /// <param name="action">The action to be invoked with reader.</param>
        public static void Read(StreamReader read, Func<StreamReader> alterRead, Action<JsonTextReader, string> action)
        {
            // A second reader from alterRead is used only to sniff the layout, so the position of
            // read is left untouched for the real parse. When the delegate returns null, reading
            // stops.
            using (var r = alterRead.Invoke())
            {
                if (r == null)
                {
                    return;
                }

                // Only the first 500000 characters are examined; buffer slots that are not filled
                // stay '\0' and end up inside the final string.
                var cs = new char[500000];
                r.Read(cs, 0, cs.Length);

                using (var sr = new StringReader(new string(cs)))
                {
                    List<string> lines = new List<string>();
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            line = line.Trim();
                        }

                        if (!string.IsNullOrEmpty(line))
                        {
                            lines.Add(line);
                        }
                    }

                    // The last non-empty line of the sample may be cut off at the buffer boundary,
                    // so it is dropped and never decides the layout.
                    if (lines.Count > 1)
                    {
                        lines.RemoveAt(lines.Count - 1);
                    }

                    var counter = 0;

                    // Line mode is chosen only when more than one sampled line is a complete {...}
                    // object and no sampled line opens an object without closing it. Anything
                    // else, including a one-object file, is parsed as a single document.
                    if (lines.Where(x => x.StartsWith("{") && x.EndsWith("}")).Count() > 1)
                    {
                        if (lines.Where(x => x.StartsWith("{") && !x.EndsWith("}")).Count() == 0)
                        {
                            string rowString;
                            // multi json row '{...}',make reader only read single line,otherwise read whole lines .
                            var rowIndex = 0;
                            // Errors counts broken lines only. After 50 errors logging goes quiet,
                            // and at 200 reading stops.
                            var errors = 0;
                            // rowIndex is never incremented, so every line is reported with the
                            // prefix "[0]".
                            while ((rowString = read.ReadLine()) != null)
                            {
                                var reader = (JsonTextReader)null;
                                try
                                {
                                    reader = new JsonTextReader(new StringReader(rowString));
                                    // Counter carries the count of action failures across lines,
                                    // so the int.MaxValue - 1 limit applies to the whole file.
                                    counter = HandleReading(reader, action, rowIndex, counter);
                                }
                                catch (JSONReadCrashException ex)
                                {
                                    errors++;
                                    if (errors < 50)
                                    {
                                        SOLDERALogger.DEFAULT.Warn("JSON read with error, this line is skipped.\r\n" + rowString, ex);
                                    }
                                    else if (errors == 50)
                                    {
                                        SOLDERALogger.DEFAULT.Warn("JSON read with error, this line is skipped, too many errors and follow errors will not printed.");
                                    }
                                    else if (errors == 200)
                                    {
                                        SOLDERALogger.DEFAULT.Warn("JSON read with error, too many errors, the rest of whole document is skipped.", ex);
                                        // A synthetic path ending in "..EndOfRootArrayByException"
                                        // is passed to action so it can close the row it was
                                        // building; IsElementReadEndInRootArray treats that suffix
                                        // as the end of an element.
                                        action.Invoke(reader, "[" + rowIndex + "]..EndOfRootArrayByException");
                                        break;
                                    }

                                    // For errors 1 to 199 the broken line is skipped after action
                                    // is told the row ended. On error 200 this point is never
                                    // reached, because the break runs first.
                                    action.Invoke(reader, "[" + rowIndex + "]..EndOfRootArrayByException");
                                }
                                finally
                                {
                                    if (reader != null)
                                    {
                                        ((IDisposable)reader).Dispose();
                                    }
                                }
                            }

                            return;
                        }
                    }

                    JsonTextReader treeReader = null;
                    try
                    {
                        // is the whole json document, could be root is a array.
                        treeReader = new JsonTextReader(read);
                        // Index -1 makes HandleReading pass reader.Path unchanged, with no row
                        // prefix.
                        counter = HandleReading(treeReader, action, -1, counter);
                    }
                    catch (JSONReadCrashException ex)
                    {
                        SOLDERALogger.DEFAULT.Warn("JSON read with error, the rest of whole document is skipped.", ex);
                        // A read failure in a whole document cannot be resumed, so everything
                        // after the failing point is dropped.
                        action.Invoke(treeReader, treeReader.Path + "..EndOfRootArrayByException");
                    }
                    finally
                    {
                        if (treeReader != null)
                        {
                            ((IDisposable)treeReader).Dispose();
                        }
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// handling json reading, if action throws, hijack exception to skip error items and then continue, till readings end.
        /// </summary>
        /// <param name="reader">json reader.</param>
        /// <param name="action">acion to be invoked with reader.</param>
        /// <param name="index">group index of stream, -1 for no index.</param>
        /// <param name="errors">error count that has already happened.</param>
        /// <returns>error count that is accumulated.</returns>
        private static int HandleReading(JsonTextReader reader, Action<JsonTextReader, string> action, int index, int errors)
        {
            // Only failures thrown by action are counted here; read failures escape as
            // JSONReadCrashException to the caller.
            const int ERROR_MAX = int.MaxValue - 1;
            while (reader.TryRead())
            {
                try
                {
                    if (index >= 0)
                    {
                        // Row paths look like "[3].a.b", or "[3]" alone when the path is empty, so
                        // that they have the same shape as paths inside a root array.
                        action.Invoke(reader, "[" + index + "]" + (string.IsNullOrEmpty(reader.Path) ? string.Empty : ".") + reader.Path);
                    }
                    else
                    {
                        action.Invoke(reader, reader.Path);
                    }
                }
                catch (Exception ex)
                {
                    errors++;
                    if (errors >= ERROR_MAX)
                    {
                        throw new Exception("JSON handling error exceed max count.", ex);
                    }

                    SOLDERALogger.DEFAULT.Warn("JSON handling error.", ex);
                }
            }

            return errors;
        }

        /// <summary>
        /// To determinate a element is a json-value-element witch has been reading.
        /// </summary>
        /// <param name="reader">reader.</param>
        /// <returns>true when reader is reading value string.</returns>
        public static bool IsElementInStatusOfReadValue(JsonTextReader reader)
        {
            return reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float || reader.TokenType == JsonToken.String || reader.TokenType == JsonToken.Boolean;
        }

        /// <summary>
        /// To determinate the end of a element in root array.
        /// </summary>
        /// <param name="reader">reader.</param>
        /// <param name="path">reader.Path.</param>
        /// <returns>true when reader is end of element.</returns>
        public static bool IsElementReadEndInRootArray(JsonTextReader reader, string path)
        {
            if (path.EndsWith("..EndOfRootArrayByException"))
            {
                return true;
            }

            // An object closing at a path such as "[3]" with no dot means a top-level array
            // element has just finished. A nested path such as "[3].x[0]" contains a dot and is
            // rejected.
            if (reader.TokenType == JsonToken.EndObject && path.EndsWith("]"))
            {
                return path.Where(i => i == '.').Count() == 0;
            }

            return false;
        }

        /// <summary>
        /// try to read json, translate read exception to unhandled exception to avoid reading from crashed position
        /// eg. [{x:1,a,b},{x:0}] on error position: [{x:1 | ,b},{x:0}].
        /// </summary>
        /// <param name="reader">json reader.</param>
        /// <returns>readable.</returns>
        private static bool TryRead(this JsonTextReader reader)
        {
            // Read errors are wrapped in a separate type so callers can tell them apart from
            // action errors, which HandleReading catches and skips. Continuing after a read error
            // would resume mid-element.
            try
            {
                return reader.Read();
            }
            catch (Exception ex)
            {
                throw new JSONReadCrashException(ex);
            }
        }

        /// <summary>
        /// this read position is in midst of element, read can not continue, should skip whole element to avoid read invalid contents.
        /// </summary>
        private class JSONReadCrashException : Exception
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="JSONReadCrashException"/> class.
            /// </summary>
            /// <param name="ex">inner exception.</param>
            public JSONReadCrashException(Exception ex)
                : base("JSON read error, it is crashed and can not continue at error position.", ex)
            {
            }
        }
    }
}
