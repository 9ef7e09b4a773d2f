/*
 * Singleton registry that maps a verifier's id attribute to the creator that builds it. It drives
 * both ways of building verifiers: from a configuration Node tree or by streaming through an
 * XmlReader. CreateVerifierList walks the access-right elements and pairs each id with the
 * verifier built from its verifier element. Creators of composite verifiers call back into
 * CreateVerifier, so nested verifiers are built by recursion. An unknown or missing verifier id is
 * reported and replaced by a DenyVerifier, so a misconfigured right is denied rather than failing.
 */
using System;
using System.Collections;
using System.Xml;
using Core.AccessRights.Tools;
using Core.AccessRights.Verifiers;
using Core.Configuration;
using Core.Resources;

namespace Core.AccessRights
{
    class VerifierFactory
    {
        private static VerifierFactory instance = new VerifierFactory();
        public static VerifierFactory Instance
        {
            get
            {
                return instance;
            }
        }



        private readonly string UNKNOWN_VERIFIER = "Verifier[id='{0}'] ?";

        /// <summary>
        /// Filled in the constructor and not changed afterwards; string keys are matched
        /// case-sensitively by Hashtable's default comparer.
        /// </summary>
        private Hashtable creators = new Hashtable();

        private VerifierFactory()
        {
            // definicje wszystkich dostepnych verifierów
            creators.Add("AllowVerifier", new AllowVerifierCreator());
            creators.Add("DenyVerifier", new DenyVerifierCreator());
            creators.Add("VerifyByOtherUserVerifier", new VerifyByOtherUserVerifierCreator());
            creators.Add("AskForConfirmationVerifier", new AskForConfirmationVerifierCreator());

            creators.Add("AndVerifier", new AndVerifierCreator());
            creators.Add("OrVerifier", new OrVerifierCreator());
            creators.Add("RegExpStringVerifier", new RegExpStringVerifierCreator());

            // The Simple* entries share one creator type and differ only in the value parser they
            // are given.
            creators.Add("SimpleBoolVerifier", new SimpleVerifierCreator(new BoolValueParser()));
            creators.Add("SimpleByteVerifier", new SimpleVerifierCreator(new ByteValueParser()));
            creators.Add("SimpleShortVerifier", new SimpleVerifierCreator(new ShortValueParser()));
            creators.Add("SimpleIntVerifier", new SimpleVerifierCreator(new IntValueParser()));
            creators.Add("SimpleLongVerifier", new SimpleVerifierCreator(new LongValueParser()));
            creators.Add("SimpleFloatVerifier", new SimpleVerifierCreator(new FloatValueParser()));
            creators.Add("SimpleDoubleVerifier", new SimpleVerifierCreator(new DoubleValueParser()));
            creators.Add("SimpleDecimalVerifier", new SimpleVerifierCreator(new DecimalValueParser()));
            creators.Add("SimpleStringVerifier", new SimpleVerifierCreator(new StringValueParser()));
        }

        private IVerifierCreator GetCreator(string name)
        {
            // A null name skips the lookup, because Hashtable throws on a null key.
            IVerifierCreator creator = name == null ? null : creators[name] as IVerifierCreator;
            if (creator != null)
                return creator;

            XmlTools.Report(string.Format(UNKNOWN_VERIFIER, name));
            return creators["DenyVerifier"] as IVerifierCreator;
        }

        /// <summary>
        /// Expects the reader on a verifier start element; the chosen creator consumes the element
        /// through its end tag, which leaves the reader ready for the caller's next Read.
        /// </summary>
        public IAccessVerifier CreateVerifier(XmlReader reader)
        {
                string name = reader.GetAttribute(XmlTools.ID_ATTRIBUTE);
                return GetCreator(name).Create(reader);
        }

        public IAccessVerifier CreateVerifier(Node start)
        {
            ValueNode id = start.Attribute(XmlTools.ID_ATTRIBUTE);
            string name = id == null ? null : id.GetString();
            return GetCreator(name).Create(start);
        }

        public AccessRightIdWithVerifier[] CreateVerifierList(Node start)
        {
            ArrayList a = new ArrayList();
            foreach (Node n in start.Nodes(XmlTools.ACCESS_RIGHT_NODE))
            {
                // Every access-right node needs an id attribute and a verifier child.
                AccessRightIdWithVerifier arid = new AccessRightIdWithVerifier(n.Attribute(XmlTools.ID_ATTRIBUTE).GetString(), CreateVerifier(n[XmlTools.VERIFIER_NODE]));
                a.Add(arid);
            }
            return  (AccessRightIdWithVerifier[])a.ToArray(typeof(AccessRightIdWithVerifier));
        }

        /// <summary>
        /// Reads one access-right element. The first verifier child found builds the verifier and
        /// the method returns at once, leaving the rest of the element to the loop in
        /// CreateVerifierList. An empty element, or one with no verifier child, yields a
        /// DenyVerifier.
        /// </summary>
        private AccessRightIdWithVerifier ReadAccessRightsNode(XmlReader reader)
        {
            string id = reader.GetAttribute(XmlTools.ID_ATTRIBUTE);
            bool isVerifierAvailable = false;
            if (!reader.IsEmptyElement)
            {
				while (reader.Read() && !XmlTools.IsEndElement(reader, XmlTools.ACCESS_RIGHT_NODE))
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == XmlTools.VERIFIER_NODE && !isVerifierAvailable)
					{
						IAccessVerifier accessVerifier = CreateVerifier(reader);
                        return new AccessRightIdWithVerifier(id, accessVerifier);
					}
				}
            }
            return new AccessRightIdWithVerifier(id, new DenyVerifier());
        }

        public AccessRightIdWithVerifier[] CreateVerifierList(XmlReader reader)
        {
            ArrayList a = new ArrayList();
            bool rootFound = false;
            // Stops at the root's end tag or at the end of input. Access-right elements count only
            // after the root start tag is seen, so any before it are ignored.
            while (reader.Read() && !XmlTools.IsEndElement(reader, XmlTools.ROOT_NODE))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == XmlTools.ROOT_NODE) rootFound = true;
                    if (reader.Name == XmlTools.ACCESS_RIGHT_NODE && rootFound)
                    {
                        a.Add(ReadAccessRightsNode(reader));
                    }
                }
            }

        	// In AccessRightsParser this exception becomes an Error result with an empty holder.
        	if (!rootFound)
                throw new ArgumentException(EnglishResources.GetString("Core.AccessRights.RootTagNotFound", XmlTools.ROOT_NODE));

			return (AccessRightIdWithVerifier[]) a.ToArray(typeof(AccessRightIdWithVerifier));
        }
    }
}
