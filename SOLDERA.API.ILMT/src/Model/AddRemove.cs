/*
 * Holds one installed-program entry for a ResourceID: name, publisher, version and install date,
 * all kept as strings.
 */
using System;

namespace SOLDERA.API.ILMT.Model
{
    class AddRemove
    {
        public string ResourceID { get; set; }
        public string DisplayName { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string InstallDate { get; set; }

    }
}
