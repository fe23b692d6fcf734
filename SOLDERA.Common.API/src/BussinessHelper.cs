/*
 * Helpers shared by the API code: HTTPS setup for web service calls, moving or clearing files in
 * work folders, and the case-insensitive XML attribute lookup that StackConfig relies on. Messages
 * go to a logger obtained through a delegate on every call, and the file operations log each
 * failed item and continue instead of stopping.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;

namespace SOLDERA.Common.API
{
    /// <summary>
    /// API业务逻辑辅助
    /// </summary>
    public class BussinessHelper
    {
        /// <summary>
        /// The shared instance resolves SOLDERALogger.DEFAULT at each log call, not when it is
        /// constructed.
        /// </summary>
        public static readonly BussinessHelper Default = new BussinessHelper(() => SOLDERALog.SOLDERALogger.DEFAULT);
        private Func<SOLDERALog.IBDNALog> log;
        public BussinessHelper(Func<SOLDERALog.IBDNALog> log)
        {
            this.log = log;
        }
        /// <summary>
        /// 设置web service https访问的证书校验与安全协议
        /// </summary>
        public void InitAPIServiceAccess()
        {
            // The += adds one more handler on every call, process-wide; it accepts a server
            // certificate only when no SSL policy errors were reported.
            ServicePointManager.ServerCertificateValidationCallback += delegate (object se, X509Certificate cert, X509Chain chain, SslPolicyErrors sslerror) { return sslerror == SslPolicyErrors.None; };
            // Assignment replaces the process-wide protocol set with TLS 1.0, 1.1 and 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;//解决The request was aborted: Could not create SSL/TLS secure channel.
        }
        /// <summary>
        /// 将文件copy到一个指定文件夹，否则源文件夹没有办法循环使用，
        /// </summary>
        /// <param name="src"></param>
        /// <param name="output"></param>
        public void MoveAPIScanFiles(string src, string output)
        {
            log.Invoke().Debug(string.Format("API scan files being moved:{0}", output));
            // Moves the direct contents of output back into src: files one by one, then
            // subdirectories whole.
            foreach (string file in Directory.GetFiles(output))
            {
                try
                {
                    // File.Move fails when the name already exists in src; that file is logged,
                    // left in output, and the loop goes on.
                    File.Move(file, Path.Combine(src, Path.GetFileName(file)));
                }
                catch (Exception ex)
                {
                    log.Invoke().Error("API scan file move failed. " + file, ex);
                }
            }
            foreach (string d in Directory.GetDirectories(output))
            {
                try
                {
                    Directory.Move(d, Path.Combine(src, Path.GetFileName(d)));
                }
                catch (Exception ex)
                {
                    log.Invoke().Error("API scan file directory move failed. " + d, ex);
                }
            }
            log.Invoke().Debug(string.Format("API scan files move finished:{0}", output));
        }
        /// <summary>
        /// 忽略大小写的属性名
        /// </summary>
        /// <param name="node"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetAttributeValue(System.Xml.XmlNode node, string name)
        {
            // Nodes without an attribute collection, such as the document node, yield null just
            // like a missing attribute.
            if (node.Attributes == null)
            {
                return null;
            }
            else
            {
                // Matches the name ignoring case; SingleOrDefault throws if a node has two
                // attributes differing only in case, such as name and Name.
                var att = node.Attributes.Cast<System.Xml.XmlAttribute>().Where(i => i.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();
                if (att == null)
                {
                    return null;
                }
                else
                {
                    return att.Value;
                }
            }
        }
        /// <summary>
        /// 获取或创建工作目录
        /// </summary>
        /// <param name="apiSessionId"></param>
        /// <param name="root"></param>
        /// <param name="name"></param>
        /// <param name="clean">清空目录下所有的文件和子目录</param>
        /// <returns></returns>
        public string GetOrCreateWorkFolder(int apiSessionId, string root, string name, bool clean)
        {
            // The folder is named sessionId_name under root: session 42 with name input gives
            // root/42_input.
            var existed = Path.Combine(root, string.Format("{0}_{1}", apiSessionId, name));
            if (System.IO.Directory.Exists(existed))
            {
                // Cleaning only applies to an existing folder; a newly created one is returned as
                // is. Items that cannot be deleted are logged and left behind, so the folder may
                // not be empty afterwards.
                if (clean)
                {
                    log.Invoke().Debug(string.Format("work folder being cleaned:{0}", existed));
                    foreach (string f in Directory.GetFiles(existed))
                    {
                        try
                        {
                            File.Delete(f);
                        }
                        catch (Exception ex)
                        {
                            log.Invoke().Error("delete file failed. " + f, ex);
                        }
                    }
                    foreach (string d in Directory.GetDirectories(existed))
                    {
                        try
                        {
                            Directory.Delete(d, true);
                        }
                        catch (Exception ex)
                        {
                            log.Invoke().Error("delete directory failed. " + d, ex);
                        }
                    }
                    log.Invoke().Debug(string.Format("work folder clean finished:{0}", existed));
                }
            }
            else
            {
                log.Invoke().Debug(string.Format("work folder being created:{0}", existed));
                System.IO.Directory.CreateDirectory(existed);
            }

            return existed;
        }
    }
}
