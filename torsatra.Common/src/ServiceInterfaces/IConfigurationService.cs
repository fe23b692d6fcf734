namespace torsatra.Common.ServiceInterfaces
{
    /// <summary>
    /// Configuration lookups a task needs from its host program.
    /// </summary>
    public interface IConfigurationService
    {
        string GetDefaultWorkFolder();
        string GetResource(string resourceKey);
        /// <summary>
        /// "" when the folder can be reached with the credentials, otherwise the reason.
        /// </summary>
        string TrySharedFolder(string folderPath, string userName, string userPwd);
    }
}
