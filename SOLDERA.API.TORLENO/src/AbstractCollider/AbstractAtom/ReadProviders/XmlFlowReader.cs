/*
 * Adapts a System.Xml XmlReader to IAtomFlowReader. Each Forward moves one XML node, the node type
 * is turned into an AtomScopes integer, and names, values and attributes come straight from the
 * XmlReader. It also remembers whether input ended, exposed as IsExtrusion, and stores one
 * injected object as its Drivee.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SOLDERA.API.TORLENO.StatementUp;

namespace SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders
{
    public class XmlFlowReader
        : IAtomFlowReader
        , IExtrusable
        , IDriver
        , IDriverInject
    {
        private bool isEndOfFile;
        private object drivee;

        private XmlReader xmlReader;

        public XmlFlowReader(XmlReader xmlReader)
        {
            this.xmlReader = xmlReader;
        }

        public bool Forward()
        {
            // If Read throws, end of input is still recorded before the exception propagates, so
            // IsExtrusion reports true afterwards.
            try
            { isEndOfFile = !xmlReader.Read(); }
            catch
            {
                isEndOfFile = true;
                throw;
            }

            return !isEndOfFile;
        }


        /// <summary>
        /// Node types the map lacks, such as whitespace or an XML declaration, are reported as 0.
        /// </summary>
        public int AtomScope
        {
            get
            {
                if (ScopesValueMap.ContainsKey(xmlReader.NodeType))
                    return ScopesValueMap[xmlReader.NodeType];

                return 0;
            }
        }

        public static readonly IDictionary<XmlNodeType, int> ScopesValueMap = new Dictionary<XmlNodeType, int>()
        {
            { XmlNodeType.Element, (int)AtomScopes.Element },
            { XmlNodeType.Attribute, (int)AtomScopes.Attribute },
            { XmlNodeType.Text, (int)AtomScopes.ScopeText },
            { XmlNodeType.Comment, (int)AtomScopes.Comment },

            { XmlNodeType.EndElement, (int)AtomScopes.EndElement }
        };

        public string ScopeName
        { get { return xmlReader.Name; } }

        public string ScopeValue
        { get { return xmlReader.Value; } }

        public int AttributeCount
        { get { return xmlReader.AttributeCount; } }

        public void MoveToAttribute(int index)
        { xmlReader.MoveToAttribute(index); }

        public bool IsEmptyScope
        { get { return xmlReader.IsEmptyElement; } }

        /// <summary>
        /// MoveToElement returns from an attribute to its owning element, so IsEmptyScope and
        /// ScopeName describe the element again.
        /// </summary>
        public void EscapeScope()
        { xmlReader.MoveToElement(); }

        public void Dispose()
        { xmlReader.Close(); }




        object IDriver.Drivee
        { get { return drivee; } }

        void IDriverInject.Inject(object drivee)
        { this.drivee = drivee; }

        bool IExtrusable.IsExtrusion
        { get { return isEndOfFile; } }
    }
}
