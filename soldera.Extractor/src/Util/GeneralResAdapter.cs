/*
 * Keeps the current resource type in static state shared by every instance, defaulting to Regular
 * until set. An adapter maps each resource type to one of six resolvers, shows the chosen one,
 * hides the other non-null ones and forwards visibility, message box and task button calls to it.
 * ResolveResourceType changes the static type and then reapplies visibility. Static helpers for
 * text-box validation, moving controls between containers, combo-box drawing and shared-folder
 * checks sit alongside. The file also holds an entry dispatcher choosing GUI or console mode and a
 * property accessor built from compiled expression trees.
 */
using System;
using System.Collections.Generic;
using System.Text;
using soldera.Extractor.DAO;
using soldera.Extractor.GeneralResResolve;
using System.Windows.Forms;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using torsatra.Common.Util;
using SOLDERALog;
using soldera.Normalize.Encryption.Common;
using System.Reflection;
using System.Linq.Expressions;

namespace soldera.Extractor.Util
{
    public class GeneralResAdapter: IResolver
    {
        /// <summary>
        /// Null until SetResourceType is called; being static, one value is seen by all adapters.
        /// </summary>
        private static ResourceTypes? RuntimeResourceType;

        private static ResourceTypes DefaultResourceType = ResourceTypes.Regular;

        /// <summary>
        /// Keeps the box from growing without bound. Once it holds more than 200 lines, the whole
        /// text is wiped before appending, so a box at 201 lines starts over with just the new
        /// message.
        /// </summary>
        public static void BoxAppendMessage(TextBoxBase box, String message)
        {
            if (200 < box.Lines.Length)
            {
                box.Clear();
            }
            box.AppendText(message);
        }

        public static ResourceTypes GetResourceType()
        {
            // Falls back to Regular while no runtime type has been set.
            return !RuntimeResourceType.HasValue ? DefaultResourceType : RuntimeResourceType.Value;
        }

        public static void SetResourceType(ResourceTypes value)
        {
            RuntimeResourceType = value;
        }

        public static class WinFormHelper
        {
            /// <summary>
            /// Remembers each container whose children were moved out, mapped to the exact children
            /// taken from it, so MoveBackControls can return them.
            /// </summary>
            private static IDictionary<Control, Control[]> moveControlTrace = new Dictionary<Control, Control[]>();

            /// <summary>
            /// Meant for a Validating handler. The sender must be a TextBox, or the cast throws.
            /// </summary>
            public static void TextBoxValidatorCheckNull(object sender, System.ComponentModel.CancelEventArgs e, ErrorProvider errorProvider, string errorText)
            {
                TextBox textBox = (TextBox)sender;
                // A hidden box is skipped so it cannot block validation of the form.
                if (!textBox.Visible)
                {
                    return;
                }
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    errorProvider.SetError(textBox, errorText);
                    // Cancelling keeps focus on the empty box until the user fills it.
                    e.Cancel = true;
                }
                else
                {
                    // Passing null clears any earlier error icon once text is present.
                    errorProvider.SetError(textBox, null);
                }
            }

            public static void HighlightFile(string file)
            {
                if (string.IsNullOrEmpty(file))
                {
                    return;
                }
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = "explorer";
                    // Explorer's /select switch opens the containing folder with the file
                    // selected. The quotes keep paths with spaces as one argument.
                    process.StartInfo.Arguments = "/select,\"" + file + "\"";
                    process.Start();
                }
            }

            public static void ReloadControls(Control[] froms, Control to)
            {
                // Restores earlier-moved children to their owners first, so the target holds only
                // the new set afterwards.
                MoveBackControls(to);
                MoveControls(froms, to);
            }

            public static void MoveBackControls(Control to)
            {
                var toChildren = to.Controls.Cast<Control>().ToArray();
                // Clearing the target first detaches every child before it is handed back to its
                // recorded owner.
                to.Controls.Clear();
                foreach (var toChild in toChildren)
                {
                    // Finds the container whose recorded children include this one.
                    // SingleOrDefault throws if two containers recorded the same control.
                    var from = moveControlTrace.Where(f => f.Value.Contains(toChild)).Select(f => f.Key).SingleOrDefault();
                    if (from != null)
                    {
                        from.Controls.AddRange(moveControlTrace[from]);
                        // Once a container's whole set is restored, its entry is dropped, so later
                        // siblings from the same set no longer match and are not added twice.
                        moveControlTrace.Remove(from);
                    }
                }
            }

            public static void MoveControls(Control[] froms, Control to)
            {
                foreach (var from in froms)
                {
                    var fromChildren = from.Controls.Cast<Control>().ToArray();
                    // Children are copied to an array before clearing, because a control belongs
                    // to one parent and the live collection changes as they move.
                    from.Controls.Clear();

                    // An existing entry for the same container is overwritten, so only its latest
                    // moved set can be restored.
                    moveControlTrace[from] = fromChildren;
                    to.Controls.AddRange(fromChildren);
                }
            }

            public static IEnumerable<Control> LookupChildControls(Control container)
            {
                // Depth-first with descendants yielded before their parent: for a panel holding a
                // group box with one button, the order is button, then group box.
                foreach (Control child in container.Controls.Cast<Control>())
                {
                    foreach (Control childchild in LookupChildControls(child))
                    {
                        yield return childchild;
                    }
                    yield return child;
                }
            }

            public static void DrawComboBoxItem(ComboBox comboBox, DrawItemEventArgs drawProvider, Func<DrawItemEventArgs, bool> getIsItemEnabled)
            {
                // A negative index is raised when there is no item to paint, for example on an
                // empty list.
                if (drawProvider.Index < 0)
                    return;

                // The caller's predicate decides enabled state. Disabled items get gray text on
                // the window colour and no focus rectangle, so they look inert even when
                // highlighted.
                if (!getIsItemEnabled(drawProvider))
                {
                    drawProvider.DrawBackground();
                    //// Change background colour for disabled items
                    drawProvider.Graphics.FillRectangle(new SolidBrush(SystemColors.Window), drawProvider.Bounds);
                    drawProvider.Graphics.DrawString(comboBox.Items[drawProvider.Index].ToString(),
                    comboBox.Font, System.Drawing.Brushes.LightGray, drawProvider.Bounds);
                }
                else
                {
                    drawProvider.DrawBackground();
                    //// Item is still enabled, draw text normally
                    if ((drawProvider.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        // Enabled selected items are painted light blue instead of the default
                        // highlight, with black text drawn over it below.
                        drawProvider.Graphics.FillRectangle(new SolidBrush(System.Drawing.Color.LightBlue), drawProvider.Bounds);

                    }
                    else
                    {
                        drawProvider.Graphics.FillRectangle(new SolidBrush(SystemColors.Window), drawProvider.Bounds);
                    }

                    drawProvider.Graphics.DrawString(comboBox.Items[drawProvider.Index].ToString(),
                        comboBox.Font, System.Drawing.Brushes.Black, drawProvider.Bounds);
                    drawProvider.DrawFocusRectangle();
                }
            }
        }

        public static class RemoteEndpointHelper
        {
            public static String TrySharedFolder(string folderPath, string userName, string userPwd)
            {
                // The decoded password is only handed to the connection attempt inside
                // CheckSharedPath.
                String message = CheckSharedPath(folderPath, userName, EncryptUtil.SafeRSADecode(userPwd)); //input is already encrypted (due to hidden user password encrypted twice)
                // The folder is only checked for existence when the share check returned no
                // message, so a connection error is reported ahead of a missing folder.
                if (string.IsNullOrEmpty(message) && !IfExistsFolderAtServer(folderPath))
                {
                    message = "File Not Found";
                }
                // An empty string means success; any other value is a message to show.
                return message;
            }

            /// <summary>
            /// Returns an empty string when the path is not a shared path, when no user name is
            /// given, or when the connection succeeds.
            /// </summary>
            public static String CheckSharedPath(String path, String userName, string userPwd)
            {
                string message = "";
                var isShared = torsatra.Common.Util.FileUtil.IsSharedPath(path);
                if (isShared && !string.IsNullOrEmpty(userName))
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug(string.Format("Checking the share path=[{0}], user=[{1}]", path, userName));
                    string host = NetworkUtil.GetHostFromNetpath(path);
                    string errMsg = "";
                    // Connects to the host part of the network path with the given credentials.
                    // Any error text is handed back through errMsg.
                    var result = NetworkUtil.NetUseConnect(host, userName, userPwd, out errMsg);
                    // Error text from the connect call takes precedence over the generic message
                    // for a false result.
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        message = errMsg;
                    }
                    else if (!result)
                    {
                        message = "Server Cannot Connect";
                    }
                }

                return message;
            }

            public static bool IfExistsFolderAtServer(string folderPath)
            {
                return Directory.Exists(folderPath);
            }
        }

        public enum ResourceTypes
        {
            Regular,
            GZipXML,
            RESTful,
            JSON,
            SOAP,
            EXCEL
        }

        #region IResolver

        private GeneralResolver rRESTfulResolver;

        private GeneralResolver gGZipXMLResolver;

        private GeneralResolver jsonResolver;

        private GeneralResolver soapResolver;

        private DBResolver dbResolver;

        private GeneralResolver excelResolver;

        private IResolver resolver;

        /// <summary>
        /// Any resolver may be null; a null one is skipped when others are hidden.
        /// </summary>
        public GeneralResAdapter(GeneralResolver rRESTfulResolver, GeneralResolver gGZipXmlResolver, GeneralResolver jsonResolver, DBResolver dbResolver, GeneralResolver soapResolver, GeneralResolver excelResolver) {
            this.rRESTfulResolver = rRESTfulResolver;
            this.gGZipXMLResolver = gGZipXmlResolver;
            this.jsonResolver = jsonResolver;
            this.soapResolver = soapResolver;
            this.dbResolver = dbResolver;
            this.excelResolver = excelResolver;

            // Applies the current static type right away, so a new adapter shows the right
            // resolver from the start.
            ResolveVisible();
        }

        public void ResolveVisible()
        {
            // Every enum member has an entry, so the lookup by current type cannot miss.
            var resolversByType = new Dictionary<ResourceTypes, IResolver>
            {  
                {ResourceTypes.Regular, dbResolver},
                {ResourceTypes.GZipXML, gGZipXMLResolver},
                {ResourceTypes.RESTful, rRESTfulResolver},
                {ResourceTypes.JSON, jsonResolver},
                {ResourceTypes.SOAP, soapResolver},
                {ResourceTypes.EXCEL, excelResolver}
            };
            var current = GetResourceType();
            resolver = resolversByType[current];
            // When the chosen resolver is null, nothing is shown or hidden and earlier visibility
            // stays as it was.
            if (resolver != null)
            {
                resolver.SetVisible(true);
                // All other non-null resolvers are hidden, so only the chosen one stays visible.
                foreach (var otherResolver in from i in resolversByType
                                    where i.Key != current &&
                                        i.Value != null
                                    select i.Value)
                {
                    otherResolver.SetVisible(false);
                }
            }
        }

        public void ResolveResourceType(ResourceTypes value)
        {
            // Returning early avoids toggling visibility when the type has not changed.
            if (GetResourceType() == value)
            {
                return;
            }
            SetResourceType(value);
            ResolveVisible();
        }

        public void SetVisible(bool value)
        {
            // Forwards to the resolver chosen by the last ResolveVisible call.
            resolver.SetVisible(value);
        }

        public TextBoxBase GetMessageBox()
        {
            return resolver.GetMessageBox();
        }

        public ButtonBase GetTaskButton()
        {
            return resolver.GetTaskButton();
        }

        #endregion

        /// <summary>
        /// Returns the exit code of the chosen mode; the GUI path returns 0 after the window
        /// closes.
        /// </summary>
        public static int ConsoleActivator(String[] args)
        {
            // A config file with this name, resolved against the working directory, takes
            // precedence over any arguments and is passed as a full path.
            if (File.Exists("Extractor.CMD.config"))
            {
                return ExtractorConsoleViaConfigFile.RunCmd(new String[] { Path.GetFullPath("Extractor.CMD.config") });
            }
            else
            {
                // Self-extracting starts are recognised by a first argument beginning with SFX.
                var isStartedFromSelfExe = 0 < args.Length && args[0].StartsWith("SFX");
                if (args.Length == 0 || isStartedFromSelfExe)
                {
                    String extractorProjectPath = null;
                    if (isStartedFromSelfExe)
                    {
                        // Each argument is expected as name=value. Only the part after the first
                        // '=' is taken, so "SFX=C:\proj" yields "C:\proj".
                        var extractorProjectPathArgument = args[0].Split('=')[1];
                        var extractorConfigFileArgument = args[1].Split('=')[1];
                        // Ensures a trailing backslash, so "C:\proj" becomes "C:\proj\" while
                        // "C:\proj\" is kept as is.
                        extractorProjectPath = extractorProjectPathArgument.EndsWith("\\") ? extractorProjectPathArgument : extractorProjectPathArgument + "\\";
                    }
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // With no arguments the project path stays null.
                    Application.Run(new ExtractorWinForm(extractorProjectPath));
                    return 0;
                }
                else if (args[0].StartsWith("-"))
                {
                    // Arguments starting with '-' go to the switch-driven console. Anything else
                    // is treated as config-file arguments.
                    return ExtractorConsole.RunCmd(args);
                }
                else
                {
                    return ExtractorConsoleViaConfigFile.RunCmd(args);
                }
            }
        }

        /// <summary>
        /// Wraps one property in compiled delegates so repeated reads and writes avoid reflection
        /// invoke calls. Both accessors are built in the constructor, so the property needs a
        /// public getter and a public setter.
        /// </summary>
        public class FastProperty
        {
            private PropertyInfo Property { get; set; }

            private Func<object, object> GetDelegate;
            private Action<object, object> SetDelegate;

            public FastProperty(PropertyInfo property)
            {
                this.Property = property;
                this.InitializeGet();
                this.InitializeSet();
            }

            private void InitializeSet()
            {
                var instance = Expression.Parameter(typeof(object), "instance");
                var value = Expression.Parameter(typeof(object), "value");

                // Value-type declaring types are unboxed with Convert, which throws on a wrong
                // type. Reference types use TypeAs, which yields null for a wrong type.
                var instanceExpression = Property.DeclaringType.IsValueType ?
                    Expression.Convert(instance, Property.DeclaringType) :
                    Expression.TypeAs(instance, Property.DeclaringType);

                // The same rule applies to the value: a wrong reference type becomes null and is
                // passed to the setter.
                var valueExpression = Property.PropertyType.IsValueType ?
                    Expression.Convert(value, Property.PropertyType) :
                    Expression.TypeAs(value, Property.PropertyType);

                var expression = Expression.Call(instanceExpression, Property.GetSetMethod(), valueExpression);

                this.SetDelegate = Expression.Lambda<Action<object, object>>(expression, instance, value).Compile();
            }

            private void InitializeGet()
            {
                var instance = Expression.Parameter(typeof(object), "instance");

                var instanceExpression = Property.DeclaringType.IsValueType ?
                    Expression.Convert(instance, Property.DeclaringType) :
                    Expression.TypeAs(instance, Property.DeclaringType);

                var methodExpression = Expression.Call(instanceExpression, Property.GetGetMethod());

                // TypeAs to object boxes a value-type result, so the delegate can return it as
                // object.
                var convertExpression = Expression.TypeAs(methodExpression, typeof(object));

                this.GetDelegate = Expression.Lambda<Func<object, object>>(convertExpression, instance).Compile();
            }

            public object Get(object instance)
            {
                return this.GetDelegate(instance);
            }

            public void Set(object instance, object value)
            {
                this.SetDelegate(instance, value);
            }
        }
    }
}
