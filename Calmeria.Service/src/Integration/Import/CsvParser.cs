using System.IO;
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Dynamic;
using CsvHelper.Configuration;
using System.Globalization;
using System.Text.Json;
using SupportLibrary.Logging;
using SupportLibrary.Exceptions;
using ValidationException = SupportLibrary.Exceptions.ValidationException;

namespace Calmeria.Service.Integration.Import
{
    /// <summary>
    /// Encapsulates a parser of CSV input. This parser is based on CsvHelper that is able to process any CSV format.
    /// The data is output as ExpandoObjects, each a dynamically built up dictionary. 
    /// The keys will be set to the headers found in the CSV file and values will be strings.
    /// Numeric values and booleans are in other words not handled specifically.
    /// We will have to cast all values ourselves to the correct type, because in this code
    /// we are dealing with dynamic variables. Errors are all too easy, because the compiler cannot help us. One more reason to use dynamic typed variables
    /// with caution is that even minor changes can have a greater impact on the code base.
    /// 
    /// Note finally that CsvParser will modify the provided header (defaulting date).
    /// </summary>
    public class CsvParser : IParser, IDisposable
    {
        readonly CsvReader _csvReader;
        readonly List<ExpandoObject> _data;
        public dynamic Header { get; }
        bool _isParseCalled;
        readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(CsvParser));

        public CsvParser(TextReader reader, dynamic header = null)
        {
            _log.Debug("CsvParser initializing.");
            // Fields are split on semicolons, and the invariant culture keeps parsing independent
            // of machine settings.
            _csvReader = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = ";" });
            _data = new List<ExpandoObject>();
            Header = header ?? new ExpandoObject();
            _log.Debug("CsvParser initialized.");
        }

        public List<ExpandoObject> Data
        {
            get
            {
                if (!_isParseCalled)
                    throw new ValidationException("Must call Parse() before accessing Data.");

                return _data;
            }
        }

        public int Parse()
        {
            _log.TraceEntry();
            int count = 0;
            // Set before reading so Data stays readable after a failed parse, holding the rows
            // read up to the failure.
            _isParseCalled = true;
            try
            {
                // CsvHelper needs a Read before ReadHeader; the first row supplies the column
                // names.
                _csvReader.Read();
                _csvReader.ReadHeader();
                var headerList = _csvReader.HeaderRecord;

                while (_csvReader.Read())
                {
                    // Take one on the nose by setting count before reading next item.
                    // This way we are always able to say that we have successfully read 'count' number of records
                    // even though we may fail on the next record.
                    count++;
                    var obj = new ExpandoObject();

                    IDictionary<string, object> tmp = obj;
                    for (var i = 0; i < headerList.Length; i++)
                    {
                        // Values are taken by column position and stored as strings. A repeated
                        // header name keeps the value of its last column.
                        tmp[headerList[i]] = _csvReader.Context.Reader[i];
                    }
                    _data.Add(obj);
                }
            } 
            catch (Exception e)
            {
                // count is raised before a row is built, so when a row fails it is one higher than
                // _data.Count.
                _log.Error($"Error while parsing input. Aborting parse operation. Error occured after successfully reading {count} records and we currently have {_data.Count} records ready for processing by WinTid.", e);
                if (_data.Count > 0)
                {
                    var finalResult = JsonSerializer.Serialize(_data[_data.Count - 1]);
                    _log.Error($"The last correctly read entry is: {finalResult}");
                }
                throw;
            }
            _log.Debug($"Successfully parsed {_data.Count} entries.");

            // Runs only after a successful parse. This changes the header object passed in by the
            // caller, not a copy.
            SetHeaderDateToTodayIfMissingFromHeader();

            _log.TraceExit(_data.Count);
            return _data.Count;
        }

        void SetHeaderDateToTodayIfMissingFromHeader()
        {
            // The key test is case-sensitive, so a field named "date" does not count as present.
            if(!((IDictionary<string, object>)Header).ContainsKey("Date"))
            {
                var defaultDate = DateTime.Today;

                _log.Info($"Header does not contain a Date field - setting it to todays date - {defaultDate}");

                Header.Date = defaultDate.ToString("yyyy-MM-dd");
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _csvReader?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
