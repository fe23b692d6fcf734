/*
 * Per-session progress relay built on two static maps keyed by integer session id: one holds the
 * MessageQueue registered for a session, the other holds that session's buffered messages. On the
 * producing side, AttachProgress registers this instance and evicts other idle sessions. It then
 * buffers the message, either adding it or skipping it, and logs interactive messages, thinning
 * out repeats. PullProgress drains a session's buffer into one JSON array. ReadProgress polls such
 * a puller every ten seconds, forwards changed texts to a callback, and stops at an end-of-message
 * marker or once the shared exception list is non-empty. When both maps are locked, _msgSessions
 * is always taken before _queueInstances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLDERA.Common.API.ConfigItem;
using SOLDERALog;
using Newtonsoft.Json;

namespace SOLDERA.Common.API
{
    /// <summary>
    /// 所有 不携带返回数据的 交互信息： 只做进程推送（进度消息，断点续传，报错信息），API执行的结果通过 Stream 集中处理 (流式的结果集处理，大数据中间品可吞吐处理)
    /// </summary>
    public class MessageQueue
    {
        /// <summary>
        /// Per-session state, shared by every MessageQueue instance through _msgSessions;
        /// MessageSet doubles as the lock object for its own contents.
        /// </summary>
        private class MsgSession
        {
            /// <summary>
            /// Stays default(DateTime) until the first AttachProgress for the session, so a session
            /// created only by PullProgress is evicted at the next AttachProgress for another id.
            /// </summary>
            public DateTime LastActiveTime { get; set; }
            public List<ProgressMsg> MessageSet { get; set; }

            /// <summary>
            /// The last message actually added to MessageSet; a skipped message does not replace
            /// it, so repeat detection compares against the last buffered text.
            /// </summary>
            public ProgressMsg LastMessage { get; set; }
            /// <summary>
            /// 持续进入 同一 方法，重复消息 count 值
            /// </summary>
            public int LastRepeatMsgEnterCount { get; set; }
            /// <summary>
            /// 上一次重复消息执行 log 的时间
            /// </summary>
            public DateTime LastRepeatMsgLogTime { get; set; }


            public MsgSession()
            {
                MessageSet = new List<ProgressMsg>();
            }

        }

        /// <summary>
        /// Lets a server-side caller find the instance that last attached progress for a session;
        /// entries are overwritten by InitSession and removed when their session times out.
        /// </summary>
        private static readonly Dictionary<int, MessageQueue> _queueInstances = new Dictionary<int, MessageQueue>();

        /// <summary>
        /// Last id handed out by FactorNextTaskId; 0 means none yet, so the first id is 1.
        /// </summary>
        private static int _apiTaskIdCounter = 0;
        private static object _apiTaskIdCounterMoniter = new object();

        /// <summary>
        /// Buffered messages per session, filled by AttachProgress and drained by PullProgress.
        /// </summary>
        private static readonly Dictionary<int, MsgSession> _msgSessions = new Dictionary<int, MsgSession>();

        /// <summary>
        /// 给 http server 端单用的方法，或者 当前 instance 对象的 MessageQueue 不是有效 的实例( 在 GetProgress 的 http server端内部执行)
        /// 根据 sessionid 获取到 client 端的同一 MessageQueue 实例对象
        /// </summary>
        /// <param name="apiSessionId"></param>
        /// <returns></returns>
        public static MessageQueue GetInstance(int apiSessionId)
        {
            lock (_queueInstances)
            {
                return _queueInstances.ContainsKey(apiSessionId) ? _queueInstances[apiSessionId] : null;
            }
        }

        /// <summary>
        /// Never null after construction; a missing config is replaced by a default ConfigBase.
        /// </summary>
        private ConfigBase config;
        private readonly Func<IBDNALog> log;

        /// <summary>
        /// ReadProgress 方法中，上一次显示的 progress 数据
        /// </summary>
        private string readLastRetreiveMsg;
        /// <summary>
        /// Guards readLastRetreiveMsg, which spans poll rounds, so a text repeated across two pulls
        /// is still recognized as a repeat.
        /// </summary>
        private readonly object readLastRetreiveMsgLock = new object();

        public MessageQueue(ConfigBase config, Func<IBDNALog> log)
        {
            this.config = config ?? new ConfigBase();
            // The log factory is invoked once here; the stored delegate always returns this same
            // prefixed wrapper.
            var _log = new APILog(log()) { PrintLogName = "[MessageQueue] " };
            this.log = () => _log;
        }

        /// <summary>
        /// 收集消息并清空本地缓存
        /// http server 端的代码只读消息队列，为的代码都 posting 消息
        /// client 端 通过 http client 从 http server 读取消息
        /// </summary>
        /// <returns></returns>
        public string PullProgress(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            MsgSession session = null;
            // Get-or-create under the map lock, so pulling an unknown id yields an empty array
            // instead of failing.
            lock (_msgSessions)
            {
                if (!_msgSessions.ContainsKey(apiSessionId))
                {
                    _msgSessions[apiSessionId] = new MsgSession();
                }
                session = _msgSessions[apiSessionId];
            }

            ProgressMsg[] msgArray;
            // Copy and clear happen under one lock, so a message attached concurrently lands
            // either in this batch or the next, never in both or neither.
            lock (session.MessageSet)
            {
                msgArray = session.MessageSet.ToArray();
                session.MessageSet.Clear();
            }

            // The result is always a JSON array, "[]" when nothing is pending, which ReadProgress
            // deserializes back into ProgressMsg[].
            return JsonConvert.SerializeObject(msgArray);
        }

        /// <summary>
        /// 读取 并处理 进度 【远端调用： http server端】
        /// </summary>
        /// <param name="pull"></param>
        /// <param name="read"></param>
        /// <param name="exceptions"></param>
        public void ReadProgress(Func<string> pull, Action<string, DateTime> read, List<Exception> exceptions)
        {
            var isTerminated = false;
            while (true)
            {
                // The sleep comes first, so the first pull happens ten seconds after the call and
                // every exit waits out one more interval.
                Thread.Sleep(TimeSpan.FromSeconds(10));

                // A non-empty exception list, filled by other code sharing it, stops polling
                // without reading pending messages.
                lock (exceptions)
                {
                    if (exceptions.Count > 0)
                        break;
                }

                // Set when an end-of-message record was seen in the previous round; the loop exits
                // only after the following sleep.
                if (isTerminated)
                    break;

                ProgressMsg[] msgArray = JsonConvert.DeserializeObject<ProgressMsg[]>(pull());

                for (int i = 0; i < msgArray.Length; i++)
                {
                    var msg = msgArray[i];

                    lock (readLastRetreiveMsgLock)
                    {
                        // Only a text different from the previous one is forwarded. For example,
                        // pulls of A, A, B deliver "A ..." and "B ..." and log the second A as
                        // skipped.
                        if (this.readLastRetreiveMsg != msg.ProgressMessage)
                        {
                            this.readLastRetreiveMsg = msg.ProgressMessage;

                            // An end marker is logged but never passed to the read callback.
                            if (!msg.IsEndOfMessage)
                            {
                                read(msg.ProgressMessage + " ...", msg.RecordTime);

                                // 跨服务器传各，各项服务器的时间不可能同步，进度 log 更重要的是顺序，另外的同步时间项需要的话，看 记录跨服务器的时间日志
                                this.log().Debug(
                                    "Progress message query read inserted [" + msg.RecordTime + "]. " +
                                    msg.ProgressMessage);
                            }
                            else
                            {
                                this.log().Debug("Progress message query read EndOfMessage [" + msg.RecordTime + "]. ");
                            }
                        }
                        else
                        {
                            this.log().Debug(
                                "Progress message query read skipped [" + msg.RecordTime + "]. " + msg.ProgressMessage);
                        }
                    }

                    // Termination is checked after the dedup step, so an end marker stops reading
                    // even when its text matched the previous message; later messages in the same
                    // batch are dropped.
                    if (msg.IsEndOfMessage)
                    {
                        isTerminated = true;
                        break;
                    }
                }
            }
        }

        public static int FactorNextTaskId()
        {
            lock (_apiTaskIdCounterMoniter)
            {
                // The counter resets only once it equals int.MaxValue, so ids run 1 to 2147483647
                // and then restart at 1; 0 and negatives are never returned.
                if (int.MaxValue - 1 < _apiTaskIdCounter)
                {
                    _apiTaskIdCounter = 0;
                }
                return ++_apiTaskIdCounter;
            }
        }

        public void AttachProgress(int apiSessionId, ProgressMsg progress)
        {
            // The passed ProgressMsg is modified in place and then buffered by reference, so
            // callers should not reuse the object.
            progress.SessionId = apiSessionId.ToString();
            // For example, LoggerLevel "WARN" with text "copy" becomes "WARN copy". Repeat
            // detection below compares these prefixed texts.
            progress.ProgressMessage = (string.IsNullOrEmpty(progress.LoggerLevel) ? "" : (progress.LoggerLevel + " "))
                + progress.ProgressMessage;

            var sessionConfig = config.SessionConfig;
            var retryHandling = config.RetryHandling;
            // InitSession never evicts apiSessionId itself, so the get-or-create below always
            // finds or creates this session's entry.
            InitSession(apiSessionId, sessionConfig);

            // 添加消息
            MsgSession session = null;
            lock (_msgSessions)
            {
                if (!_msgSessions.ContainsKey(apiSessionId))
                {
                    _msgSessions[apiSessionId] = new MsgSession();
                }
                session = _msgSessions[apiSessionId];
            }

            // Captured before doAttachFn replaces LastMessage, so the checks below see the message
            // that came before this one.
            ProgressMsg preMsgRec = session.LastMessage;
            Action doAttachFn = () =>
            {
                lock (session.MessageSet)
                {
                    session.MessageSet.Add(progress);
                }
                session.LastMessage = progress;
                this.log().Debug("message added.\r\n" + Log.SecureMessage(progress));
            };

            // 添加消息 - 过滤 | 添加 判断
            if (progress.IsPostAlternativeProgress)
            {
                // An alternative message is dropped only when the last buffered message was
                // interactive; otherwise it is added like any other.
                if (preMsgRec != null && preMsgRec.IsInteractProgress)
                {
                    this.log().Debug("message add skiped.\r\n" + Log.SecureMessage(progress));
                }
                else
                {
                    doAttachFn();
                }
            }
            else
            {
                doAttachFn();
            }

            // log 打印输出
            if (progress.IsInteractProgress)
            {
                // Consecutive identical interactive texts are routed to the throttled repeat
                // logger instead of being logged in full each time.
                if (preMsgRec != null && preMsgRec.ProgressMessage == progress.ProgressMessage)
                {
                    PrintRepeatLogs(progress, retryHandling, session);
                }
                else
                {
                    this.log().Info("[new...] " + progress.ProgressMessage);
                    // A new text restarts the repeat cycle and its timer, so the first repeat-log
                    // tick comes one RepeatLogTimeSpan after this message.
                    session.LastRepeatMsgEnterCount = 0;
                    session.LastRepeatMsgLogTime = DateTime.Now;
                }
            }

            session.LastActiveTime = DateTime.Now;
        }

        /// <summary>
        /// Logs at most once per RepeatLogTimeSpan. Each such tick increments the count, and the
        /// full text is printed only when the count has reached 30. Starting from 0, ticks 1 to 30
        /// print "[repeat] ..." and tick 31 prints the text and resets to 0.
        /// </summary>
        private void PrintRepeatLogs(ProgressMsg progress, RetryHandling retryHandling, MsgSession session)
        {
            bool isNeedPrint = false;
            if (DateTime.Now - session.LastRepeatMsgLogTime >= retryHandling.RepeatLogTimeSpan)
            {
                isNeedPrint = true;
                session.LastRepeatMsgLogTime = DateTime.Now;
            }

            if (isNeedPrint)
            {
                bool printMessage = false;
                const int skipRepeatMessageLogPrintIntervalCount = 30;
                if (session.LastRepeatMsgEnterCount >= skipRepeatMessageLogPrintIntervalCount)
                {
                    session.LastRepeatMsgEnterCount = 0;
                    printMessage = true;
                }// 为了保证 log 结果的呈现，重复消息的打印 不能表太频繁，
                else
                {
                    session.LastRepeatMsgEnterCount++;
                }

                if (printMessage)
                {
                    this.log().Info("[repeat] " + progress.ProgressMessage);
                }
                else
                {
                    this.log().Info("[repeat] ...");
                }
            }
        }

        private void InitSession(int apiSessionId, SessionConfig sessionConfig)
        {
            var lastActiveTime = DateTime.Now;
            // The whole eviction pass runs under the sessions lock, and the nested instance lock
            // keeps the required lock order.
            lock (_msgSessions)
            {
                lock (_queueInstances)
                {
                    _queueInstances[apiSessionId] = this;
                }
                // Keys are copied to an array because removing entries while enumerating the
                // Dictionary itself would throw.
                int[] queueSessionIds = _msgSessions.Keys.ToArray();
                foreach (int sessionId in queueSessionIds)
                {
                    if (sessionId != apiSessionId)
                    {
                        var session = _msgSessions[sessionId];
                        // A session idle longer than SessionTimeout, measured against the time
                        // taken at entry, is removed from both maps.
                        if ((lastActiveTime - session.LastActiveTime) > sessionConfig.SessionTimeout)
                        {
                            _msgSessions.Remove(sessionId);
                            lock (_queueInstances)
                            {
                                if (_queueInstances.ContainsKey(sessionId))
                                    _queueInstances.Remove(sessionId);
                            }
                        }
                    }
                }
            }
        }
    }
}
