/*
 * Serializable holder for one document config element, pre-created so it stays non-null when the
 * XML omits it.
 */
using System;
using System.Xml.Serialization;

namespace SOLDERA.Common.API.StreamAdapter.AdapterTransform.ConfigDTO
{
    [Serializable]
    public class AdapterTransformConfig
    {
        [XmlElement]
        public DocAdapterTransformConfig DocumentConfig = new DocAdapterTransformConfig();
    }
}
