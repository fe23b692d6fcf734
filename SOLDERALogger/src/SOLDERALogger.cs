namespace SOLDERALog
{
    /// <summary>
    /// The program's shared loggers: DEFAULT for the jobs, SETUP for set-up and system calls.
    /// </summary>
    public static class SOLDERALogger
    {
        public static readonly Logger DEFAULT = new Logger("Extractor");

        public static readonly Logger SETUP = new Logger("Setup");
    }
}
