/*
 * Merges the row files that export workers left in the temp folder named by id, sorts the rows and
 * writes them in the configured format, returning a summed result. Consolidate drives the flow: it
 * reads every file in that folder through UtleggReader and stamps transaction ids when the setup
 * uses a counter. It then either pushes JSON rows to the API tables or sorts them and hands them
 * to WriteDataToFile, which picks the XML, JSON-file, JSON-API or flat-file writer. Setups of type
 * C with sort rules are ordered by a Dynamic LINQ string and may be split into one file per group.
 * Cleanup is a separate call that removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Xml;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Integration.Export
{
    /// <summary>
    /// Consolidates the results of the Export Job that have been written to temporary files by each worker in the
    /// online export job (<see cref="OnlineManualExportJob"/>). Will sort and write the final export file that
    /// customers of Daglig/Sanntidsdata can download from their Integration Portal.
    /// 
    /// Also responsible for cleanup of temporary files.
    /// This is meant to be run from a single worker in a background process after all export workers are done.
    /// </summary>
    public class UtleggConsolidator
    {
        /// <summary>
        /// Checks for temporary export files and joins them before performing a final sorting.
        /// </summary>
        /// <param name="id">A unique ID informing what temporary folder we should look into.</param>
        /// <param name="exportService">Service class that handles the rest of the exporting job logic given the
        /// data has been properly enriched in the different worker threads</param>
        public double Consolidate(string id, ExportService exportService, ManualExportCargo mec, ExportSetupCargo esc, int exportRowCount)
        {
            // Throws DirectoryNotFoundException when the folder is missing; an existing but empty
            // folder is rejected on the next line.
            var files = VerifyDirectoryExistsAndReturnFiles(id);
            if (files.Length == 0) throw new FileNotFoundException("found the specified directory, but it did not contain any files. Aborting.");
            var data = new List<IExportCargo>();
            var headerAdded = false;
            foreach (var file in files)
            {
                // Each reader reads and closes its file inside the constructor, so Data is
                // complete once it is built.
                var reader = new UtleggReader(file.FullName);
                if (!headerAdded) headerAdded = true;
                data.AddRange(reader.Data);
            }

            double exportTotal = 0;

            if (!headerAdded) return exportTotal;

            // Ids are assigned while rows are still in file-read order, before any sorting, so the
            // ids follow the worker files and not the final sort order.
            SetTransactionCounterIdOnRowsIfUsed(esc, exportRowCount, data);
            
            if (esc.IsJsonFormat && esc.ExportTransferOptionEnum == ExportSetupTransfer.API)
            {
                // No file name is passed because the API path stores records in export tables and
                // never opens a file.
                ConsolidateJsonDataExportToApi(null, SortExportData(data, esc), mec, esc, exportService);

                // The total is a sum, so passing the unsorted list gives the same value as the
                // sorted one.
                return CalcResult(data);
            }
            // Builds a Dynamic LINQ order string from the sort rules taken in SortOrder order,
            // with SortType 0 mapped to ASC and any other value to DESC. For example, rules
            // {SortOrder 1, type 0} and {SortOrder 2, type 1} become "fieldA ASC, fieldB DESC",
            // where the field names come from MapExportSortingToVarious. The Cast throws if any
            // row is not a VariousExportCargo.
            if (esc.SetupType == ExportTypeEnum.C.ToString() && esc.SetupSorting.Count > 0)
            {
                // Transforming to VariousExportCargo to use Dynamic Linq
                var variousData = data.Cast<VariousExportCargo>()
                    .AsQueryable()
                    .OrderBy(string.Join(", ", esc.SetupSorting.OrderBy(x => x.SortOrder)
                    .Select(setupSort => new { setupSort, sortOrder = setupSort.SortType == 0 ? "ASC" : "DESC" })
                    .Select(a => new { a.setupSort, a.sortOrder, sortField = IntegrationFormatsConstants.MapExportSortingToVarious[(ExportSetupSortingCriteriaEnum)a.setupSort.Criteria] })
                    .Select(a => $"{a.sortField} {a.sortOrder}")
                    .ToArray()))
                    .ToList();

                if (mec.File.HasFileNumberTag())
                {
                    // If a sorting is set to Generate new file, do it here before writing to file
                    if (esc.SetupSorting.Any(x => x.GenerateNewFile))
                    {
                        var sortGenerateNewFieldNames = esc.SetupSorting
                            .Where(x => x.GenerateNewFile)
                            .Select(setup => IntegrationFormatsConstants.MapExportSortingToVarious[(ExportSetupSortingCriteriaEnum)setup.Criteria])
                            .ToList();
                        // Groups the already sorted rows by the fields of every rule marked
                        // GenerateNewFile and writes each distinct key combination to its own
                        // file. Enumerable grouping keeps groups in order of first appearance and
                        // keeps the rows inside each group in sorted order.
                        foreach (dynamic group in variousData.AsQueryable().GroupBy("new (" + string.Join(", ", sortGenerateNewFieldNames.ToArray()) + ")", "it").Select("new (it.Key as Key, it as Values)"))
                        {
                            WriteDataToFile(mec.File.ToString(), group.Values, mec, esc, exportService);
                            // Incremented after each group, so the next group is written under the
                            // next file number.
                            mec.File.FileNumber++;
                        }
                        // Returns early, so the single-file write below is skipped once the data
                        // has been split.
                        exportTotal = CalcResult(data);
                        return exportTotal;
                    }
                }                

                // If no setup is to generate new files, proceed as normal to write all data to one file
                WriteDataToFile(mec.File.ToString(), variousData, mec, esc, exportService);
            }
            else
            {
                // Without C-type sort rules, rows are ordered by PositionIdString, with Date as
                // the tie-breaker.
                var sorted = data.OrderBy(x => x.PositionIdString).ThenBy(x => x.Date).ToList();
                WriteDataToFile(mec.File.ToString(), sorted, mec, esc, exportService);
            }

            exportTotal = CalcResult(data);
            return exportTotal;
        }

        /// <summary>
        /// XML is checked first, so a setup flagged as XML wins over any JSON setting. A JSON setup
        /// with neither FileArea nor API transfer falls through to the flat-file writer.
        /// </summary>
        private void WriteDataToFile(string fileName,
            IEnumerable<IExportCargo> sorted,
            ManualExportCargo mec, ExportSetupCargo esc,
            ExportService exportService)
        {
            if (esc.IsXmlFormat)
            {
                ConsolidateXmlDataToFile(fileName, sorted, mec, esc, exportService);
            }
            else if (esc.IsJsonFormat && esc.ExportTransferOptionEnum == ExportSetupTransfer.FileArea)
            {
                ConsolidateJsonDataToFile(fileName, sorted, mec, esc, exportService);
            }
            else if (esc.IsJsonFormat && esc.ExportTransferOptionEnum == ExportSetupTransfer.API)
            {
                ConsolidateJsonDataExportToApi(fileName, sorted, mec, esc, exportService);
            }
            else
            {
                ConsolidateFlatFileData(fileName, sorted, mec, esc, exportService);
            }
        }

        private static void SetTransactionCounterIdOnRowsIfUsed(ExportSetupCargo esc, int exportRowCount, IEnumerable<IExportCargo> sorted)
        {
            if (esc.HasTransactionCounter)
            {
                var grunndataService = new GrunndataService();
                // IncrementTransactionCounter is called with exportRowCount, and each row then
                // takes the next value from the returned object through GetNextValue.
                var tran = grunndataService.IncrementTransactionCounter(exportRowCount);

                foreach (var row in sorted)
                {
                    row.TransactionId = tran.GetNextValue();
                }
            }
        }

        /// <summary>
        /// Applies the same ordering as Consolidate, but materialises the result into a list for
        /// the JSON-to-API path, which does not go through WriteDataToFile.
        /// </summary>
        private static IList<IExportCargo> SortExportData(List<IExportCargo> data, ExportSetupCargo esc)
        {
            if (esc.SetupType == ExportTypeEnum.C.ToString() && esc.SetupSorting.Count > 0)
            {
                // Transforming to VariousExportCargo to use Dynamic Linq
                var variousData = data.Cast<VariousExportCargo>()
                    .AsQueryable()
                    .OrderBy(string.Join(", ", esc.SetupSorting.OrderBy(x => x.SortOrder)
                        .Select(setupSort => new { setupSort, sortOrder = setupSort.SortType == 0 ? "ASC" : "DESC" })
                        .Select(a => new { a.setupSort, a.sortOrder, sortField = IntegrationFormatsConstants.MapExportSortingToVarious[(ExportSetupSortingCriteriaEnum)a.setupSort.Criteria] })
                        .Select(a => $"{a.sortField} {a.sortOrder}")
                        .ToArray()));
                return variousData.Cast<IExportCargo>().ToList();
            }

            return data.OrderBy(x => x.PositionIdString).ThenBy(x => x.Date).ToList();
        }

        /// <summary>
        /// Adds up each VariousExportCargo row's result according to its own ExportResultOption.
        /// double.MinValue marks a missing value and is skipped. Any row of another type sets the
        /// running total back to zero.
        /// </summary>
        private static double CalcResult(IEnumerable<IExportCargo> data)
        {
            double exportTotal = 0;
            foreach (var row in data)
            {
                var cm = row as VariousExportCargo;
                if (cm != null)
                {
                    switch (cm.ExportResultOption)
                    {
                        case ExportResultIn.LeaveResultEmpty:
                            break;
                        case ExportResultIn.Days:
                            // Day results are added without rounding.
                            if (cm.ResultInDays != double.MinValue)
                            {
                                exportTotal += cm.ResultInDays;
                            }
                            break;
                        case ExportResultIn.UseCategorySetting:
                        case ExportResultIn.Hours:
                            if (cm.Result != double.MinValue)
                            {
                                // Each hour result is rounded to two decimals before it is added,
                                // so 7.456 and 2.333 sum to 7.46 + 2.33 = 9.79.
                                exportTotal += Math.Round(cm.Result, 2);
                            }
                            break;
                    }
                }
                else //export type is fraværsanalyse
                    exportTotal = 0;
            }
            return exportTotal;
        }

        public void Cleanup(string id)
        {
            // Uses the same Path.GetTempPath()/id location as VerifyDirectoryExistsAndReturnFiles;
            // the delete is recursive and does nothing if the folder is already gone.
            var dir = new DirectoryInfo(Path.Combine(Path.GetTempPath(), id));
            if (dir.Exists)
            {
                dir.Delete(true);
            }
        }

        private static FileInfo[] VerifyDirectoryExistsAndReturnFiles(string id)
        {
            var tmpUtleggPath = Path.Combine(Path.GetTempPath(), id);
            var dir = new DirectoryInfo(tmpUtleggPath);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Directory " + tmpUtleggPath + " does not exist or is inaccessible. Can not continue.");
            }
            // Returns every top-level file with no name filter, so any file placed in the folder
            // is read as export data.
            return dir.GetFiles();
        }

        private void ConsolidateFlatFileData(string fileName, IEnumerable<IExportCargo> data, ManualExportCargo mec, ExportSetupCargo esc,
            ExportService exportService)
        {
            // Materialised once, because the rows are counted twice and enumerated once below.
            data = data.ToList();
            var exportStream = exportService.PrepareExportFile(fileName, esc);
            // A null stream makes the method return without writing anything and without an error.
            if(exportStream == null) return;

            // The false argument frames the header; the call at 232 passes true to frame the
            // footer, and both receive the row count.
            var header = exportService.FrameHeader(mec, esc, data.Count(), false, null);
            if (!string.IsNullOrEmpty(header))
                exportService.WriteToExportfile(exportStream, header + Environment.NewLine, esc.FileEncode);

            var exportType = (ExportTypeEnum)Enum.Parse(typeof(ExportTypeEnum), esc.SetupType);
            var exportSetupFormats = new ExportSetupService().GetExportSetupFormat(esc.SetupId);
            // Row numbers passed to CreateDataRecord start at 1.
            var rowNumber = 1;
            foreach (var row in data)
            {
                var rowResult = exportService.CreateDataRecord(row, mec, esc, exportType, exportSetupFormats, rowNumber)
                                + Environment.NewLine;
                exportService.WriteToExportfile(exportStream, rowResult, esc.FileEncode);
                rowNumber++;
            }

            var footer = exportService.FrameHeader(mec, esc, data.Count(), true, null);
            // Cleared after the footer is framed, so each file in the per-group loop starts with
            // the flag false.
            exportService.IsLopenummerIncreased = false;
            if (!string.IsNullOrEmpty(footer))
                exportService.WriteToExportfile(exportStream, footer + Environment.NewLine, esc.FileEncode);
            // The setup's own footer text is written last, with no newline appended.
            if (!string.IsNullOrEmpty(esc.Footer))
                exportService.WriteToExportfile(exportStream, esc.Footer, esc.FileEncode);

            exportStream.Close();
        }

        private void ConsolidateXmlDataToFile(string fileName,
            IEnumerable<IExportCargo> data,
            ManualExportCargo mec,
            ExportSetupCargo esc, ExportService exportService)
        {
            data = data.ToList();
            var settings = new XmlWriterSettings {Indent = true};
            // Disposing the writer at the end of the using block flushes the indented XML to the
            // file.
            using (var exportStream = XmlWriter.Create(fileName, settings))
            {
                exportService.CreateXmlExportFile(exportStream, mec, esc, data);
            }
        }

        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Is expected to be executed outside of any existing transactions. Will add rows to api_export tables.")]
        private void ConsolidateJsonDataExportToApi(string fileName, IEnumerable<IExportCargo> sorted,
            ManualExportCargo mec, ExportSetupCargo esc, ExportService exportService)
        {
            var list = new List<IApiExportRecord>();
            if (esc.IsAbsenceExport)
            {
                // Absence setups cast every row to AbsenceExportCargo and various setups to
                // VariousExportCargo; a row of the other type throws InvalidCastException.
                list.AddRange(sorted.Select(x => ApiExportAbsenceRecord.FromAbsenceExportCargo((AbsenceExportCargo)x, esc.SetupId)));
            }
            else if (esc.IsVariousExport)
            {
                list.AddRange(sorted.Select(x => ApiExportVariousRecord.FromVariousExportCargo((VariousExportCargo)x, esc.SetupTypeEnum, esc.SetupId)));
            }
            else
            {
                throw new NotSupportedException($"Only export types A, P, C and L are supported for exporting json to api. Export type was {esc.SetupTypeEnum}");
            }

            var service = new ExportToApiService();
            // Records are first added to the export table, then the following call sends the new
            // records to the external API, so the order of these two calls matters.
            service.AddExportRecordsToExportTable(list, esc);
            service.ExportNewRecordsToExternalApi(esc);
        }

        private void ConsolidateJsonDataToFile(string fileName,
            IEnumerable<IExportCargo> data,
            ManualExportCargo mec, ExportSetupCargo esc, ExportService exportService)
        {
            var exportStream = exportService.PrepareExportFile(fileName, esc);
            if(exportStream == null) return;

            var dataList = data.ToList();

            // The whole list is serialised into one string and written in a single call.
            var serializedData = exportService.GetExportDataAsJson(dataList, esc, mec);
            exportService.WriteToExportfile(exportStream, serializedData, esc.FileEncode);
            exportStream.Close();
        }
    }
}
