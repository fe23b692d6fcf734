/*
 * Adapts an XmlReader to IAtomFlowReader. Forward advances one node, AtomScope turns the node type
 * into a fixed number, and the name, value and attribute members pass straight through to the
 * reader. A read failure or the end of the stream sets a flag that is exposed as
 * IExtrusable.IsExtrusion, while the drivee is an opaque object stored through IDriverInject and
 * returned unchanged.
 */
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using System;
using System.Collections.Generic;
using System.Xml;

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom.ReadProviders
{
    /// <summary>
    /// 真正的通过 XmlReader 读取 Xml 文档
    /// </summary>
    public class XmlFlowReader : IAtomFlowReader, IExtrusable, IDriver, IDriverInject
    {
        /// <summary>
        /// XmlNodeType 到 atom scope 值的映射，未列出的节点类型为 0
        /// </summary>
        private static readonly IDictionary<XmlNodeType, int> ScopeTypeIndexMap = new Dictionary<XmlNodeType, int>() 
        {
            { XmlNodeType.Element, 1 }, 
            { XmlNodeType.Attribute, 2 },
            { XmlNodeType.Text, 3 }, 
            { XmlNodeType.Comment, 8 },
            { XmlNodeType.EndElement, 15 },
        };

        /// <summary>
        /// 是否已读到流末尾或读取出错，通过 IExtrusable.IsExtrusion 对外提供
        /// </summary>
        private bool isEndOfFile;
        /// <summary>
        /// Opaque object stored by Inject and handed back by Drivee; this class never reads it.
        /// </summary>
        private object drivee;

        private XmlReader xmlReader;
        public XmlFlowReader(XmlReader xmlReader)
        {
            this.xmlReader = xmlReader;
        }

        public bool Forward()
        {
            try
            {
                // XmlReader.Read returns false at the end of input, so isEndOfFile becomes true
                // exactly when Forward returns false.
                this.isEndOfFile = !xmlReader.Read();
            }
            catch
            {
                // The flag is set before rethrowing, so callers that catch the error still see
                // IsExtrusion as true.
                this.isEndOfFile = true;
                throw;
            }

            return !this.isEndOfFile;
        }

        public int AtomScope
        {
            get
            {
                // For "<a x='1'>t</a>", Read visits Element 1, Text 3 and EndElement 15, and
                // MoveToAttribute yields 2; node types absent from the map, such as whitespace or
                // CDATA, give 0.
                if (ScopeTypeIndexMap.ContainsKey(xmlReader.NodeType))
                {
                    return ScopeTypeIndexMap[xmlReader.NodeType];
                }
                return 0;
            }
        }

        public string ScopeName
        {
            get { return xmlReader.Name; }
        }

        public string ScopeValue
        {
            get
            {
                try
                {
                    return xmlReader.Value;
                }
                catch
                {
                    // A failure while reading a value also marks the stream as ended before the
                    // exception propagates.
                    this.isEndOfFile = true;
                    throw;
                }

            }
        }

        public int AttributeCount
        {
            get { return xmlReader.AttributeCount; }
        }

        public void MoveToAttribute(int index)
        {
            xmlReader.MoveToAttribute(index);
        }

        public bool IsEmptyScope
        {
            // True only for self-closing elements such as "<a/>", which produce no EndElement
            // node.
            get { return xmlReader.IsEmptyElement; }
        }

        public void EscapeScope()
        {
            // Returns from an attribute reached by MoveToAttribute to its owning element, so the
            // next Forward continues from the element.
            xmlReader.MoveToElement();
        }
 
        public void Dispose()
        {
            // Closes the wrapped XmlReader.
            xmlReader.Close();
        }

        /// <summary>
        /// IDriver.Drivee
        /// </summary>
        object IDriver.Drivee
        {
            get { return this.drivee; }
        }

        /// <summary>
        /// IDriverInject.Inject(object drivee)
        /// </summary>
        void IDriverInject.Inject(object drivee) { this.drivee = drivee; }

        bool IExtrusable.IsExtrusion
        {
            get { return this.isEndOfFile; }
        }
  
    }
}
