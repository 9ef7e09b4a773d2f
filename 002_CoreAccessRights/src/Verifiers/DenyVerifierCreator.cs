/*
 * Builds a DenyVerifier; the reader path discards the verifier element's content through its end
 * tag, so parsing resumes after it.
 */
using Core.Configuration;
using System.Xml;
using Core.AccessRights.Tools;

namespace Core.AccessRights.Verifiers
{
    internal class DenyVerifierCreator : IVerifierCreator
    {
        public IAccessVerifier Create(Node node)
        {
            return new DenyVerifier();
        }

        public IAccessVerifier Create(XmlReader reader)
        {
			if (!reader.IsEmptyElement)
			{
				do
				{
					reader.Read();
				}
				while (!XmlTools.IsEndElement(reader, XmlTools.VERIFIER_NODE));
			}

        	return new DenyVerifier();
        }
    }
}
