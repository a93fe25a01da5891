/*
 * Converts an XML document into dynamic objects: an optional Header child of the root becomes
 * Header, and each child of the data-root element named in the constructor becomes one record in
 * Data. Parse must run before Data is read. It builds Header, converts the records in parallel,
 * then copies them in document order into the list. ExpandoFromXml does the conversion
 * recursively, turning nested elements into dictionaries, leaf text into trimmed strings, and
 * repeated or pluralized children into lists.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;
using SupportLibrary.Logging;
using Pluralize.NET;
using SupportLibrary.Exceptions;
using System.Threading.Tasks;

namespace Calmeria.Service.Integration.Import
{
    /// <summary>
    /// XmlParser parses an XDocument using the provided datarootName into an ExpandoObject that can then be returned as JSON for further processing.
    /// It is intended to be used as a temporary single responsibility class to be passed to the Reader, which will be responsible for 
    /// iterating through the parser and determining how the data should be imported into the database
    /// </summary>
    public class XmlParser : IParser
    {
        private static readonly Pluralizer PluralizationService = new Pluralizer();
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(XmlParser));
        private readonly XDocument _xmlDoc;
        public dynamic Header { get; private set; }
        private IDictionary<string, dynamic> _headerDictionary;
        private readonly List<ExpandoObject> _data = new List<ExpandoObject>();
        private readonly string _xmlDatarootName;
        private bool _isParseCalled;

        public XmlParser(XDocument xmlDoc, string xmlDatarootName)
        {
            _log.Debug("Initializing XmlParser.");
            _xmlDoc = xmlDoc;
            _xmlDatarootName = xmlDatarootName;
            _log.Debug("XmlParser Initialized.");
        }

        public int Parse()
        {
            _log.TraceEntry();
            _isParseCalled = true;
            _log.Debug("Attempting to parse xml document");
            try
            {
                var rootElement = _xmlDoc.Root;

                if (rootElement == null)
                {
                    throw new ValidationException("XML document root node is missing.");
                }

                var headerElement = rootElement.Elements().FirstOrDefault(x => x.Name.LocalName == "Header");
                Header = headerElement == null ? new ExpandoObject() : ExpandoFromXml(headerElement);
                // Header is an ExpandoObject, which implements IDictionary, so this alias allows
                // the ContainsKey check on Date below without dynamic member lookup.
                _headerDictionary = Header;

                var dataRootElement = rootElement.Elements().FirstOrDefault(x => x.Name.LocalName == _xmlDatarootName);
                if (dataRootElement == null)
                {
                    throw new ValidationException($"DatarootName '{_xmlDatarootName}' not found in the XML root node.");
                }

                var recordElements = dataRootElement.Elements().ToList();
                var records = new ExpandoObject[recordElements.Count];

                // Each iteration writes only its own array slot, so the conversion can run in
                // parallel and the array keeps document order. The shared list is then filled
                // sequentially.
                Parallel.For(0, recordElements.Count, (idx) => records[idx] = ExpandoFromXml(recordElements[idx]));

                foreach(var record in records)
                {
                    _data.Add(record);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to parse xml document.", ex);
                _log.Error($"Contents of xml document: {_xmlDoc}");
                // The bare throw rethrows with the original stack trace after the error and the
                // whole document have been logged.
                throw;
            }

            // This is reached only after a successful parse, so _headerDictionary is set. An
            // existing Date value, even an empty string, is kept.
            if (!_headerDictionary.ContainsKey("Date"))
            {
                var date = DateTime.Today;
                _log.Info($"No Date field provided in the header. Setting Date to Today ({date})");
                Header.Date = date.ToString("yyyy-MM-dd");
            }

            _log.Debug($"Successfully parsed {_data.Count} entries.");
            _log.TraceExit(_data.Count);
            return _data.Count;
        }

        public List<ExpandoObject> Data
        {
            get
            {
                // The flag is set at the start of Parse, so it signals that Parse was called, not
                // that it succeeded.
                if (!_isParseCalled)
                {
                    throw new ValidationException("Must call Parse() before accessing Data.");
                }

                return _data;
            }
        }

        /// <summary>
        /// Converts an XML element, including its inner elements, into an ExpandoObject that can be used as a dynamic object in C#.
        /// </summary>
        private static dynamic ExpandoFromXml(XElement node)
        {
            _log.Debug(node);
            var expando = new ExpandoObject() as IDictionary<string, dynamic>;

            foreach (var node1 in node.Elements())
            {
                var children = node1.HasElements ? node1.Elements().ToList() : new List<XElement>();

                // children[0] is evaluated only when HasElements is true. For example,
                // <Tags><Tag>a</Tag><Tag>b</Tag></Tags> becomes ["a","b"], and
                // <Items><Item>x</Item></Items> becomes ["x"] because "Items" is the plural of
                // "Item". <Address><Street/><City/></Address> becomes a nested object.
                var isCollection = node1.HasElements && (
                  children.Count > 1 && children.All(e => string.Equals(e.Name.LocalName, children[0].Name.LocalName, StringComparison.OrdinalIgnoreCase))
                  || string.Equals(node1.Name.LocalName, PluralizationService.Pluralize(children[0].Name.LocalName), StringComparison.OrdinalIgnoreCase)
                );

                // A non-collection node is wrapped in a one-item list so the loop below handles
                // both cases.
                var elements = !isCollection ? new List<XElement>() { node1 } : children;

                List<dynamic> collection = new List<dynamic>(elements.Count);

                foreach (var element in elements)
                {
                    // Attributes are never read. Only child elements and text contribute values.
                    collection.Add(element.HasElements ? ExpandoFromXml(element) : element.Value.Trim());
                }

                // The key is the local name without its namespace. Repeated names outside a
                // collection overwrite earlier ones, so the last value wins.
                expando[node1.Name.LocalName] = isCollection ? collection : collection.FirstOrDefault();
            }

            _log.Debug(expando);

            return expando;
        }

        protected virtual void Dispose(bool disposing)
        {
            // nothing to dispose of since we load the entire file into memory
        }

        /// <summary>
        /// Calls the overridable Dispose(bool) so subclasses can release their own resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
