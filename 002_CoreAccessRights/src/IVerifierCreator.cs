/*
 * Contract for building an access verifier from either a configuration node or an XML reader.
 */
using System.Xml;
using Core.Configuration;

namespace Core.AccessRights
{
  internal interface IVerifierCreator
  {
    IAccessVerifier Create(Node node);
    IAccessVerifier Create(XmlReader reader);
  }
}
