/*
 * Machine row of the ILMT model with all-string fields; Active starts as "1" and Obsolete as "0",
 * so a row that sets neither counts as active and not obsolete.
 */
using System;

namespace SOLDERA.API.ILMT.Model
{
    public class System
    {
        public string ResourceID { get; set; }
        public string AD_Site { get; set; }
        public string User_Domain { get; set; }
        public string User_Name { get; set; }
        public string Name { get; set; }
        public string Domain { get; set; }
        private string active = "1";
        public string Active { get { return active; } set { active = value; } }
        private string obsolete = "0";
        public string Obsolete { get { return obsolete; } set { obsolete = value; } }
    }
}
