/*
 * Builds a SimpleVerifier from a Verifier configuration entry with three numbered parameters: 1 is
 * the left value, 2 the relation and 3 the right value. An expression value becomes a
 * PropertyAccessor, and a constant is parsed by the injected IValueParser into a DirectAccessor.
 * Both Create overloads reset the fields, collect parameters through NewParam, then check them.
 * Problems are only logged, so a verifier can still be built with null parts.
 */
using System;
using System.Xml;
using Core.AccessRights.Tools;
using Core.Configuration;
using Core.Reflection;
using Core.Resources;
using Core.Tools;

namespace Core.AccessRights.Verifiers
{
  internal class SimpleVerifierCreator : IVerifierCreator
  {
    private static readonly string TOO_FEW_PARAMS
      = "Verifier[id='Simple*Verifier']/param[type='expression' or 'constant'] < 2";
    private static readonly string NO_RELATION
      = "Verifier[id='Simple*Verifier']/param[type='relation'] = 0";
    private static readonly string TOO_MANY_RELATIONS
      = "Verifier[id='Simple*Verifier']/param[type='relation'] > 1";
    private static readonly string UNKNOWN_RELATION
      = "Verifier[id='Simple*Verifier']/param[type='relation']={0} ?";
    private static readonly string UNKNOWN_PARAM
      = "Verifier[id='Simple*Verifier']/param[type='{0}'] ?";

    /// <summary>
    /// Index 0 holds parameter 1 and index 1 holds parameter 3.
    /// </summary>
    private readonly IPropertyAccessor[] accessor = new IPropertyAccessor[2];
    private CompareType compareType;
    /// <summary>
    /// Id of the Param being read; NewParam uses it to pick the slot, and ids other than 1, 2 or 3
    /// are ignored.
    /// </summary>
    private string currentParam;
    private readonly IValueParser parser;

    internal SimpleVerifierCreator(IValueParser parser)
    {
      this.parser = parser;
    }

    public IAccessVerifier Create(Node node)
    {
      accessor[0] = accessor[1] = null;
      compareType = null;

      foreach (Node n in node.Nodes(XmlTools.PARAM_NODE))
      {
        // In the Node form, each Param carries its id and type as attributes and its value as its
        // text.
        currentParam = n.Attribute(XmlTools.ID_ATTRIBUTE).GetString();
        NewParam(n.Attribute(XmlTools.TYPE_ATTRIBUTE).GetString(),
                 ((ValueNode) n).GetString());
      }
      CheckParamCorrectness();

      return new SimpleVerifier(accessor[0], accessor[1], compareType);
    }

    private void CheckParamCorrectness()
    {
      if (accessor[0] == null || accessor[1] == null)
        XmlTools.Report(TOO_FEW_PARAMS);

      if (compareType == null)
        XmlTools.Report(NO_RELATION);
    }

    public IAccessVerifier Create(XmlReader reader)
    {
      accessor[0] = accessor[1] = null;
      compareType = null;
      currentParam = null;
      // In the reader form, a Param element sets the id, and its next child element supplies the
      // type as the element name and the value as its text. Elements outside a Param are skipped.
      if (!reader.IsEmptyElement)
      {
        while (reader.Read())
        {
          // If we have reached end element then we should end the loop
          if (XmlTools.IsEndElement(reader, XmlTools.VERIFIER_NODE)) break;
          if (reader.NodeType == XmlNodeType.Element)
          {
            if (reader.Name == XmlTools.PARAM_NODE)
            {
              currentParam = reader.GetAttribute(XmlTools.ID_ATTRIBUTE);
            }
            else if (currentParam != null)
            {
              NewParam(reader.Name, reader.ReadString());
              // Clearing the id makes any later child elements of the same Param be ignored until
              // another Param opens.
              currentParam = null;
            }
          }
        }
      }
      CheckParamCorrectness();

      return new SimpleVerifier(accessor[0], accessor[1], compareType);
    }

    private IPropertyAccessor ValueParam(string type,
                                         string stringValue)
    {
      if (type == XmlTools.EXPRESSION_VALUE)
      {
        return new PropertyAccessor(stringValue);
      }
      if (type == XmlTools.CONSTANT_VALUE)
      {
        return new DirectAccessor(parser.Parse(stringValue));
      }

      XmlTools.Report(string.Format(UNKNOWN_PARAM, type));
      return null;
    }

    private CompareType RelationParam(string stringValue)
    {
      // A second relation is logged, yet the new one still replaces the first.
      if (compareType != null)
      {
        XmlTools.Report(TOO_MANY_RELATIONS);
      }

      try
      {
        return CompareType.Parse(stringValue);
      }
      catch (ArgumentException)
      {
        // An unknown keyword is logged and yields null, so the final check also reports a missing
        // relation.
        XmlTools.Report(string.Format(UNKNOWN_RELATION, stringValue));
      }

      return null;
    }

    private void NewParam(string type, string stringValue)
    {
      if (currentParam == "1")
      {
        accessor[0] = ValueParam(type, stringValue);
      }
      else if (currentParam == "2")
      {
        compareType = RelationParam(stringValue);
      }
      else if (currentParam == "3")
      {
        accessor[1] = ValueParam(type, stringValue);
      }
    }
  }
}
