using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Import
{
    public class JsonParser : IParser, IDisposable
    {
        private IDictionary<string, object> _headerDictionary;
        private readonly string _datarootName;
        private readonly TextReader _reader;
        private bool _isParseCalled;
        private readonly bool _useReader;
        public dynamic Header { get; private set; }
        private string _jsonString = string.Empty;
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(JsonParser));
        private readonly List<ExpandoObject> _data = new List<ExpandoObject>();
        
        /// <summary>
        /// Creates an instance reading from the reader.
        /// </summary>
        /// <param name="reader">The reader to get the json from.</param>
        /// <param name="datarootName">The name of the element in the json that contain the data entries.</param>
        public JsonParser(TextReader reader, string datarootName)
        {
            Log.Debug("Initializing JsonParser.");
            _useReader = true;
            _datarootName = datarootName;
            _reader = reader;
            Log.Debug("JsonParser Initialized.");
        }

        /// <summary>
        /// Creates an instance getting the data from a json string.
        /// </summary>
        /// <param name="json">The json document as a string.</param>
        /// <param name="datarootName">The name of the element in the json that contain the data entries.</param>
        public JsonParser(string json, string datarootName)
        {
            Log.Debug("Initializing JsonParser.");
            _useReader = false;
            _datarootName = datarootName;
            _jsonString = json;
            Log.Debug("JsonParser Initialized.");
        }

        /// <summary>
        /// Parses the json given by the reader (in constructor).
        /// </summary>
        /// <returns>
        /// The number of entries processed.
        /// </returns>
        public int Parse()
        {
            Log.TraceEntry();
            // Set before parsing so Data stays readable even after a failed Parse, though it may
            // then hold only part of the entries.
            _isParseCalled = true;
            Log.Debug("Attempting to parse json");
            dynamic header;
            try
            {
                if (_useReader)
                {
                    _jsonString = _reader.ReadToEnd();                    
                }

                var converter = new ExpandoObjectConverter();
                dynamic jsonRootAsExpando = JsonConvert.DeserializeObject<ExpandoObject>(_jsonString, converter);
                // Only the first top-level property is used as the document root; any further root
                // properties are ignored, and an empty object makes First() throw.
                dynamic jsonRootAsDictionary = ((IDictionary<string, object>)jsonRootAsExpando).Values.First();
                // The header must sit inside that root as a property named exactly "Header"; if it
                // is absent, the dynamic member lookup throws here.
                header = jsonRootAsDictionary.Header;

                IDictionary<string, object> d = (IDictionary<string, object>)jsonRootAsDictionary;
                Log.Debug($"Accessing the datarootName ({_datarootName}) property of the Json document parsed to expando.");
                // The indexer throws KeyNotFoundException when the data root name is not a key of
                // the root object, and the catch below logs it and rethrows.
                dynamic target = d[_datarootName];

                Log.Debug("Retrieving data from the expando.");
                // The data element is expected to be a JSON array of objects. With
                // ExpandoObjectConverter each array item becomes an ExpandoObject, so each item
                // can be added to the list as-is.
                foreach (dynamic t in target)
                {
                    _data.Add(t);
                }
                Log.Debug($"Successfully parsed {_data.Count} entries.");

            }
            catch (Exception ex)
            {
                Log.Error("Failed to parse json document.", ex);
                // The whole JSON text is logged here, so a large or sensitive document ends up in
                // the error log in full.
                Log.Error($"UseReader: {_useReader}, Json contents: {_jsonString}");
                throw;
            }

            Header = header;
            // Header is used through its dictionary view so that a missing "Date" key can be
            // tested; a null header makes the ContainsKey call throw outside the catch.
            _headerDictionary = Header;
            if (!_headerDictionary.ContainsKey("Date"))
            {
                var today = DateTime.Today;
                Log.Info($"No Date field provided in the header. Setting Date to Today ({today})");
                // The date is stored as a string, for example "2024-03-05", to match the text form
                // a date takes when it is read from JSON.
                Header.Date = today.ToString("yyyy-MM-dd");
            }
            
            Log.TraceExit(_data.Count);
            return _data.Count;
        }

        public List<ExpandoObject> Data
        {
            get
            {
                if (!_isParseCalled) { throw new ValidationException("Must call Parse() before accessing Data."); }
                return _data;
            }
        }
        public void Dispose()
        {
            // The reader is disposed only when this instance was built from a reader.
            _reader?.Dispose();
        }
    }
}
