/*
 * Holds the element and attribute names of the access rights XML, plus two helpers used while
 * reading it: a check for a given closing tag, and error reporting that formats a resource message
 * and logs it.
 */
using System.Xml;
using Core.Resources;
using Core.Tools;

namespace Core.AccessRights.Tools
{
  internal class XmlTools
  {
    public static readonly string ROOT_NODE = "UserRights";
    public static readonly string ACCESS_RIGHT_NODE = "AccessRight";
    public static readonly string VERIFIER_NODE = "Verifier";
    public static readonly string PARAM_NODE = "Param";
    public static readonly string ID_ATTRIBUTE = "id";
    public static readonly string TYPE_ATTRIBUTE = "type";
    public static readonly string CONSTANT_VALUE = "Constant";
    public static readonly string EXPRESSION_VALUE = "Expression";

    public static bool IsEndElement(XmlReader reader, string name)
    {
      return reader.NodeType == XmlNodeType.EndElement
             && reader.Name == name;
    }

    /// <summary>
    /// Reporting does not throw, so parsing carries on after a logged error.
    /// </summary>
    public static void Report(string message)
    {
      string error = EnglishResources.GetString(
        "Core.AccessRights.Tools.XmlError", message);
      ((LoggersComposite) Log.Instance).LogError(error);
    }
  }
}
