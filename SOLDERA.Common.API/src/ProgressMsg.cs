using System;
using System.Security.AccessControl;

namespace SOLDERA.Common.API
{
    /// <summary>
    /// 可以带 反馈的 交互信息： 进度消息，断点续传，报错信息
    /// </summary>
    public class ProgressMsg
    {
        /// <summary>
        /// When true the message only marks the end of the stream; ReadProgress stops on it and
        /// never passes its text to the reader.
        /// </summary>
        public bool IsEndOfMessage { get; set; }

        /// <summary>
        /// 消息处理过程产生的交互消息是否要向客户端呈报
        /// </summary>
        public bool IsInteractProgress { get; set; }

        /// <summary>
        /// 是否可替代消息，当同时有 进度条 消息时，该条是否需要进入 消息队列，有进度时，可与 进度消息 不同步
        /// </summary>
        public bool IsPostAlternativeProgress { get; set; }

        /// <summary>
        /// api 会话标识, new 类型
        /// </summary>
        public string SessionId { get; set; }

        public DateTime RecordTime { get; set; }
        public string ProgressMessage { get; set; }
        public string LoggerLevel { get; set; }

        public ProgressMsg()
        {
            // Set from the local clock of the machine that creates the message, so times from
            // different servers may not line up.
            this.RecordTime = DateTime.Now;
        }
    }
}
