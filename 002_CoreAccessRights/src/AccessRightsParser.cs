/*
 * Turns a Base64 string of gzip-compressed XML into an AccessVerifiersHolder: it decodes the
 * string, decompresses it and lets VerifierFactory stream the entries out of the XML. Any failure
 * yields an empty holder with result Error, so callers check the out value instead of catching.
 */
using System;
using System.IO;
using System.Xml;
using Core.AccessRights.Tools;
using Core.Compression;
using Core.Resources;
using Core.Tools;

namespace Core.AccessRights
{
    public class AccessRightsParser
    {
        public static AccessVerifiersHolder ReadCompressedXml(string compressed, out AccessRightsParsingResult result)
        {
            try
            {
                MemoryStream ms = new MemoryStream(Convert.FromBase64String(compressed));
                GZInputStream stream = new GZInputStream(ms);
                XmlTextReader reader = new XmlTextReader(stream);
                // With no resolver set, external DTDs and entities are not loaded.
                reader.XmlResolver = null;
                AccessRightIdWithVerifier[] entries = VerifierFactory.Instance.CreateVerifierList(reader);
                reader.Close();
                result = AccessRightsParsingResult.Ok;
                return new AccessVerifiersHolder(entries);
            }
            catch (Exception e)
            {
                XmlTools.Report(e.Message);
                result = AccessRightsParsingResult.Error;
                return new AccessVerifiersHolder();
            }
        }
    }
}
