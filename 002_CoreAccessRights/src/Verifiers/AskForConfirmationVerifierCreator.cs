/*
 * Builds an AskForConfirmationVerifier; the reader path skips the verifier element's content up to
 * its end tag, which an empty element lacks.
 */
using Core.Configuration;
using System.Xml;
using Core.AccessRights.Tools;

namespace Core.AccessRights.Verifiers
{
    /// POST: fabryka tworzy obiekt AskForConfirmationVerifier
    class AskForConfirmationVerifierCreator : IVerifierCreator
    {
        /// <summary>
        /// The Node path ignores the node's content.
        /// </summary>
        public IAccessVerifier Create(Node node)
        {
            return new AskForConfirmationVerifier();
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

        	return new AskForConfirmationVerifier();
        }
    }
}
