namespace soldera.Extractor.Util
{
    /// <summary>
    /// Process exit codes: zero means success, nonzero separates bad arguments from failure.
    /// </summary>
    public class ExitCode
    {
        /// <summary>
        /// DAC离线发现成功
        /// </summary>
        public const int RETURN_SUCCECD = 0;

        /// <summary>
        /// 启动DAC离线发现程序失败
        /// 参数错误
        /// </summary>
        public const int E_INVALIDARGS = 1;
        /// <summary>
        /// DAC离线发现失败
        /// </summary>
        public const int E_FAIL = 2;
    }
}
