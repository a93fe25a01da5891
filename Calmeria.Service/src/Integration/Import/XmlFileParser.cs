/*
 * Loads an XML file when constructed and hands parsing, the data entries and the header to an
 * XmlParser built for the named data root node.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Xml.Linq;
using SupportLibrary.Exceptions;

namespace Calmeria.Service.Integration.Import
{
    public class XmlFileParser : FileImporterBase, IParser, IDisposable
    {
        private readonly XmlParser _xmlParser;

        public XmlFileParser(string filename, string xmlDatarootName) : base(filename)
        {
            // A blank root name fails before the file is read.
            if (string.IsNullOrWhiteSpace(xmlDatarootName))
            {
                throw new ValidationException("DatarootName not specified. The XmlParser can not correctly retrieve data unless it knows the node in the xml document containing the data entries.");
            }

            // The whole file loads here, so a missing or malformed file throws during construction
            // rather than in Parse.
            var doc = XDocument.Load(filename);
            _xmlParser = new XmlParser(doc, xmlDatarootName);
        }

        public int Parse()
        {
            return _xmlParser.Parse();
        }
        public List<ExpandoObject> Data => _xmlParser.Data;

        public dynamic Header => _xmlParser.Header;

        public void Dispose()
        {
            _xmlParser?.Dispose();
        }
    }
}
