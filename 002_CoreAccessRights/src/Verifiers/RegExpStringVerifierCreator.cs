/*
 * Builds a RegExpStringVerifier from two params, told apart by their id attribute: id "1" gives
 * the property path to read from the right, and id "2" gives the regex pattern. Unknown ids,
 * duplicates and missing params are reported through XmlTools rather than thrown, and the verifier
 * is built anyway. Any missing part then makes it deny at check time.
 */
using System.Text.RegularExpressions;
using Core.AccessRights.Tools;
using Core.Configuration;
using System.Xml;
using Core.Reflection;

namespace Core.AccessRights.Verifiers
{
    internal class RegExpStringVerifierCreator : IVerifierCreator
    {
        private static readonly string NO_CONSTANT = "Verifier[id='RegExpStringVerifier']/param[type='constant'] = 0";
        private static readonly string NO_EXPRESSION = "Verifier[id='RegExpStringVerifier']/param[type='expression'] = 0";
        private static readonly string UNKNOWN_TYPE = "Verifier[id='RegExpStringVerifier']/param[type='{0}'] ?";
        private static readonly string MULTIPLE_EXPRESSIONS = "Verifier[id='RegExpStringVerifier']/param[type='expression'] > 1";
        private static readonly string MULTIPLE_CONSTANTS = "Verifier[id='RegExpStringVerifier']/param[type='constant'] > 1";

        /// <summary>
        /// These fields are shared state for one build. Both paths reset two of them first.
        /// The creator is a single shared instance, so builds must not overlap.
        /// </summary>
        private IPropertyAccessor paramAccessor;
        private Regex regex;
        private string currentParam;

        public IAccessVerifier Create(Node node)
        {
            regex = null;
            paramAccessor = null;
            foreach (ValueNode param in node.Nodes(XmlTools.PARAM_NODE))
            {
                currentParam = param.Attribute(XmlTools.ID_ATTRIBUTE).GetString();
                // On the Node path the type attribute only fills the unknown-id report, and the
                // node's text is the value.
                NewParam(param.Attribute(XmlTools.TYPE_ATTRIBUTE).GetString(), param.GetString());
            }
            currentParam = null;

            return new RegExpStringVerifier(paramAccessor, regex);
        }

        public IAccessVerifier Create(XmlReader reader)
        {
            regex = null;
            paramAccessor = null;

			if (!reader.IsEmptyElement)
			{
				ReadXml(reader);
			}

        	// Only the reader path runs this check; the Node path builds silently with whatever it
        	// found.
        	CheckParamCorrectness();
            
			return new RegExpStringVerifier(paramAccessor, regex);
        }

        private void ReadXml(XmlReader reader)
        {
            // Each param start element stores its id. The next element's name is passed as the
            // type and its text as the value, so a param with id "2" whose child text is "^A" sets
            // the regex to "^A".
            while (reader.Read())
            {
                if (XmlTools.IsEndElement(reader, XmlTools.VERIFIER_NODE))
                    break;
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == XmlTools.PARAM_NODE)
                    {
                        currentParam = reader.GetAttribute(XmlTools.ID_ATTRIBUTE);
                    }
                    else if (currentParam != null)
                    {
                        NewParam(reader.Name, reader.ReadString());
                        // Cleared so that later elements are not taken as another value for the
                        // same param.
                        currentParam = null;
                    }
                }
            }
        }

        private void CheckParamCorrectness()
        {
            if (regex == null) XmlTools.Report(NO_CONSTANT);
            if (paramAccessor == null) XmlTools.Report(NO_EXPRESSION);
        }

        private void NewParam(string type, string value)
        {
            // The decision keys on the param id; the type only fills the unknown-id report.
            if (currentParam == "1") ExpressionParam(value);
            else if (currentParam == "2") ConstantParam(value);
            else XmlTools.Report(string.Format(UNKNOWN_TYPE, type));
        }

        private void ExpressionParam(string value)
        {
            // A second expression is reported and then replaces the first; constants behave the
            // same way.
            if (paramAccessor != null) XmlTools.Report(MULTIPLE_EXPRESSIONS);
            paramAccessor = new Core.Reflection.PropertyAccessor(value);
        }

        private void ConstantParam(string value)
        {
            if (regex != null) XmlTools.Report(MULTIPLE_CONSTANTS);
            // An invalid pattern makes the Regex constructor throw ArgumentException out of
            // Create.
            regex = new Regex(value);
        }
    }
}
