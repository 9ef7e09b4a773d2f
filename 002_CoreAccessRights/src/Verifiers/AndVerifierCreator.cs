/*
 * Builds an AndVerifier from nested verifier elements, each built through VerifierFactory, so
 * children may themselves be composites.
 */
using System.Collections;
using Core.AccessRights.Tools;
using Core.Configuration;
using System.Xml;

namespace Core.AccessRights.Verifiers
{
    internal class AndVerifierCreator : IVerifierCreator
    {
        public IAccessVerifier Create(Node node)
        {
            ArrayList list = new ArrayList();
            foreach (Node n in node.Nodes(XmlTools.VERIFIER_NODE))
            {
                list.Add(VerifierFactory.Instance.CreateVerifier(n));
            }
            return new AndVerifier((IAccessVerifier[]) list.ToArray(typeof (IAccessVerifier)));
        }

        public IAccessVerifier Create(XmlReader reader)
        {
            ArrayList list = new ArrayList();
			if (!reader.IsEmptyElement)
			{
				// CreateVerifier consumes each nested child through its own end tag, so the first
				// verifier end tag seen here belongs to this element. An empty element has no end
				// tag and skips the loop.
				while (reader.Read())
				{
					if (XmlTools.IsEndElement(reader, XmlTools.VERIFIER_NODE))
						break;
					else if (reader.NodeType == XmlNodeType.Element && reader.Name == XmlTools.VERIFIER_NODE)
						list.Add(VerifierFactory.Instance.CreateVerifier(reader));
				}
			}
            return new AndVerifier((IAccessVerifier[])list.ToArray(typeof(IAccessVerifier)));
        }
    }
}
