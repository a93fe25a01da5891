/*
 * Turns a report XML document into a ClosedXML workbook by walking a tree of XMLTarget
 * descriptions. ConvertXMLToExcelDefault builds a default target tree and a sheet name from the
 * document, ConvertXMLToExcelFromTargets saves the result to a file, and
 * ConvertXMLToExcelFromOptions does the conversion itself. HandleXmlTarget and
 * HandleXMLTargetRowsAndCells call each other recursively and share one XMLExcelPackage, which
 * holds the worksheet, the active row, the row count and the next cell index. Each matched node's
 * text is typed as a number, a time or text before it is written, and column and page styles are
 * applied only after all rows are written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ClosedXML.Excel;
using Calmeria.Cargo;
using Calmeria.Cargo.Rapportering.XML;
using Calmeria.Resources;
using Calmeria.Service.Rapportering;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Rapportering.Excel
{
    /// <summary>
    /// Keeps no conversion state in fields; all state for one conversion lives in the
    /// XMLExcelPackage created in ConvertXMLToExcelFromOptions.
    /// </summary>
    public class XMLToExcelParser
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(XMLToExcelParser));

        public void ConvertXMLToExcelDefault(XmlDocumentSerializable doc, string filePath, RapportTypeEnum type)
        {
            Log.TraceEntry(doc, filePath, type);
            // Errors are logged and rethrown with a bare throw, which keeps the original stack
            // trace; the other two public methods follow the same pattern.
            try
            {
                var worksheetName = this.GetReportWorksheetName(doc);
                var defaultTarget = this.GetDefaultXMLTarget();
                // The default layout fits the sheet one page wide and sets no column styles or
                // auto-sizing.
                var options = new XmlToExcelOptions
                {
                    FitColumnsOnPage = true,
                    SheetName = worksheetName,
                    Target = defaultTarget
                };

                this.ConvertXMLToExcelFromTargets(doc, filePath, type, options);
                Log.TraceExit();
            }
            catch (System.Exception ex)
            {
                Log.TraceCatch("Failed converting xml to excel for a default report xml scheme", ex);
                throw;
            }
        }

        public void ConvertXMLToExcelFromTargets(XmlDocumentSerializable doc, string filePath, RapportTypeEnum reportType, XmlToExcelOptions options)
        {
            Log.TraceEntry(doc, filePath, reportType, options);
            try
            {
                // ConvertXMLToExcelFromOptions returns the workbook unsaved; this method only adds
                // the SaveAs to filePath.
                var workbook = this.ConvertXMLToExcelFromOptions(doc, reportType, options);
                workbook.SaveAs(filePath);
                Log.TraceExit();
            }
            catch (System.Exception ex)        
            {
                Log.TraceCatch("Failed saving xml to excel for target xml scheme", ex);
                throw;
            }
        }

        public XLWorkbook ConvertXMLToExcelFromOptions(XmlDocumentSerializable doc, RapportTypeEnum reportType, XmlToExcelOptions options)
        {
            Log.TraceEntry(doc, reportType, options);
            try
            {
                // The walk starts at the parent of the first node that matches the root target's
                // name, so the root target can select itself by name relative to that base. The
                // same node is kept as BaseNode for targets with UseAbsolutePath.
                var parentNode = doc.SelectSingleNode(options.Target.NodeName).ParentNode;
                var workbook = new XLWorkbook();
                var sanitizedWorksheetName = this.GetSanitizedWorkSheetName(options.SheetName);
                var worksheet = workbook.AddWorksheet(sanitizedWorksheetName);

                // RowCount 0 means no row has been used yet, and HandleAddingXmlRow reads it to
                // pick the first row.
                var package = new XMLExcelPackage
                {
                    ReportType = reportType,
                    Worksheet = worksheet,
                    RowCount = 0,
                    Options = options,
                    BaseNode = parentNode
                };

                this.HandleXmlTarget(options.Target, package.BaseNode, package);
                // Styles run after all rows exist because AdjustToContents measures cells that are
                // already filled.
                this.HandleXmlWorkbookStyles(options, package);

                Log.TraceExit(workbook);
                return workbook;
            }
            catch (System.Exception ex)
            {
                Log.TraceCatch("Failed converting xml to excel for target xml scheme", ex);
                throw;
            }
        }

        /// <summary>
        /// Moves the cursor to the next worksheet row and resets the cell index. ClosedXML rows are
        /// 1-based, so RowCount is the number of the last row used: with RowCount 2 the active row
        /// becomes row 3 and RowCount becomes 3. ActiveRowCellIndex is 0-based and gets +1 wherever
        /// a cell is addressed.
        /// </summary>
        private void HandleAddingXmlRow(XMLExcelPackage package)
        {
            if (package.RowCount == 0)
            {
                package.ActiveRow = package.Worksheet.FirstRow();
                package.RowCount = 1;
            }
            else
            {
                package.ActiveRow = package.Worksheet.Row(package.RowCount + 1);
                package.RowCount += 1;
            }
            package.ActiveRowCellIndex = 0;
        }

        /// <summary>
        /// Writes one cell per node under parentNode that matches the target's name, all in the
        /// active row and left to right. Returns false only when SelectNodes gives null; an empty
        /// match list still returns true.
        /// </summary>
        private bool TryAddingXmlCells(XMLTarget target, XmlNode parentNode, XMLExcelPackage package)
        {
            var rowNodes = parentNode.SelectNodes(target.NodeName);

            if (rowNodes == null)
            {
                return false;
            }

            // ColSpan takes precedence over ColSpacing, and with neither set each node takes one
            // column.
            var colspan = target.ColSpan != null;
            var colSpacing = target.ColSpacing != null;
            var startIndex = colspan ? package.ActiveRow.RowNumber() : 0;

            foreach (XmlNode node in rowNodes)
            {
                this.AddRowCellData(node, package, target);

                // Example with ColSpan 3 and the cell index at 0: the value goes to column 1,
                // columns 1 to 3 are merged, and the next node starts at index 3, which is column
                // 4.
                if (colspan)
                {
                    package.Worksheet.Range(startIndex, package.ActiveRowCellIndex + 1, startIndex, package.ActiveRowCellIndex + target.ColSpan.Value).Merge(false);
                    package.ActiveRowCellIndex += target.ColSpan.Value;
                }
                else if (colSpacing)
                {
                    package.ActiveRowCellIndex += target.ColSpacing.Value;
                }
                else
                {
                    package.ActiveRowCellIndex += 1;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the target's font, border and page break settings to the whole active row, which
        /// is the last row that the target or its children moved to. A null Style means no styling
        /// is applied.
        /// </summary>
        private void HandleXMLTargetStylesForActiveRow(XMLTarget target, XMLExcelPackage package)
        {
            if (target.Style == null)
            {
                return;
            }

            if (target.Style.Bold)
            {
                package.ActiveRow.Style.Font.SetBold(target.Style.Bold);
            }
            if (target.Style.FontSize.HasValue)
            {
                package.ActiveRow.Style.Font.SetFontSize(target.Style.FontSize.Value);
            }
            // Underline is drawn as a thick black bottom border on the row, not as a font
            // underline.
            if (target.Style.Underline)
            {
                package.ActiveRow.Style.Border.SetBottomBorder(XLBorderStyleValues.Thick);
                package.ActiveRow.Style.Border.SetBottomBorderColor(XLColor.Black);
            }
            if (target.Style.PageBreak)
            {
                package.ActiveRow.AddHorizontalPageBreak();
            }
        }

        /// <summary>
        /// Runs one target in a fixed order: an optional new row, blank rows before, cells from the
        /// matching nodes, an extra row if cells were found, the child targets, and then blank rows
        /// after. With parseChildren false the children are skipped so that the recurring path in
        /// HandleXmlTarget can run them itself.
        /// </summary>
        private void HandleXMLTargetRowsAndCells(XMLTarget target, XmlNode parentNode, XMLExcelPackage package, bool parseChildren = true)
        {
            if (target.AddRow)
            {
                this.HandleAddingXmlRow(package);
            }

            if (target.Style?.NrOfRowsToAddBefore != null)
            {
                for (int i = 0; i < target.Style.NrOfRowsToAddBefore.Value; i++)
                {
                    this.HandleAddingXmlRow(package);
                }
            }

            // Because of short-circuiting, TryAddingXmlCells runs only when AddCells is set, and
            // the extra row is added only when it returned true.
            if (target.AddCells && this.TryAddingXmlCells(target, parentNode, package) && target.Style?.AddRowAfterIfTargetFound == true)
            {
                this.HandleAddingXmlRow(package);
            }

            if (parseChildren && !target.Nodes.IsNullOrEmpty())
            {
                // Children are resolved under the first node matching this target's name, searched
                // from BaseNode with UseAbsolutePath or from parentNode otherwise.
                var targetsParent = target.UseAbsolutePath ? package.BaseNode.SelectSingleNode(target.NodeName) : parentNode.SelectSingleNode(target.NodeName);

                target.Nodes.ForEach(x => this.HandleXmlTarget(x, targetsParent, package));
            }

            if (target.Style?.NrOfRowsToAddAfter != null)
            {
                for (int i = 0; i < target.Style.NrOfRowsToAddAfter.Value; i++)
                {
                    this.HandleAddingXmlRow(package);
                }
            }
        }

        /// <summary>
        /// A recurring target repeats its own rows and cells, plus each child target evaluated
        /// against the current node, once per matching node. A plain target runs once against
        /// parentNode, including its children. Styles are applied after each target has moved the
        /// cursor, so they land on the last active row.
        /// </summary>
        private void HandleXmlTarget(XMLTarget target, XmlNode parentNode, XMLExcelPackage package)
        {
            if (target.Recurring)
            {
                var nodes = target.UseAbsolutePath ? package.BaseNode.SelectNodes(target.NodeName) : parentNode.SelectNodes(target.NodeName);

                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        // The recurring target's own cells are resolved against parentNode, not
                        // the current node. Passing false stops the children from also running
                        // through the first-match path.
                        this.HandleXMLTargetRowsAndCells(target, parentNode, package, false);

                        foreach (var childTarget in target.Nodes)
                        {
                            this.HandleXMLTargetRowsAndCells(childTarget, node, package);
                            this.HandleXMLTargetStylesForActiveRow(childTarget, package);
                        }
                        this.HandleXMLTargetStylesForActiveRow(target, package);
                    }
                }
            }
            else
            {
                this.HandleXMLTargetRowsAndCells(target, parentNode, package);
                this.HandleXMLTargetStylesForActiveRow(target, package);
            }
        }

        /// <summary>
        /// Finds the first CellFormatInfo whose CellRange contains the 1-based column about to be
        /// written. Returns true only when that entry is decimal and the text parses under the
        /// current thread culture, and in that case writes the decimal. Otherwise any NumberFormat
        /// is set on the cell and false is returned, so AddRowCellData still writes the value.
        /// </summary>
        private bool TryFormatCellFromOptions(XMLExcelPackage package, XMLTarget target, string value)
        {
            var formatInfo = target.CellFormatInfo?
                .FirstOrDefault(x => x.CellRange.FallsIntoRange(package.ActiveRowCellIndex + 1));

            if (formatInfo == null)
            {
                return false;
            }

            if (formatInfo.IsDecimal && decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Threading.Thread.CurrentThread.CurrentCulture, out decimal number))
            {
                this.SetCellValueForActiveRowAndCell(package, number);
                return true;
            }
            else if (!string.IsNullOrEmpty(formatInfo.NumberFormat))
            {
                package.ActiveRow.Cell(package.ActiveRowCellIndex + 1).Style.NumberFormat.Format = formatInfo.NumberFormat;
            }

            return false;
        }

        /// <summary>
        /// Counts commas and periods separately: "1,234,567" or "1.2.3" makes the caller keep the
        /// value as text, while "1.234,5" has one of each and passes.
        /// </summary>
        private bool FieldHasMultipleSeparators(string field)
        {
            var chars = field.ToCharArray();
            if (chars.Where(x => x == ',').Count() > 1)
            {
                return true;
            }
            if (chars.Where(x => x == '.').Count() > 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses the cell type in this order: blank text, configured format, repeated separators,
        /// plain number, time, and finally text.
        /// </summary>
        private void AddRowCellData(XmlNode node, XMLExcelPackage package, XMLTarget target)
        {
            // Blank values are still written, so the cell is set even when it is empty.
            var sanitizedValue = node.InnerText.EscapeExcelMacroInjection().Trim();
            if (string.IsNullOrWhiteSpace(sanitizedValue))
            {
                this.SetCellValueForActiveRowAndCell(package, sanitizedValue);
                return;
            }

            if (this.TryFormatCellFromOptions(package, target, sanitizedValue))
            {
                return;
            }

            if (this.FieldHasMultipleSeparators(sanitizedValue)) {
                this.SetCellValueForActiveRowAndCell(package, sanitizedValue);
                return;
            }

            // Commas are treated as decimal points and the text is parsed with the invariant
            // culture, so "12,5" and "12.5" both become 12.5.
            if (double.TryParse(sanitizedValue.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out var number))
            {
                this.SetCellValueForActiveRowAndCell(package, number);
                return;
            }
            else if (this.TrySettingCellDataByParsingTimeFormat(package, sanitizedValue))
            {
                return;
            }
            else
            {
                this.SetCellValueForActiveRowAndCell(package, sanitizedValue);
            }
        }

        /// <summary>
        /// Handles values with a colon, such as "7:30". The Vakanser, Tidkoder and
        /// Projektprislistor report types keep these as text. For other report types the value must
        /// parse as a number once the colons become commas. That parse result is only a check: the
        /// value written comes from DataHelper.KonverterTidString2Double100Deler.
        /// </summary>
        private bool TrySettingCellDataByParsingTimeFormat(XMLExcelPackage package, string value)
        {
            if (!value.Contains(":"))
            {
                return false;
            }

            if (package.ReportType == RapportTypeEnum.Vakanser
                || package.ReportType == RapportTypeEnum.Tidkoder
                || package.ReportType == RapportTypeEnum.Projektprislistor)
            {
                this.SetCellValueForActiveRowAndCell(package, value);
                return true;
            }

            if (!double.TryParse(value.Replace(":", ","), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out var number))
            {
                return false;
            }

            var parsedValue = DataHelper.KonverterTidString2Double100Deler(value, ":");

            this.SetCellValueForActiveRowAndCell(package, parsedValue);
            return true;
        }

        /// <summary>
        /// Writes to the active row at the cursor column, where ActiveRowCellIndex 0 is column 1.
        /// </summary>
        private void SetCellValueForActiveRowAndCell(XMLExcelPackage package, XLCellValue value)
        {
            package.ActiveRow.Cell(package.ActiveRowCellIndex + 1).Value = value;
        }

        /// <summary>
        /// GetReportWorksheetName uses this limit to decide whether the header text can be the
        /// sheet name.
        /// </summary>
        public const int MaxLengthWorkSheetName = 31;
        /// <summary>
        /// Replaces a blank name with WinTid.Report and removes every : \ / ? * [ ] character,
        /// which AddWorksheet would reject.
        /// </summary>
        private string GetSanitizedWorkSheetName(string sheetName)
        {
            var illegalCharactersInWorksheetName = new List<string>();
            illegalCharactersInWorksheetName.Add(":");
            illegalCharactersInWorksheetName.Add("\\");
            illegalCharactersInWorksheetName.Add("/");
            illegalCharactersInWorksheetName.Add("?");
            illegalCharactersInWorksheetName.Add("*");
            illegalCharactersInWorksheetName.Add("[");
            illegalCharactersInWorksheetName.Add("]");

            var sanitizedSheetName = sheetName;
            if (string.IsNullOrWhiteSpace(sanitizedSheetName))
            {
                sanitizedSheetName = WinTid.Report;
            }

            foreach (var illegalChar in illegalCharactersInWorksheetName)
            {
                sanitizedSheetName = sanitizedSheetName.Replace(illegalChar, "");
            }

            return sanitizedSheetName;
        }

        /// <summary>
        /// Uses the trimmed, escaped text of Rapport/header when it is at most 31 characters long;
        /// a missing or longer header gives WinTid.Report.
        /// </summary>
        private string GetReportWorksheetName(XmlDocumentSerializable doc)
        {
            var headerNode = doc.SelectSingleNode("Rapport/header");
            if (headerNode != null)
            {
                var headerValue = headerNode.InnerText.EscapeExcelMacroInjection().Trim();
                if (headerValue.Length <= MaxLengthWorkSheetName)
                {
                    return headerValue;
                }
            }

            return WinTid.Report;
        }

        private void HandleXmlWorkbookStyles(XmlToExcelOptions options, XMLExcelPackage package)
        {
            // Column-specific widths are set first, and FitAllColumnsToContents may then resize
            // every used column again.
            this.HandleXmlWorkbookColumnStyles(options, package);

            if (options.FitColumnsOnPage)
            {
                package.Worksheet.PageSetup.SetPagesWide(1);
            }

            if (options.FitAllColumnsToContents)
            {
                package.Worksheet.ColumnsUsed().AdjustToContents();
            }
        }

        /// <summary>
        /// Only styles with TargetColumnNr set are applied, each to that 1-based column. When both
        /// AdjustColumnToContents and ColumnWidth are set, the fixed width is applied last and
        /// wins.
        /// </summary>
        private void HandleXmlWorkbookColumnStyles(XmlToExcelOptions options, XMLExcelPackage package)
        {
            if (options.Styles.IsNullOrEmpty())
            {
                return;
            }

            var columnSpecificStyles = options.Styles.Where(x => x.TargetColumnNr.HasValue);

            foreach (var style in columnSpecificStyles)
            {
                var column = package.Worksheet.Column(style.TargetColumnNr.Value);

                if (style.AdjustColumnToContents)
                {
                    column.AdjustToContents();
                }

                if (style.ColumnWidth.HasValue)
                {
                    column.Width = style.ColumnWidth.Value;
                }
            }
        }

        /// <summary>
        /// Builds the tree used by ConvertXMLToExcelDefault: a root on Rapport that adds one row
        /// but no cells, followed by five children in a fixed order.
        /// </summary>
        public XMLTarget GetDefaultXMLTarget()
        {
            var defaultTarget = new XMLTarget
            {
                AddRow = true,
                AddCells = false,
                NodeName = "Rapport",
                Nodes = new List<XMLTarget>()
            };
            // The AddRowAfterIfTargetFound flag is set on the object DeepCopy returns, not on
            // DefaultXMLTargets.DefaultXMLTargetBoldPeriod itself; the other four children are
            // added as they are.
            var defaultTargetBoldPeriod = DefaultXMLTargets.DefaultXMLTargetBoldPeriod.DeepCopy();
            defaultTargetBoldPeriod.Style.AddRowAfterIfTargetFound = true;

            defaultTarget.Nodes.Add(DefaultXMLTargets.DefaultXMLTargetBoldHeader);
            defaultTarget.Nodes.Add(DefaultXMLTargets.DefaultXMLTargetBoldGenerated);
            defaultTarget.Nodes.Add(defaultTargetBoldPeriod);
            defaultTarget.Nodes.Add(DefaultXMLTargets.DefaultXMLTargetDataHeader);
            defaultTarget.Nodes.Add(DefaultXMLTargets.DefaultXMLTargetRow);

            return defaultTarget;
        }
    }
}
