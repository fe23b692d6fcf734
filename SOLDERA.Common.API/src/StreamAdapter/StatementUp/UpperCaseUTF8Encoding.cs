using System.Text;

namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    /// <summary>
    /// UTF-8 (no byte order mark) that names itself "UTF-8" in upper case, so XML writers put
    /// encoding="UTF-8" in the declaration.
    /// </summary>
    public class UpperCaseUTF8Encoding : UTF8Encoding
    {
        public static readonly UpperCaseUTF8Encoding UpperCaseUTF8 = new UpperCaseUTF8Encoding();

        public override string WebName
        {
            get { return base.WebName.ToUpper(); }
        }
    }
}
