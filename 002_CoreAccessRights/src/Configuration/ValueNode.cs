using System.Xml;

namespace Core.Configuration
{
    /// <summary>
    /// A node that has a text value: an element's inner text or an attribute's value.
    /// </summary>
    public class ValueNode : Node
    {
        public ValueNode(XmlNode xmlNode) : base(xmlNode)
        {
        }

        public string GetString()
        {
            return xmlNode.InnerText;
        }
    }
}
