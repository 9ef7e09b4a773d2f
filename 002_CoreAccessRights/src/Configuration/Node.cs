using System.Collections.Generic;
using System.Xml;

namespace Core.Configuration
{
    /// <summary>
    /// A configuration node over an XML element: its child elements and its attributes.
    /// </summary>
    public class Node
    {
        protected readonly XmlNode xmlNode;

        public Node(XmlNode xmlNode)
        {
            this.xmlNode = xmlNode;
        }

        /// <summary>
        /// The first child element with the name, or null.
        /// </summary>
        public Node this[string name]
        {
            get
            {
                XmlElement child = xmlNode[name];
                return child == null ? null : new ValueNode(child);
            }
        }

        /// <summary>
        /// The child elements with the name, in document order.
        /// </summary>
        public IEnumerable<Node> Nodes(string name)
        {
            foreach (XmlNode child in xmlNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                {
                    yield return new ValueNode(child);
                }
            }
        }

        /// <summary>
        /// The attribute with the name, or null.
        /// </summary>
        public ValueNode Attribute(string name)
        {
            XmlAttribute attribute = xmlNode.Attributes == null ? null : xmlNode.Attributes[name];
            return attribute == null ? null : new ValueNode(attribute);
        }
    }
}
