using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
// ReSharper disable StaticMemberInGenericType
namespace Calmeria.Service.Integration.Import {
    /// <summary>
    /// baseclass for other ImportTypes
    /// </summary>
    /// <typeparam name="TImportEntry"></typeparam>
    public abstract class ImportBase<TImportEntry> {
        private static readonly ITraceLog Log = TraceLogManager.GetLogger(typeof(ImportBase<TImportEntry>));

        /// <summary>
        /// the header of the file we're importing
        /// </summary>
        protected dynamic Header;

        /// <summary>
        /// Every importer should implement this to set what the dataroot node name is supposed to be.
        /// This can be used for XML imports and for any checks to see if what we get is correct.
        /// </summary>
        public abstract string GetDatarootNodeName();

        /// <summary>
        /// The event triggered when Finish import has been triggered. Eg after all items have been attempted converted to cargo, and persisted.
        /// </summary>
        public event ImportEventHandler<ImportEventArgs> ImportFinishedEvent;

        /// <summary>
        /// The conversion dictionary where the key is the name of the field (eg Price) and the method is the converter for that fields.
        /// Converters takes a string and parse it to other data types.
        /// </summary>
        protected Dictionary<string, Action<dynamic, dynamic>> Converters = new Dictionary<string, Action<dynamic, dynamic>>();

        /// <summary>
        /// This is the import mapping being used for when doing filter " The filter expression should have data values referenced with text within brackets {}".
        /// In your implementation - be sure to define your own mapping and override the FieldMap!
        /// </summary>
        protected readonly Dictionary<String, String> InternalFieldMap = new Dictionary<String, String>();

        /// <summary>
        /// This is the import mapping - how to map the fields showed to the user to the fields in the progress in our code.
        /// </summary>
        public abstract Dictionary<String, String> FieldMap { get; }

        /// <inheritdoc />
        protected ImportBase() {

        }

        /// <summary>
        /// Converts a parsers output to typed values as defined in each import type.
        /// If you need to do typing beyond simple like here (eg nested values), override this method in your own implementations
        /// </summary>
        public ExpandoObject ConvertTextToTyped(ExpandoObject input) {
            
            IDictionary<string, object> inputAsDictionary = input;
            // Only one FieldMap key needs to appear in the record for it to pass. A record whose
            // keys share nothing with FieldMap, such as a CSV read without a header row, is
            // rejected here before any converter runs.
            if (!FieldMap.Keys.Intersect(inputAsDictionary.Keys).Any()) {
                throw new WinTidApplicationException(
                    "The current record contains none of the expected fieldnames for this import type. Check that the data source is correctly formatted. If source is a CSV file, ensure the first row contains headers." + " Fields in this record: " + string.Join(",",
                        inputAsDictionary.Keys));
            }

            dynamic output = new ExpandoObject();
            // The output is built by walking the input's own keys, so fields in FieldMap that the
            // record lacks are never visited and never get a value in the output.
            IDictionary<string, object> outputDictionary = input;

            // The loop goes over every key in the record, not over FieldMap, so a field is
            // converted only when it has an entry in Converters.
            foreach (var key in outputDictionary.Keys) {
                if (Converters.ContainsKey(key)) {
                    // A converter runs only for a non-empty string, a List<object>, or a
                    // dictionary with at least one entry. Null, an empty string, an empty
                    // dictionary and any other type are skipped. For example "" and null skip, and
                    // "12.5" runs.
                    if (!string.IsNullOrEmpty(inputAsDictionary[key] as string) || inputAsDictionary[key] is List<object> || (inputAsDictionary[key] is IDictionary<string, object> && ((IDictionary<string, object>)inputAsDictionary[key]).Count > 0)) {
                        try {
                            Log.Debug(String.Format("Processing converter for field {0} = '{1}'", key, inputAsDictionary[key]));
                            // Each converter gets the whole input and the shared output, so it
                            // reads its own field and writes one or more typed members into
                            // output.
                            Converters[key](input, output);
                        }
                        catch (Exception ex) {
                            // The failing field name and raw value are wrapped around the
                            // converter's exception. The caller catches this per record and
                            // records it as a failure for that record.
                            throw new ApplicationException(String.Format("Convert Text to Typed failed on field '{0}' which has value '{1}'. See inner exception for details.", key, inputAsDictionary[key]), ex);
                        }
                    }
                    else {
                        Log.Debug("Field '" + key + "' is empty / has no value or can not correctly be interpreted as a string or as a list of items. Ignoring it. If this is wrong, please check the import file format.");
                    }
                }
                else {
                    Log.Debug(String.Format("Field '{0}' with value '{1}' Does not have a defined converter - so it is ignored.", key, inputAsDictionary[key]));
                }
            }
            return output;
        }

        /// <summary>
        /// Used to get existing entries of typ BO type. -Is typically used to retrieve existing accounts or persons that already exists in the system , and match with entries of our
        /// work in progress import file.
        /// </summary>
        /// <param name="filterCriteria">Field Names used for filtering - should be a list in the order they appear in filterexpression. Does Not sanitize the strings or detect SQL injection (table name or parameter name might be used to inject).</param>
        protected IEnumerable<TBoType> GetExistingEntries<TBoType>(ImportEntry importEntry, IEnumerable<TBoType> existingData,string[] filterCriteria) {
            return GetExistingEntries((ExpandoObject)importEntry.Data,existingData, filterCriteria);
        }
       
        /// <summary>
        /// Used to get existing entries of typ BO type. -Is typically used to retrieve existing accounts or persons or anything else that already exists in the system that match a given filterexpression.
        /// See dynamic linq for filterexpression
        /// </summary>
        /// <param name="filterCriteria">Field Names used for filtering - should be a list in the order they appear in filterexpression. Does Not sanitize the strings or detect SQL injection (table name or parameter name might be used to inject).</param>
        protected IEnumerable<TBoType> GetExistingEntries<TBoType>(ExpandoObject data, IEnumerable<TBoType> existingData, string[] filterCriteria) {
            // Null or empty existing data returns an empty sequence before any filter is built, so
            // the criteria are never looked up against the record in that case.
            if (existingData == null || !existingData.Any()) {
                return Enumerable.Empty<TBoType>();
            }
            StringBuilder filterBuilder = new StringBuilder();
            int i = 0;
            List<object> filterLookUpValues = new List<object>();
            foreach (string fieldName in filterCriteria) {
                // The filter uses the internal name when one is mapped, while the value is always
                // read from the record under the original field name.
                string mappedFilterName = InternalFieldMap.ContainsKey(fieldName) ? InternalFieldMap[fieldName] : fieldName;
                // The indexer throws KeyNotFoundException if the record has no member with this
                // field name.
                filterLookUpValues.Add(((IDictionary<string, object>)data)[fieldName]);
                // Values are passed as positional parameters @0, @1 and so on, in the same order
                // as filterCriteria. For example ["Name","City"] gives "Name = @0 and City = @1
                // and ".
                filterBuilder.Append(string.Format("{0} = @{1} and ", mappedFilterName, i));
                i++;
            }
            if (i > 0) {
                // This drops the trailing " and " of 5 characters from the end of the built
                // expression.
                string filterExpression = filterBuilder.ToString(0, filterBuilder.Length - 5);
                return existingData.AsQueryable().Where(filterExpression, filterLookUpValues.ToArray());
            }
            else {
                //No filter criterias - return existing data
                return existingData;
            }
        }

        /// <summary>
        /// Does the conversion to cargo
        /// </summary>
        public TImportEntry ConvertToCargo(ImportEntry importEntry) {
            return InternalConvertToCargo(importEntry);
        }

        /// <summary>
        /// Converts an ImportEntry to typed TImportEntry
        /// </summary>
        protected abstract TImportEntry InternalConvertToCargo(ImportEntry importEntry);

        /// <summary>
        /// persist the entry to the db
        /// </summary>
        /// <returns>whether any changes were made to the database</returns>
        public bool Persist(TImportEntry importEntry) {
            return InternalPersist(importEntry);
        }

        /// <summary>
        /// called after all other entries have been processed
        /// </summary>
        /// <returns>whether any changes were made to the database</returns>
        public bool FinishImport() {
            bool persisted = InternalFinishImport();
            var handler = ImportFinishedEvent;
            // The result of InternalFinishImport is returned whether or not any handler is
            // subscribed. Handlers run after finishing, so a throwing handler propagates to the
            // caller even though the finish work is already done.
            if (handler == null) return persisted;
            handler(this, new ImportEventArgs());
            return persisted;
        }

        /// <summary>
        /// Does the actual persistence of the entry
        /// </summary>
        /// <returns>whether any changes were made the the database </returns>
        protected abstract bool InternalPersist(TImportEntry importEntry);

        /// <summary>
        /// Does the finishing of the import
        /// </summary>
        protected abstract bool InternalFinishImport();

        /// <summary>
        /// Sets the header to be used by the file that the parser is parsing
        /// </summary>
        public void SetHeader(dynamic header) {
            Header = header;
            // The header is stored before it is validated, so it stays set even when
            // ValidateHeader throws.
            ValidateHeader();
        }

        /// <summary>
        /// Implement this method in your import type, to validate the header received from the parser.
        /// Throw an exception if it's bad.
        /// </summary>
        public abstract void ValidateHeader();
    }
}
