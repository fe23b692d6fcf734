/*
 * Holds the data passed to XML modification operations. An operand pairs a record element with an
 * expression map and with source-level and cluster-level status dictionaries. An operator pairs a
 * reader accessor with a writer accessor.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;

using SOLDERA.Common.API.StreamAdapter.StatementUp;

namespace SOLDERA.Common.API.StreamAdapter.XmlModification
{
    //
    // operations part:
    //
    public class AdapterOperand
    {
        public RecordElement RecordElement;
        public IDictionary<string, string> ExpressionMap;
        public IDictionary<string, object> SourceStatus;
        public IDictionary<string, object> ClusterStatus;

        /// <summary>
        /// Copies only references, so the clone shares its record element and all three
        /// dictionaries with the original.
        /// </summary>
        public AdapterOperand Clone()
        {
            return new AdapterOperand { RecordElement = this.RecordElement, ExpressionMap = ExpressionMap, SourceStatus = SourceStatus, ClusterStatus = ClusterStatus };
        }
    }


    public class AdapterOperator
    {
        public SourceAccessor<XmlReader, string> Reader;
        public SourceAccessor<XmlWriter, string> Writer;
    }
}
