/*
 * Treats "1", "TRUE", "T", "YES", "Y" and "OK" in any case as true. Any other integer is true when
 * it is nonzero; null and all other text are false.
 */
using System;
using System.Windows.Forms;
using soldera.Extractor.DAO;
using soldera.Extractor.DBType;
using soldera.Normalize.Encryption.Common;
using torsatra.Common.Configuration;
using torsatra.Common.DTO.Jober.Config;
using SOLDERA.Package;

namespace soldera.Extractor.Util
{
    public static class DatabaseUtil
    {
        public static bool GetBool(string s)
        {
            if(s != null)
            {
                var s1 = s.ToUpper();
                if ("1".Equals(s1)) return true;
                if ("TRUE".Equals(s1)) return true;
                if ("T".Equals(s1)) return true;
                if ("YES".Equals(s1)) return true;
                if ("Y".Equals(s1)) return true;
                if ("OK".Equals(s1)) return true;
                int i;
                // int.TryParse accepts surrounding whitespace and a sign. So "-5" and " 2" are
                // true, while "0" and "00" are false.
                if (int.TryParse(s, out i))
                    return !(i==0);
            }
            return false;
        }
    }
}
