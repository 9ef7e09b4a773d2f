/*
 * Builds an OrVerifier from nested verifier elements, each built through VerifierFactory, so
 * children may be composites too.
 */
using System.Collections;
using Core.AccessRights.Tools;
using Core.Configuration;
using System.Xml;

namespace Core.AccessRights.Verifiers
{
    internal class OrVerifierCreator : IVerifierCreator
    {
        public IAccessVerifier Create(Node node)
        {
            ArrayList list = new ArrayList();
            foreach (Node n in node.Nodes(XmlTools.VERIFIER_NODE))
            {
                list.Add(VerifierFactory.Instance.CreateVerifier(n));
            }
            return new OrVerifier((IAccessVerifier[]) list.ToArray(typeof (IAccessVerifier)));
        }

        public IAccessVerifier Create(XmlReader reader)
        {
            // An empty element gives an OrVerifier with no children, which grants every right.
            ArrayList list = new ArrayList();
			if (!reader.IsEmptyElement)
			{
				// CreateVerifier consumes each nested child through its own end tag, so the first
				// verifier end tag met here closes this element.
				while (reader.Read())
				{
					if (XmlTools.IsEndElement(reader, XmlTools.VERIFIER_NODE))
						break;
					else if (reader.NodeType == XmlNodeType.Element && reader.Name == XmlTools.VERIFIER_NODE)
						list.Add(VerifierFactory.Instance.CreateVerifier(reader));
				}
			}
            return new OrVerifier((IAccessVerifier[])list.ToArray(typeof(IAccessVerifier)));
        }
    }
}
