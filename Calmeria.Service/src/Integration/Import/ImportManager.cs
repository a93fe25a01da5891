/*
 * Runs an import by driving an IParser and an ImportBase importer through fixed phases. First the
 * parser parses, then its header goes to the importer, and then each parsed record goes through
 * typed conversion and cargo conversion. DoTestImport only collects the resulting cargo in a list,
 * while DoImport persists each cargo item and then calls FinishImport. A failure on one record is
 * logged, stored in Exceptions and counted, and the loop moves on to the next record. A failure
 * outside the per-record steps marks the run Failed. The public fields hold the outcome and are
 * shared by both methods on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Import {
    /// <summary>
    /// executes the conversion from parser to importer
    /// </summary>
    /// <typeparam name="TImportEntry"></typeparam>
    public class ImportManager<TImportEntry> {
        // ReSharper disable once InconsistentNaming
        private readonly IParser _parser;
        // ReSharper disable once InconsistentNaming
        private readonly ImportBase<TImportEntry> _importType;
        /// <summary>
        /// Moves from Parsing to Processing (and to Finishing in DoImport), then ends as
        /// CompletedOk, CompletedWithErrors or Failed, so a reader can see the current phase.
        /// </summary>
        public ImportManagerStatusEnum Status;
        /// <summary>
        /// Holds one entry per failed record, carrying that record's raw parser data. It also holds
        /// entries with a null record for failures in parsing, header validation or finishing.
        /// Nothing clears it, so repeated runs on one instance add to it.
        /// </summary>
        public readonly List<ImportException> Exceptions = new List<ImportException>();
        /// <summary>
        /// Overwritten at the end of each run with the number of records that entered the loop,
        /// including records that failed.
        /// </summary>
        public int Total = 0;
        /// <summary>
        /// Counts only per-record failures, so it can be lower than Exceptions.Count when parsing
        /// or finishing also failed.
        /// </summary>
        public int ErrorCount = 0;
        /// <summary>
        /// Set to true by any failure; neither run method sets it back to false.
        /// </summary>
        public bool HasErrors = false;
        /// <summary>
        /// In DoImport this combines the Persist and FinishImport results. In DoTestImport it
        /// becomes true as soon as one record reaches the list, even though nothing is persisted.
        /// </summary>
        public bool UpdatedDatabase = false;

        public static ITraceLog Log { get; } = LogHelper.GetTraceLogger(typeof(ImportManager<TImportEntry>));

        /// <summary>
        /// Sets the imorter and parser values.
        /// </summary>
        public ImportManager(IParser parser, ImportBase<TImportEntry> importType) {
            Log.TraceEntry(parser, importType);
            this._parser = parser;
            this._importType = importType;
            Log.TraceExit();
        }
        
        /// <summary>
        /// A test import will fectch existing clients and how many changes would've been made
        /// </summary>
        /// <returns>A list of changes that would've been made.</returns>
        public List<TImportEntry> DoTestImport() {

            Log.TraceEntry();
            // Receives cargo, in parser order, for every record that passed both conversions; this
            // list is the method's result.
            List<TImportEntry> importedEntries = new List<TImportEntry>();
            // Kept as locals outside the try so the counts can still be logged and copied into
            // Total and ErrorCount after an aborting exception.
            int processedTransactions = 0;
            int failTransactions = 0;
            Status = ImportManagerStatusEnum.Parsing;
            Log.Debug("Parse starting.");
            try {
                // Parse has to run before Data or Header is read.
                this._parser.Parse();
                Log.Debug("Parse completed.");

                Log.Debug(
                    String.Format("Read a total of {0} records. Setting header",
                        this._parser.Data.Count));
                // SetHeader stores the header and calls the importer's ValidateHeader. If that
                // throws, the outer catch handles it while Status is still Parsing, so no record
                // is processed and Status becomes Failed.
                this._importType.SetHeader(this._parser.Header);

                Status = ImportManagerStatusEnum.Processing;
                Log.Debug("Begin processing.");

                foreach (var transactionExpandoObject in this._parser.Data) {
                    processedTransactions++;
                    Log.Debug(
                        string.Format("Processing record {0}.", processedTransactions));
                    
                    // Step 1: Transform value(s)
                    Log.Debug("\tConverting to typed.");
                    ImportEntry importEntry;
                    try {
                        // Throws when the record shares no field name with the importer's FieldMap
                        // keys, or when a field converter fails; either way the record goes to the
                        // catch below.
                        var converted = this._importType.ConvertTextToTyped(transactionExpandoObject);
                        importEntry = new ImportEntry
                        {
                            Data = converted
                        };
                        Log.Debug("\tConversion to typed successful.");
                    }
                    catch (Exception ex) {
                        Log.TraceCatch("\tConversion to typed failed.", ex);
                        HasErrors = true;
                        failTransactions++;
                        // Stores the original parser record rather than the partly converted data,
                        // so the report shows the input that failed.
                        Exceptions.Add(new ImportException(transactionExpandoObject, ex));
                        // Skips cargo conversion for this record only.
                        continue;
                    }

                    // Step 2: Convert to cargo
                    Log.Debug("\tConverting to cargo");
                    TImportEntry cargo;
                    try {
                        // Delegates to the importer's InternalConvertToCargo.
                        cargo = this._importType.ConvertToCargo(importEntry);
                        Log.Debug("\tConversion to cargo successful.");
                    }
                    catch (Exception ex) {
                        Log.TraceCatch("\tConversion to cargo failed.", ex);
                        HasErrors = true;
                        failTransactions++;
                        Exceptions.Add(new ImportException(transactionExpandoObject, ex));
                        continue; //move on to the next entry
                    }

                    // Step 3: Store in db (well, actually just storing in list instead)
                    Log.Debug("\tPersisting to db. (not really. Just adding to list");
                    try {
                        importedEntries.Add(cargo);
                    }
                    catch (Exception ex) {
                        Log.TraceCatch("\tPersist to db failed.", ex);
                        HasErrors = true;
                        failTransactions++;
                        Exceptions.Add(new ImportException(transactionExpandoObject, ex));
                        continue; //move on to the next entry
                    }
                    // Reached only after a record passes all three steps.
                    UpdatedDatabase = true;

                    Log.Debug(String.Format("\tSuccessfully processed record {0}", processedTransactions));
                }
                // Any single failed record is enough to give CompletedWithErrors.
                Status = HasErrors ? ImportManagerStatusEnum.CompletedWithErrors : ImportManagerStatusEnum.CompletedOk;
            }
            catch (Exception ex) {
                Log.TraceCatch(
                    String.Format(
                        "Import failed during {0}. Status changing to Failed. Processed {1} transactions, and {2} failed.",
                       this. Status, processedTransactions, failTransactions), ex);
                //This will only happen when there is an exception not inside the foreach loop (exceptions relating to a single transaction)
                Status = ImportManagerStatusEnum.Failed;
                // The record argument is null because the failure is not tied to one record.
                HasErrors = true;
                Exceptions.Add(new ImportException(null, ex));
            }
            // Example: 10 records where 2 fail conversion give Total 10, ErrorCount 2 and a
            // returned list of 8.
            ErrorCount = failTransactions;
            this.Total = processedTransactions;
            Log.Debug(
                String.Format("DoImport completed. Status: {0}, Total transactions processed: {1}. Errors: {2}.",
                    this.Status, Total, Exceptions.Count));
            return importedEntries;
        }

        /// <summary>
        /// Replacement for the old backgroundWorker DoWork, executing the import
        /// </summary>
        public void DoImport() {
            Log.TraceEntry();
            int processedTransactions = 0;
            int failTransactions = 0;
            Status = ImportManagerStatusEnum.Parsing;
            Log.Debug("Parse starting.");
            try {
                this._parser.Parse();
                Log.Debug("Parse completed.");

                Log.Debug(
                    String.Format("Read a total of {0} records. Setting header", _parser.Data.Count));
                // Same header hand-off as in the test run; a rejected header ends the whole import
                // as Failed.
                this._importType.SetHeader(this._parser.Header);

                Status = ImportManagerStatusEnum.Processing;
                Log.Debug("Begin processing.");

                foreach (var transactionExpandoObject in _parser.Data) {
                    processedTransactions++;
                    Log.Debug(string.Format("Processing record {0}.", processedTransactions));
                    // Step 1: Transform value(s)
                    Log.Debug("\tConverting to typed.");
                    ImportEntry importEntry;
                    try {
                        var converted = _importType.ConvertTextToTyped(transactionExpandoObject);
                        importEntry = new ImportEntry {
                            Data = converted
                        };
                        Log.Debug("\tConversion to typed successful.");
                    }
                    catch (Exception ex) {
                        Log.TraceCatch("\tConversion to typed failed.", ex);
                        HasErrors = true;
                        failTransactions++;
                        Exceptions.Add(new ImportException(transactionExpandoObject, ex));
                        continue;
                    }

                    // Step 2: Convert to cargo
                    Log.Debug("\tConverting to cargo");
                    TImportEntry cargo;
                    try {
                        cargo = this._importType.ConvertToCargo(importEntry);
                        Log.Debug("\tConversion to cargo successful.");
                    }
                    catch (Exception ex) {
                        Log.TraceCatch("\tConversion to cargo failed.", ex);
                        HasErrors = true;
                        failTransactions++;
                        Exceptions.Add(new ImportException(transactionExpandoObject, ex));
                        continue;
                    }

                    // Step 3: Persist to database
                    Log.Debug("\tPersisting to db.");
                    try {
                        // The |= keeps an earlier true result when a later Persist returns false;
                        // Persist calls the importer's InternalPersist.
                        UpdatedDatabase |= this._importType.Persist(cargo);
                        Log.Debug("\tPersist successful.");
                    }
                    catch (Exception ex) {
                        Log.TraceCatch("\tPersist to db failed.", ex);
                        HasErrors = true;
                        failTransactions++;
                        Exceptions.Add(new ImportException(transactionExpandoObject, ex));
                        continue;
                    }
                    Log.Debug(String.Format("\tSuccessfully processed record {0}", processedTransactions));
                }
         
                // This has its own try so that a finishing failure gives CompletedWithErrors
                // instead of Failed, keeping the per-record results. It runs even when every
                // record failed.
                try {
                    Status = ImportManagerStatusEnum.Finishing;
                    Log.Debug("Finishing import");
                    // FinishImport calls InternalFinishImport and then raises ImportFinishedEvent;
                    // if InternalFinishImport throws, the event is not raised.
                    UpdatedDatabase |= this._importType.FinishImport();
                }
                catch (Exception ex) {
                    Log.TraceCatch("Import failed during Finishing. Data might not have been persisted in the DB.", ex);
                    HasErrors = true;
                    // Added to Exceptions but not to failTransactions, so ErrorCount does not
                    // include it.
                    Exceptions.Add(new ImportException(null, ex));
                }
                Status = HasErrors ? ImportManagerStatusEnum.CompletedWithErrors : ImportManagerStatusEnum.CompletedOk;
            }
            catch (Exception ex) {
                Log.TraceCatch(
                    string.Format(
                        "Import failed during {0}. Status changing to Failed. Processed {1} transactions, and {2} failed.",
                        Status, processedTransactions, failTransactions), ex);
                //This will only happen when there is an exception not inside the foreach loop (exceptions relating to a single transaction)
                Status = ImportManagerStatusEnum.Failed;
                HasErrors = true;
                // When this path is taken after some records were processed, those records'
                // exceptions stay in the list ahead of this one.
                Exceptions.Add(new ImportException(null, ex));
            }
            ErrorCount = failTransactions;
            Total = processedTransactions;
            // Successes are derived as processed minus failed; for example, 10 processed with 3
            // failures logs 7 imported.
            Log.Debug(string.Format("DoImport completed. Status: {0}, Successfully imported {1} transactions. Errors: {2}, total number of transactions: {3}.", Status, processedTransactions - failTransactions, failTransactions, processedTransactions));
            // The IsDebugEnabled check avoids building these messages when debug logging is off.
            if (Exceptions.Count > 0 && Log.IsDebugEnabled) {
                // Caps the output at 10; with 25 exceptions only the first 10 in insertion order
                // are logged.
                var numb = Exceptions.Count > 10 ? 10 : Exceptions.Count;
                Log.Debug(string.Format("Printing details of the first {0} exceptions:", numb));
                foreach (var exception in Exceptions.Take(numb).ToList()) {
                    // Logs an empty line when Message is null.
                    Log.Debug(exception.Message ?? "");
                }
            }
        }

        /// <summary>
        /// Outputs a string containing a status on the import manager beloning to this import.
        /// </summary>
        public override string ToString() {
            // The flag sections appear only when set, for example "ImportManager:
            // CompletedWithErrors | Total tx count: 10 | Error count: 2 | HasErrors |
            // UpdatedDatabase ".
            return string.Format("ImportManager: {0} | Total tx count: {1} | Error count: {2} {3}{4} ", Status,
                Total, ErrorCount, HasErrors ? "| HasErrors " : "", UpdatedDatabase ? "| UpdatedDatabase" : "");
        }
    }
}
