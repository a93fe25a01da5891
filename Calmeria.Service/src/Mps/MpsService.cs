namespace Calmeria.Service.Mps
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cargo;
    using Cargo.Ansatt;
    using Cargo.Felles;
    using Cargo.Mps;
    using DataAccess;
    using DataAccess.Mps;
    using Grunndata;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using SupportLibrary.Logging;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Ansatt;

    public class MpsService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(MpsService));

        #region DataAccessObjects

        private readonly MpsSqlDb _mpsSqlDb = new MpsSqlDb();
        private readonly GrunndataService _grunndataService = new GrunndataService();

        #endregion

        #region PublicMethods

        /// <summary>
        ///     Lists all transferred MPS entries for the given positionId and date range.
        /// </summary>
        /// <param name="positionId">The position id to list for.</param>
        /// <param name="fromDate">The date (inclusive) to start listing from.</param>
        /// <param name="toDate">The date (inclusive) to end listing from.</param>
        /// <returns>A List of all ListTransferredMpsEntriesByPositionIdAndDate for the given position id for the given date range.</returns>
        public List<MpsCargo> ListTransferredMpsEntriesByPositionIdAndDate(long positionId, DateTime fromDate,
            DateTime toDate)
        {
            return ListTransferredMpsEntriesByPositionIdAndDate(positionId, fromDate, toDate, null);
        }

        /// <summary>
        ///     Lists all transferred MPS entries for the given positionId and date range.
        /// </summary>
        /// <param name="positionId">The position id to list for.</param>
        /// <param name="fromDate">The date (inclusive) to start listing from.</param>
        /// <param name="toDate">The date (inclusive) to end listing from.</param>
        /// <param name="transaction">The open transaction to run the command on.
        ///     Will ignore and create a new transaction if the object is null.</param>
        /// <returns>A List of all ListTransferredMpsEntriesByPositionIdAndDate for the given position id for the given date range.</returns>
        internal List<MpsCargo> ListTransferredMpsEntriesByPositionIdAndDate(long positionId, DateTime fromDate,
            DateTime toDate, ITransactionHelper transaction)
        {
            // Every internal overload follows this pattern. A null transaction makes the method
            // open its own, abort it on failure and finalize it in all cases. A caller-supplied
            // transaction is never aborted or finalized here, so its owner decides commit or
            // rollback.
            Log.TraceEntry(new { positionId, fromDate, toDate, transaction });
            ITransactionHelper tmpTransactionHelper = DataHelper.GetTransactionObject(transaction);
            List<MpsCargo> result;

            try
            {
                result = _mpsSqlDb.ListTransferredMpsEntriesByPositionIdAndDate(positionId, fromDate, toDate,
                    tmpTransactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // Only a transaction opened in this method is aborted. A caller's transaction
                // stays open so the caller can handle the rethrown exception within it.
                if (transaction == null)
                    tmpTransactionHelper.Abort();
                throw;
            }
            finally
            {
                // FinalizeTransaction also runs after Abort, so a self-opened transaction is
                // always closed, whether or not the call succeeded.
                if (transaction == null)
                    tmpTransactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///     Lists all MPS entries for the given positionId and for the given date.
        /// </summary>
        /// <param name="positionId">The position id to list for.</param>
        /// <param name="date">The date to filter entries by.</param>
        /// <returns>A List of all ListTransferredMpsEntriesByPositionIdAndDate for the given position id.</returns>
        public List<MpsCargo> ListAllMpsEntriesByPositionIdAndDate(long positionId, DateTime date)
        {
            return ListAllMpsEntriesByPositionIdAndDate(positionId, date, null);
        }

        /// <summary>
        ///     Lists all MPS entries for the given positionId and for the given date.
        /// </summary>
        /// <param name="positionId">The position id to list for.</param>
        /// <param name="date">The date to filter entries by.</param>
        /// <param name="transaction">The open transaction to run the command on.
        ///     Will ignore and create a new transaction if the object is null.</param>
        /// <returns>A List of all ListTransferredMpsEntriesByPositionIdAndDate for the given position id.</returns>
        internal List<MpsCargo> ListAllMpsEntriesByPositionIdAndDate(long positionId, DateTime date,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, date, transaction });
            ITransactionHelper tmpTransactionHelper = DataHelper.GetTransactionObject(transaction);
            List<MpsCargo> result;

            try
            {
                result = _mpsSqlDb.ListAllMpsEntriesByPositionIdAndDate(positionId, date, tmpTransactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    tmpTransactionHelper.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///     Lists all untransferred MPS entries.
        /// </summary>
        /// <returns>A List of all untransferred MpsCargo objects.</returns>
        public List<MpsCargoWithPfields> ListAllUntransferredMpsEntries()
        {
            return ListAllUntransferredMpsEntries(null);
        }

        /// <summary>
        ///     Lists all untransferred MPS entries.
        /// </summary>
        /// <param name="transaction">The open transaction to run the command on.
        ///     Will ignore and create a new transaction if the object is null.</param>
        /// <returns>A List of all untransferred MpsCargo objects.</returns>
        internal List<MpsCargoWithPfields> ListAllUntransferredMpsEntries(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });
            ITransactionHelper tmpTransactionHelper = DataHelper.GetTransactionObject(transaction);
            List<MpsCargoWithPfields> result;

            try
            {
                result = _mpsSqlDb.ListAllUntransferredMpsEntriesWithPfields(tmpTransactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    tmpTransactionHelper.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///     Deletes all untransferred entries for the given position within the given date range on unapproved days.
        /// </summary>
        /// <param name="positionId">The position ID to delete untransferred entries for.</param>
        /// <param name="fromDate">The start date (inclusive) of the date range to delete untransferred entries within.</param>
        /// <param name="toDate">The end date (inclusive) of the date range to delete untransferred entries within.</param>
        public void DeleteUntransferredMpsEntriesByPositionIdAndDateRangeOnUnapprovedDays(long positionId,
            DateTime fromDate,
            DateTime toDate)
        {
            DeleteUntransferredMpsEntriesByPositionIdAndDateRangeOnUnapprovedDays(positionId, fromDate, toDate, null);
        }

        /// <summary>
        ///     Deletes all untransferred entries for the given position within the given date range on unapproved days.
        /// </summary>
        /// <param name="positionId">The position ID to delete untransferred entries for.</param>
        /// <param name="fromDate">The start date (inclusive) of the date range to delete untransferred entries within.</param>
        /// <param name="toDate">The end date (inclusive) of the date range to delete untransferred entries within.</param>
        /// <param name="transaction">The open transaction to run the command on.
        ///     Will ignore and create a new transaction if the object is null.</param>
        internal void DeleteUntransferredMpsEntriesByPositionIdAndDateRangeOnUnapprovedDays(long positionId,
            DateTime fromDate,
            DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, fromDate, toDate, transaction });
            ITransactionHelper tmpTransactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                _mpsSqlDb.DeleteUntransferredMpsEntriesByPositionIdAndDateRangeOnUnapprovedDays(positionId, fromDate,
                    toDate, tmpTransactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    tmpTransactionHelper.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        ///     Inserts the given MpsEntries in the database.
        /// </summary>
        /// <param name="mpsEntries">A List of MpsEntries that should be inserted into the database.</param>
        public void InsertListOfMpsEntries(IEnumerable<MpsCargo> mpsEntries)
        {
            InsertListOfMpsEntries(mpsEntries, null);
        }

        /// <summary>
        ///     Inserts the given MpsEntries in the database.
        /// </summary>
        /// <param name="mpsEntries">A List of MpsEntries that should be inserted into the database.</param>
        /// <param name="transaction">The open transaction to run the command on.
        ///     Will ignore and create a new transaction if the object is null.</param>
        internal void InsertListOfMpsEntries(IEnumerable<MpsCargo> mpsEntries, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { mpsEntries, transaction });
            ITransactionHelper tmpTransactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                foreach (var mpsEntry in mpsEntries)
                {
                    _mpsSqlDb.InsertMpsEntry(mpsEntry, tmpTransactionHelper);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    tmpTransactionHelper.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        ///     Updates the given MpsEntries in the database.
        /// </summary>
        /// <param name="mpsEntries">A List of MpsEntries that should be updated in the database.</param>
        public void UpdateListOfMpsEntries(IEnumerable<MpsCargo> mpsEntries)
        {
            UpdateListOfMpsEntries(mpsEntries, null);
        }

        /// <summary>
        ///     Updates the given MpsEntries in the database.
        /// </summary>
        /// <param name="mpsEntries">A List of MpsEntries that should be updated in the database.</param>
        /// <param name="transaction">The open transaction to run the command on.
        ///     Will ignore and create a new transaction if the object is null.</param>
        internal void UpdateListOfMpsEntries(IEnumerable<MpsCargo> mpsEntries, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { mpsEntries, transaction });
            ITransactionHelper tmpTransactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                foreach (var mpsEntry in mpsEntries)
                {
                    _mpsSqlDb.UpdateMpsEntry(mpsEntry, tmpTransactionHelper);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    tmpTransactionHelper.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        ///     Exports all untransferred MpsEntries to a file in an online-export format.
        /// </summary>
        /// <param name="entries">A List of MpsEntries that should be exported.</param>
        /// <returns>Prepared MPS entries.</returns>
        public (IEnumerable<string> entries, string header) PrepareMpsOnlineExportBAAN27(List<MpsCargoWithPfields> entries)
        {
            return PrepareMpsOnlineExportBAAN27(entries, null);
        }

        /// <summary>
        ///     Exports all untransferred MpsEntries to a file in an online-export format.
        /// </summary>
        /// <param name="entries">A List of MpsEntries that should be exported.</param>
        /// <param name="transaction">The open transaction to run the command on.
        /// Will ignore and create a new transaction if the object is null.</param>
        /// <returns>Prepared MPS entries.</returns>
        internal (IEnumerable<string> entries, string header) PrepareMpsOnlineExportBAAN27(List<MpsCargoWithPfields> entries, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { entries, transaction });
            ITransactionHelper tmpTransactionHelper = DataHelper.GetTransactionObject(transaction);
            var headerArray = new string[] {
                "Ansattnr", "P1",    "P2         ", "P3        ", "P4   ", "Ant. ", "Vrak ", "Dato    ", "Res   ", "fix ", "S", "Fixd"};
            // Header names are padded to match the column widths of the data lines. The header is
            // only returned here and is never written by ExportMpsEntries.
            var header = string.Join(" ", headerArray);
            IEnumerable<string> result;
            try
            {
                // This builds fixed-width, space-separated columns. PositionId is zero-padded to 8
                // digits, for example 123 becomes "00000123". The P-fields are padded with '-' to
                // 2, 12, 10 and 5 characters. PadRight never shortens a value, so longer P-fields
                // widen the line. The P-fields must be non-null.
                result = entries
                    .Select(x => new[] {
                            x.PositionId.ToString("D8"),
                            x.PField1.PadRight(2, '-'),
                            x.PField2.PadRight(12, '-'),
                            x.PField3.PadRight(10, '-'),
                            x.PField4.PadRight(5, '-'),
                            Convert.ToInt32(x.Quantity) >= 0 ? Convert.ToInt32(x.Quantity).ToString("D5") : $"-{Math.Abs(Convert.ToInt32(x.Quantity)):D4}",
                            Convert.ToInt32(x.Defects) >= 0 ? Convert.ToInt32(x.Defects).ToString("D5") : $"-{Math.Abs(Convert.ToInt32(x.Defects)):D4}",
                            x.Date.ToString("dd/MM/yy", CultureInfo.InvariantCulture),
                            x.Result >= 0 ? string.Format("{0:000.00}", x.Result) : string.Format("{0:00.00}", x.Result),
                            "0.00",
                            "0",
                            "0 0#"
                        })
                    .Select(x => string.Join(" ", x));
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    tmpTransactionHelper.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransactionHelper.FinalizeTransaction();
            }

            Log.TraceExit((result, header));
            return (result, header);
        }

        /// <summary>
        ///     Exports all untransferred MpsEntries to a file in an online-export format.
        /// </summary>
        /// <param name="entries">A List of MpsEntries that should be exported.</param>
        /// <param name="transaction">The open transaction to run the command on.
        /// Will ignore and create a new transaction if the object is null.</param>
        /// <returns>Prepared MPS entries.</returns>
        internal (IEnumerable<string> entries, string header) PrepareMpsOnlineExportBAAN30(List<MpsCargoWithPfields> entries, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { entries, transaction });
            ITransactionHelper tmpTransactionHelper = DataHelper.GetTransactionObject(transaction);
            var headerArray = new string[] {
                "Ansatt", "Pfelt1", "Pfelt2", "Pfelt3", "Pfelt4", "Pfelt5", "Ant", "Vrak", "dd/mm/yy", "Result"};
            var header = string.Join(";", headerArray);

            IEnumerable<string> result;
            try
            {
                // This builds semicolon-separated lines without padding. The P-fields are passed
                // as they are, so a value containing ';' would shift the columns.
                result = entries
                    .Select(x => new[] {
                            x.ExternalEmployeeId.ToString(),
                            x.PField1,
                            x.PField2,
                            x.PField3,
                            x.PField4,
                            x.PField5,
                            Convert.ToInt32(x.Quantity) >= 0 ? Convert.ToInt32(x.Quantity).ToString() : $"-{Math.Abs(Convert.ToInt32(x.Quantity))}",
                            Convert.ToInt32(x.Defects) >= 0 ? Convert.ToInt32(x.Defects).ToString() : $"-{Math.Abs(Convert.ToInt32(x.Defects))}",
                            x.Date.ToString("dd.MM.yy", CultureInfo.InvariantCulture),
                            x.Result.ToString("0.00", CultureInfo.GetCultureInfo("nb-NO")).NormalizeMinusSign(),
                        })
                    .Select(x => string.Join(";", x))
                    // We only ever produce a single chunk of entries, so we can convert it immediately. This will make sure the transaction body is completely run!
                    .ToArray();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    tmpTransactionHelper.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransactionHelper.FinalizeTransaction();
            }

            Log.TraceExit((result, header));
            return (result, header);
        }

        /// <summary>
        ///     Exports all untransferred MpsEntries to a file.
        /// </summary>
        /// <returns>The file name (or the start of it showing where multiple files may exists).</returns>
        public string ExportMpsEntries()
        {
            return ExportMpsEntries(null);
        }

        /// <summary>
        ///     Exports all untransferred MpsEntries to a file.
        /// </summary>
        /// <param name="transaction">The open transaction to run the command on.
        /// Will ignore and create a new transaction if the object is null.</param>
        /// <returns>>The file name (or the start of it showing where multiple files may exists).</returns>
        internal string ExportMpsEntries(ITransactionHelper transaction)
        {
            // This is the export sequence: read the target path and format, fetch untransferred
            // entries, write the file, then mark exactly the fetched entries as transferred. All
            // database steps share one transaction, but the file write is outside it. If marking
            // fails after the write, the transaction is aborted, yet the written lines stay in the
            // file.
            Log.TraceEntry(new { transaction });
            ITransactionHelper tmpTransactionHelper = DataHelper.GetTransactionObject(transaction);
            string fileName;
            try
            {
                // Path and format are validated before any entry is read. A missing or invalid
                // setting therefore fails the export before anything is written or marked.
                fileName = GetAndValidateMpsUtFilPathFromWtSystemThrowOnError(tmpTransactionHelper);
                var exportFormat = GetAndValidateMpsFormatFromWtSystemThrowOnError(tmpTransactionHelper);

                if (Log.IsDebugEnabled)
                    Log.Debug($"Exporting to file '{fileName}' using format '{exportFormat}'");

                #region ExportAnsattMpsEntries

                // This snapshot of entries is the one set both written and marked. Entries added
                // after this read stay untransferred for the next run.
                var entries = _mpsSqlDb.ListAllUntransferredMpsEntriesWithPfields(tmpTransactionHelper);

                if (Log.IsDebugEnabled)
                    Log.Debug($"Found {entries.Count} MPS entries to export.");

                // With no entries, no file is created or touched. The returned name is then the
                // configured path without a timestamp.
                if (entries.Any())
                {
                    // Only formats 13, 27 and 30 produce output here. The header is never written,
                    // because includeHeader is passed as false in every case.
                    switch (exportFormat)
                    {
                        case 13:
                            Log.Debug("Export format 13 = IMS");
                            var resultFromExportFormatIMS13 = PrepareMpsOnlineExportIMS13(entries, transaction);
                            // Formats 13 and 30 write a new timestamped file per run. The returned
                            // file name is this timestamped one, not the configured path.
                            fileName = AppendTimeStampToFileName(fileName);
                            WriteExportToFile(fileName, false, resultFromExportFormatIMS13);
                            break;
                        case 27:
                            Log.Debug($"Export format 27 = BAAN");
                            var resultFromExportFormatBAAN27 = PrepareMpsOnlineExportBAAN27(entries, transaction);
                            // Format 27 uses the configured path unchanged. Every run therefore
                            // appends to the same file.
                            WriteExportToFile(fileName, false, resultFromExportFormatBAAN27);
                            break;
                        case 30:
                            Log.Debug($"Export format 30 = BAAN EFD");
                            var resultFromExportFormatBAAN30 = PrepareMpsOnlineExportBAAN30(entries, transaction);
                            fileName = AppendTimeStampToFileName(fileName);
                            WriteExportToFile(fileName, false, resultFromExportFormatBAAN30);
                            break;
                        default:
                            throw new WinTidApplicationException("wt_system.mps_format is set to " + exportFormat +
                                                                 " which is not a supported MPS export format. Please check the configured value.");
                    }

                    Log.Debug("Marking MP entries as transferred");

                    // Marking uses the SequenceId of each exported entry. It runs on the same
                    // transaction as the read, so both commit or roll back together.
                    _mpsSqlDb.MarkEntriesAsTransferred(
                        entries.Select(x => x.SequenceId),
                        tmpTransactionHelper);

                    Log.Debug("All entries marked as transferred.");
                }

                #endregion
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    tmpTransactionHelper.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(fileName);
            return fileName;
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Take the UtFil and append a timeStamp to the fileName, but keep the same path and extension
        /// </summary>
        /// <param name="utfil">The file name used for the UtFildata</param>
        /// <returns>The UtFil with timeStamp on the filename</returns>
        private string AppendTimeStampToFileName(string utfil)
        {
            // The timestamp uses local time to the second. Two exports within the same second
            // produce the same name, and the second export appends to the first file.
            var timeStamp = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            // Directory and extension are kept, and the timestamp goes before the extension:
            // "out\mps.txt" becomes "out\mps-yyyyMMddHHmmss.txt". A bare file name gives an empty
            // directory, so the result stays relative.
            return Path.Combine(Path.GetDirectoryName(utfil) ?? "", Path.GetFileNameWithoutExtension(utfil) + "-" + timeStamp + Path.GetExtension(utfil));
        }

        /// <summary>
        ///     Writes the header and mps entries using the given stream.
        /// </summary>
        /// <param name="fileName">The name (and path) of the file to write to.</param>
        /// <param name="exportEntries">The export entries prepared.</param>
        /// <param name="includeHeader">Include the headers or not in file</param>
        private static void WriteExportToFile(string fileName, bool includeHeader, (IEnumerable<string> entries, string header) exportEntries)
        {
            Log.TraceEntry(fileName, includeHeader, exportEntries);
            // An existing file is appended to, while a missing one is created. CreateNew throws an
            // IOException if the file appears between the Exists check and the open.
            using (var fileStream = File.Exists(fileName)
                                    ? File.Open(fileName, FileMode.Append)
                                    : File.Open(fileName, FileMode.CreateNew))
            using (var textWriter = new StreamWriter(fileStream, Encoding.UTF8))
            {
                if (includeHeader)
                {
                    Log.Debug("Adding header to new file.");
                    textWriter.WriteLine(exportEntries.header);
                }

                // The entries may be a deferred LINQ query. In that case the formatting code runs
                // during this loop, not when the prepare method returned.
                foreach (var entry in exportEntries.entries)
                {
                    if (Log.IsDebugEnabled)
                        Log.Debug($" Entry:{entry}");
                    textWriter.WriteLine(entry);
                }
            }

            Log.Debug($"File write completed.");
            Log.TraceExit();
        }

        private (IEnumerable<string> entries, string header) PrepareMpsOnlineExportIMS13(List<MpsCargoWithPfields> entries, ITransactionHelper transaction)
        {
            // IMS lines carry no header. Null is returned as the header; it is never written
            // because includeHeader is false.
            string headerImsFormat = null; // you need to define it as null if IMS
            // Positions and companies are loaded once for the distinct position ids, not per
            // entry. Every entry's PositionId must be found in the loaded positions, or the
            // dictionary lookup below throws.
            var positionsId = entries.Select(x => x.PositionId).Distinct().ToList();
            var positions = new EmployeeService().ListPositionsByPositionIdsOrAll(positionsId, transaction, false).ToDictionary(x => x.PositionId, y => y);

            var companyService = new FirmaService();

            // fetching companies for positions of MPS records
            var companies = companyService.ListFirmsByPositionList(positionsId, transaction);
            // The first column is the position's SalaryId when PField1 equals the position's
            // CompanyId. Otherwise it is the GuestWorkerId of that company, which must exist in
            // companies. Result uses "0.##": 3.50 becomes "3.5" and 4 becomes "4". A null PField4
            // becomes an empty column.
            var result =
                entries.Select(x => (x.PField1 == positions[x.PositionId].CompanyId.ToString() ?
                                             positions[x.PositionId].SalaryId :
                                             companies[positions[x.PositionId].CompanyId].GuestWorkerId.ToString()) + ";" +
                                    $"{x.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)};{x.PField1};{x.PField3};{x.PField4 ?? ""};{x.Result:0.##};{x.Quantity};{x.Status}");
            return (result, headerImsFormat);
        }

        #region private validation methods

        /// <summary>
        /// Get and validate the MpsFormat from the wtSystem.
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private int GetAndValidateMpsFormatFromWtSystemThrowOnError(ITransactionHelper transaction)
        {
            // The format is stored as text and must parse as an integer. Parsing happens here, so
            // a bad value fails before any export work.
            var mpsFormatFromDb = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.mps_format, transaction);
            if (mpsFormatFromDb == null)
                throw new WinTidApplicationException(
                    "wt_system.mps_format is not set in wt_system table. Please add it with correct number of the format to use for MPS exports.");
            if (string.IsNullOrWhiteSpace(mpsFormatFromDb.Value))
                throw new WinTidApplicationException(
                    "wt_system.mps_format exists in wt_system byt is empty or whitespace only. Please ensure it contains the number of the format to use for MPS exports.");

            int exportFormat;
            // int.TryParse uses the current culture and allows surrounding whitespace. " 27 " is
            // therefore accepted as 27.
            if (!int.TryParse(mpsFormatFromDb.Value, out exportFormat))
                throw new WinTidApplicationException("wt_system.mps_format is set to " + mpsFormatFromDb.Value +
                                                     " which cannot be successfully converted into a number. Please check the configured value.");
            return exportFormat;
        }

        /// <summary>
        /// Get and Validate the MpsUtFilPath from the wtSystem
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private string GetAndValidateMpsUtFilPathFromWtSystemThrowOnError(ITransactionHelper transaction)
        {
            var mpsUtFilUri = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.mps_utfil, transaction);
            if (mpsUtFilUri == null)
                throw new WinTidApplicationException(
                    "wt_system.mps_utfil is not set in wt_system table. Please add it with correct path to where the MPS export file should be created.");
            if (string.IsNullOrWhiteSpace(mpsUtFilUri.Value))
                throw new WinTidApplicationException(
                    "wt_system.mps_utfil exists in wt_system but is empty or whitespace only. Please add it with correct path to where the MPS export file should be created.");

            // Only the directory part is checked. A bare file name has no directory and passes,
            // and the file is then created relative to the process working directory. The file
            // itself may or may not exist yet.
            var directory = Path.GetDirectoryName(mpsUtFilUri.Value);
            // A directory the process cannot read is reported as not existing, so both cases give
            // the same error.
            if (!string.IsNullOrEmpty(directory) && !new DirectoryInfo(directory).Exists)
                throw new WinTidApplicationException("wt_system.mps_utfil specifies path " + directory +
                                                     " which does not exist or the wintid process does not have access. Please check the specified path.");
            return mpsUtFilUri.Value;
        }

        #endregion
        #endregion
    }
}
