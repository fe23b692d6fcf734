/*
 * Holds the settings for one password lookup as a read-only value: the constructor checks them
 * once and the properties only return the stored fields, so no setter can later bypass that check.
 */
using System;

namespace TellaRoLib
{
    public struct TellaRoConfig
    {
        private string safe;
        private string userName;
        private string credFile;
        private string appID;
        private string folder;

        public TellaRoConfig(string safe, string userName, string credFile, string appID, string folder)
        {
            // Only safe and userName are required; credFile, appID and folder are stored as given,
            // even null or empty.
            if (string.IsNullOrEmpty(safe) || string.IsNullOrEmpty(userName))
            {
                throw new Exception("Error: Empty TellaRo init value...");
            }

            this.safe = safe;
            this.userName = userName;
            this.credFile = credFile;
            this.appID = appID;
            this.folder = folder;
        }

        public string Safe { get { return this.safe; } }
        public string UserName { get { return this.userName;} }
        public string CredFile { get { return this.credFile;} }
        public string AppID { get { return this.appID;} }
        public string Folder { get { return this.folder;} }
    }
}
