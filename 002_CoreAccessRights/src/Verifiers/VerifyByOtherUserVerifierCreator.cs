/*
 * Creates VerifyByOtherUserVerifier, which needs no configuration; the reader form only skips the
 * Verifier element's content.
 */
using System.Xml;
using Core.AccessRights.Tools;
using Core.Configuration;

namespace Core.AccessRights.Verifiers
{
  internal class VerifyByOtherUserVerifierCreator : IVerifierCreator
  {
    public IAccessVerifier Create(Node node)
    {
      return new VerifyByOtherUserVerifier();
    }

    public IAccessVerifier Create(XmlReader reader)
    {
      if (!reader.IsEmptyElement)
      {
        // Reading stops positioned on the closing Verifier tag.
        do
        {
          reader.Read();
        } while (!XmlTools.IsEndElement(reader, XmlTools.VERIFIER_NODE));
      }
      return new VerifyByOtherUserVerifier();
    }
  }
}
