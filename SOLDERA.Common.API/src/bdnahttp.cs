/*
 * Supplies shared error and logging helpers for API tasks, plus the task and host-service
 * contracts. HttpResponseException wraps a failed HTTP response and keeps the raw message and
 * secured text; a FrontException carrying a user-facing summary is its inner exception. APILog
 * forwards calls to another log with a name prefix. UserException runs delegates and logs and
 * converts their failures. Its message is the first FrontException found while walking inner,
 * aggregate and SQL error chains, or else the last message visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Data.SqlClient;
using log4net;
using torsatra.Common.DTO.Jober.DataSource;

namespace SOLDERA.Common.API
{
    public class HttpResponseException : Exception
    {
        private HttpResponseMessage httpResponseMessage;
        private string messageBody;
        private string messageHeader;
        public HttpResponseMessage HttpResponseMessage
        {
            get { return this.httpResponseMessage; }
        }

        public string MessageBody
        {
            get { return this.messageBody; }
        }

        /// <summary>
        /// This text comes from SecureMessage on the whole response wrapper, the same text appended
        /// to the inner FrontException. MessageBody comes from the wrapper's ResponseBody.
        /// </summary>
        public string MessageHeader
        {
            get { return messageHeader; }
        }

        /// <summary>
        /// The inner exception text is built inside the base call, before the body runs and creates
        /// the wrapper s. That is why a separate SecureHttpResponseMessage is constructed there.
        /// </summary>
        public HttpResponseException(string message, HttpResponseMessage httpResponseMessage)
            : base(message, new FrontException("service responsed an error. response: " + new SecureHttpResponseMessage(httpResponseMessage).SecureMessage()))
        {
            this.httpResponseMessage = httpResponseMessage;
            var s = new SecureHttpResponseMessage(httpResponseMessage);
            this.messageBody = s.ResponseBody.SecureMessage();
            this.messageHeader = new SecureHttpResponseMessage(httpResponseMessage).SecureMessage();
        }
    }

    public class APILog : SOLDERALog.IBDNALog
    {
        SOLDERALog.IBDNALog writer;
        public string PrintLogName { get; set; }
        public APILog(SOLDERALog.IBDNALog writer)
        {
            this.writer = writer;
        }
        /// <summary>
        /// This is plain concatenation, and a null PrintLogName adds nothing. For example, prefix
        /// "[job] " and message "start" give "[job] start".
        /// </summary>
        private string GetMessage(object message)
        {
            return PrintLogName + message;
        }


        /// <summary>
        /// Writes made directly through the raw log4net logger bypass GetMessage and so carry no
        /// prefix.
        /// </summary>
        public log4net.ILog RawLog
        {
            get { return this.writer.RawLog; }
        }

        /// <summary>
        /// The flag is read from and written to the wrapped writer; this wrapper keeps no copy of
        /// it.
        /// </summary>
        public bool IsEverythings
        {
            get { return this.writer.IsEverythings; }
            set { this.writer.IsEverythings = value; }
        }

        public void Debug(object msg)
        {
            writer.Debug(GetMessage(msg));
        }

        public void Debug(object msg, Exception ex)
        {
            writer.Debug(GetMessage(msg), ex);
        }

        public void DebugEverythings(object msg, Exception ex)
        {
            throw new NotSupportedException();
        }

        public void DebugEverythings(string msg, params object[] args)
        {
            throw new NotSupportedException();
        }

        public void DebugFormat(string msg, params object[] args)
        {
            writer.DebugFormat(GetMessage(msg), args);
        }

        public void Error(object msg)
        {
            writer.Error(GetMessage(msg));
        }

        public void Error(object msg, Exception ex)
        {
            writer.Error(GetMessage(msg), ex);
        }

        public void ErrorFormat(string msg, params object[] args)
        {
            writer.ErrorFormat(GetMessage(msg), args);
        }

        public void Fatal(object msg)
        {
            throw new NotSupportedException();
        }

        public void Fatal(object msg, Exception ex)
        {
            throw new NotSupportedException();
        }

        public void FatalFormat(string msg, params object[] args)
        {
            throw new NotSupportedException();
        }

        public void Info(object msg)
        {
            writer.Info(GetMessage(msg));
        }

        public void Info(object msg, Exception ex)
        {
            writer.Info(GetMessage(msg), ex);
        }

        public void InfoFormat(string msg, params object[] args)
        {
            writer.InfoFormat(GetMessage(msg), args);
        }

        public void Warn(object msg)
        {
            writer.Warn(GetMessage(msg));
        }

        public void Warn(object msg, Exception ex)
        {
            writer.Warn(GetMessage(msg), ex);
        }

        public void WarnFormat(string msg, params object[] args)
        {
            writer.WarnFormat(GetMessage(msg), args);
        }

        void SOLDERALog.IBDNALog.Log(object msg)
        {
            throw new NotSupportedException();
        }

        void SOLDERALog.IBDNALog.Log(Exception ex)
        {
            throw new NotSupportedException();
        }

        void SOLDERALog.IBDNALog.Log(object msg, Exception ex)
        {
            throw new NotSupportedException();
        }


    }

    public class UserException : Exception
    {
        //转化子异常并且抛出
        public static T ReadResult<T>(Func<T> read, Func<SOLDERALog.IBDNALog> log)
        {
            // When read throws, the log factory is called twice: once for the error with the
            // original exception and once for the wrapped UserException text. The wrapper is then
            // thrown in place of the original.
            try
            {
                return read();
            }
            catch (Exception ex)
            {
                log().Error("execute in errors", ex);
                var newEx=new UserException("execute in errors", ex);
                log().Debug(newEx.ToString());
                throw newEx;
            }
        }
        /// <summary>
        /// This uses the same wrapping as ReadResult, but the exception is not rethrown. An empty
        /// string means success; otherwise the result is the UserException's user-facing cause
        /// message.
        /// </summary>
        public static string InvokeMethod(Action method, Func<SOLDERALog.IBDNALog> log)
        {
            try
            {
                method();
                return "";
            }
            catch (Exception ex)
            {
                log().Error("execute in errors", ex);
                var newEx = new UserException("execute in errors", ex);
                log().Debug(newEx.ToString());
                return newEx.Message;
            }
        }
        /// <summary>
        /// The visible Message is the cause that GetCauseMessage picks from innerException. The
        /// caller's message lives in an extra Exception placed between this exception and
        /// innerException. For example, wrapping InvalidOperationException("bad id") gives Message
        /// "bad id" and InnerException.Message "execute in errors".
        /// </summary>
        public UserException(string message, Exception innerException)
            : base(GetCauseMessage(innerException), new Exception(message, innerException))
        {

        }
        /// <summary>
        /// The output has three parts: the cause message, a numbered list of the distinct messages
        /// from the whole inner chain, and the standard exception text with stack traces.
        /// </summary>
        public override string ToString()
        {
            var details = new StringBuilder();
            details.AppendLine(this.Message);
            details.AppendLine(GetStackMessage(this.InnerException));
            details.AppendLine(base.ToString());
            return details.ToString();
        }

        /// <summary>
        /// The leading "" seeds Aggregate, so an empty message list yields "" instead of throwing.
        /// For messages ["a","b"] the result is "---#0-\r\na\r\n---#1-\r\nb". The index counter
        /// only adds the separating line break from the second entry onward.
        /// </summary>
        static string GetStackMessage(params Exception[] exs)
        {

            var messages = GetMessageStack(exs);
            int index = 0;
            // Distinct drops repeated messages. One source of repeats: an AggregateException's
            // first inner exception is reached both through InnerExceptions and through
            // InnerException.
            var stackMessage=(new[]{""}.Concat(messages.Distinct())).Aggregate(
                (result, i) => result + (index==0?"":"\r\n") + "---#" + index++ + "-\r\n" + i);
            return stackMessage;
        }
        /// <summary>
        /// The chain is walked with AnyInStack, and the first FrontException reached wins.
        /// Otherwise the result is the message of the last non-front exception visited. For A
        /// wrapping B wrapping C, that is C's message. The fallback text applies only when ex is
        /// null, because check always runs on a non-null ex.
        /// </summary>
        static string GetCauseMessage(Exception ex)
        {
            FrontException frontException = null;
            Exception lastException = null;
            if (AnyInStack(
                (i) =>
                {
                    if (i is FrontException)
                    {
                        frontException = (i as FrontException);
                        return true;
                    }
                    lastException = i;
                    return false;

                }, ex))
                return frontException.Message;
            if (lastException == null)
                return "an error occurred.";
            return lastException.Message;
        }

        /// <summary>
        /// Messages are collected depth-first. Each SQL error adds one message, an aggregate's
        /// inner exceptions come before its own message, and then the InnerException chain follows.
        /// Messages equal to the default text of a new Exception or AggregateException are skipped.
        /// </summary>
        static List<string> GetMessageStack(params Exception[] exs)
        {
            List<string> skipMessages = new List<string>();
            skipMessages.Add(new Exception().Message);
            skipMessages.Add(new AggregateException().Message);
            List<string> messages = new List<string>();
            Action<Exception[]> addMessage = null;
            addMessage = list =>
            {
                foreach (var ex in list.Where(i => i != null))
                {

                    if (ex is System.Data.SqlClient.SqlException)
                    {
                        addMessage((ex as System.Data.SqlClient.SqlException).Errors.Cast<System.Data.SqlClient.SqlError>().Select(ii => new Exception(ii.ToString())).ToArray());
                    }
                    if (ex is AggregateException)
                    {
                        addMessage((ex as AggregateException).InnerExceptions.ToArray());
                    }
                    if (!skipMessages.Contains(ex.Message))
                        messages.Add(ex.Message);
                    addMessage(new[] { ex.InnerException });
                }
            };
            addMessage(exs);
            return messages;
        }



        /// <summary>
        /// The traversal order matches GetMessageStack but stops at the first exception for which
        /// check returns true. Each SQL error is handed to check as a new plain Exception holding
        /// that error's text, so a type test never matches it. Null entries are skipped, and empty
        /// or all-null input returns false.
        /// </summary>
        public static bool AnyInStack(Func<Exception, bool> check, params Exception[] exs)
        {

            Func<Exception[], bool> addMessage = null;
            addMessage = list =>
            {
                foreach (var ex in list.Where(i => i != null))
                {

                    if (ex is SqlException)
                    {
                        if (addMessage((ex as SqlException).Errors.Cast<SqlError>().Select(ii => new Exception(ii.ToString())).ToArray()))
                            return true;
                    }
                    if (ex is AggregateException)
                    {
                        if (addMessage((ex as AggregateException).InnerExceptions.ToArray()))
                            return true;
                    }
                    if (check(ex))
                        return true;
                    if (addMessage(new[] { ex.InnerException }))
                        return true;
                }
                return false;
            };
            return addMessage(exs);
        }

    }


}

namespace SOLDERA.Common.API
{
    /// <summary>
    /// Start returns the session id that Input, Output and PopulateProgress take as apiSessionId,
    /// so Start comes before those calls for the same task.
    /// </summary>
    public interface IAPITaskBussiness
    {
        /// <summary>
        /// 初始化
        /// </summary>
        void Init(IBussinessService bussinessService);
        /// <summary>
        /// 测试数据源是否正常工作，如platform,hadoop集群等
        /// </summary>
        string TestConnection(APITaskDTO apiTaskDTO);
        /// <summary>
        /// 启动与hadoop集群的交互进程
        /// </summary>
        /// <returns>交互sessionId</returns>
        int Start(APITaskDTO apiTaskDTO);

        /// <summary>
        /// 读取数据源，并写入hadoop
        /// </summary>
        /// <param name="apiSessionId">与hadoop的交互session</param>
        /// <param name="apiTaskDTO">数据源信息</param>
        /// <returns>输出可读信息，null表示执行成功</returns>
        string Input(int apiSessionId, APITaskDTO apiTaskDTO);

        /// <summary>
        /// 从HDFS读取数据源并输出到地境目标中
        /// </summary>
        /// <param name="apiSessionId">与hadoop的交互session</param>
        /// <param name="apiTaskDTO">输出的目标配置</param>
        void Output(int apiSessionId, APITaskDTO apiTaskDTO);

        /// <summary>
        /// 获取任务进度
        /// </summary>
        /// <returns>1,正在运行，2出错，null成功结束</returns>
        string PopulateProgress(int apiSessionId, APITaskDTO apiTaskDTO);

        /// <summary>
        /// 创建任务数据源
        /// </summary>
        DataSourceAPI CreateDataSourceAPI(SOLDERA.Common.API.APIStack.DataSourceConfig dataSourceConfig);

    }

    /// <summary>
    /// 主功能提供者
    /// </summary>
    public interface IBussinessService
    {
        /// <summary>
        /// 获取默认工作目录
        /// </summary>
        string GetDefaultWorkFolder();
        /// <summary>
        /// 获取动态资源
        /// </summary>
        string GetResource(string resourceKey);
        /// <summary>
        /// 当文件只读时，尝试转移文件到可读的地方
        /// </summary>
        string TrySharedPath(string filePath, string userName, string userPwd);

        /// <summary>
        /// 当文件只读时，尝试转移文件到可读的地方
        /// </summary>
        string TrySharedFolder(string folderPath, string userName, string userPwd);

        /// <summary>
        /// 通过processId查询inventoryId
        /// </summary>
        int GetInventoryIdByProcessId(int processId);

        /// <summary>
        /// 通过processId查询TaskId
        /// </summary>
        int GetTaskIdByProcessId(int processId);

        WebProxy GetCustomProxy(string uri);
    }
}
