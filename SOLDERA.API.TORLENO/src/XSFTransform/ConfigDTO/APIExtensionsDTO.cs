/*
 * Carries an XSF exception path and a list of XSF exception entries.
 */
using System.Collections.Generic;

namespace SOLDERA.API.TORLENO.XSFTransform.ConfigDTO
{
    public class APIExtensionsDTO {
        public string PathXSFException { get; set; }
        public IList<string> CollXSFException { get; set; }
    }
}
