/*
 * Holds an exception input path and a list of exception input entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO {
    public class APIExtensionsDTO
    {
        public string PathInputException { get; set; }
        public IList<string> CollInputException { get; set; }                        
    }
}
