/*
 * Builds an AllowVerifier; the reader path first skips everything up to the verifier's end tag, so
 * the caller resumes after this element.
 */
using Core.Configuration;
using System.Xml;
using Core.AccessRights.Tools;

namespace Core.AccessRights.Verifiers
{
    internal class AllowVerifierCreator : IVerifierCreator
    {
        public IAccessVerifier Create(Node node)
        {
            return new AllowVerifier();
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

        	return new AllowVerifier();
        }
    }
}
