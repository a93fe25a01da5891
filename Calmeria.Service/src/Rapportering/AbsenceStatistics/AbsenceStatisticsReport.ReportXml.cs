/*
 * Turns computed absence statistics into the report's XML and also holds helpers that measure
 * absence streaks and sort them into duration buckets. GenerateAbsenceStatisticsReportXml writes
 * the title elements and a Tabell of Row/Columns elements from ResultCargoList, then appends five
 * bold total rows through TotalRow from the class's accumulated _total* fields; CreateColumn
 * builds every cell. PlaceAbsence adds hours, converted to days, into the four
 * _absenceDaysAccumulated fields by comparing a streak's day count with Varighet1–Varighet4. The
 * same _setupCargo thresholds decide which column pairs exist in the header, data and total rows,
 * so those three places must stay in step. AddAbsenceTimeForContinuousAbsence clips a streak to
 * the report interval, using IndexForLastRow to find its end, and
 * IsSameNonSickAbsenceOnDifferentPositions tests whether two absences on different positions count
 * as one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Rapportering.AbsenceStatistics
{
    public partial class AbsenceStatisticsReport : RapportBase
    {
        /// <summary>
        /// Builds the whole report document for the given period from ResultCargoList, _setupCargo
        /// and the accumulated total fields, so those must be filled before this is called. The
        /// first row is a bold header whose cells are added under the same conditions as the data
        /// and total rows, keeping every column aligned.
        /// </summary>
        private XmlDocumentSerializable GenerateAbsenceStatisticsReportXml(DateTimeInterval interval)
        {
            XmlDocumentSerializable xmlDoc = new XmlDocumentSerializable();
            // --- General: first part of XML
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Spraakkode);

            // Only the UI culture is set, and it stays on the calling thread after return;
            // String.Format and ToString below still follow the thread's CurrentCulture for
            // decimal separators.
            var currentThread = System.Threading.Thread.CurrentThread;
            currentThread.CurrentUICulture = ci;

            string reportName;
            reportName = _setupCargo.RapportNavn;

            // Each of the four elements below is inserted before the current first child, so they
            // end up in reverse order under Rapport: Tabell, periode, generert, header.
            xmlDoc.LoadXml("<Rapport></Rapport>");
            XmlElement node = xmlDoc.CreateElement("header");
            node.InnerText = reportName;
            // ReSharper disable once PossibleNullReferenceException
            xmlDoc.DocumentElement.InsertBefore(node, xmlDoc.DocumentElement.FirstChild);

            node = xmlDoc.CreateElement("generert");
            // The stamp is the day the report is built, not part of the selected interval.
            node.InnerText = WinTid.Rapporter_Generert + " " + SupportLibrary.Data.DataHelper.ConvertToShortDateString(DateTime.Today);
            // ReSharper disable once PossibleNullReferenceException
            xmlDoc.DocumentElement.InsertBefore(node, xmlDoc.DocumentElement.FirstChild);

            node = xmlDoc.CreateElement("periode");
            // Start and end are joined with a hyphen into one text, for example the resource label
            // followed by two short dates.
            node.InnerText = WinTid.WinTid_Generell_Periode + " " + SupportLibrary.Data.DataHelper.ConvertToShortDateString(interval.Start) + "-" +
                              SupportLibrary.Data.DataHelper.ConvertToShortDateString(interval.End);
            // ReSharper disable once PossibleNullReferenceException
            xmlDoc.DocumentElement.InsertBefore(node, xmlDoc.DocumentElement.FirstChild);

            // All header, data and total rows are appended to this element, so its position as
            // first child of Rapport does not change their order.
            XmlNode tableNode = xmlDoc.CreateNode(XmlNodeType.Element, "Tabell", "");
            // ReSharper disable once PossibleNullReferenceException
            xmlDoc.DocumentElement.InsertBefore(tableNode, xmlDoc.DocumentElement.FirstChild);

            // --- Table
            // -- Header
            XmlNode rowNode = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");
            // bold="1" marks the header row; group heading, summary and total rows are marked the
            // same way, plain detail rows are not.
            XmlAttribute att = xmlDoc.CreateAttribute("bold");
            att.Value = "1";
            rowNode.Attributes.Append(att);
            tableNode.AppendChild(rowNode);

            XmlNode columnNode;
            // Only these four grouping values add a first header column; the label describes what
            // the first cell of each group heading row holds.
            switch (_reportSelectionCargo.VisGruppe)
            {
                case FravaerStatistsikkGrupperingEnum.Avdelingsvis:
                    columnNode = CreateColumn(xmlDoc, WinTid.WinTid_Generell_Avdeling, false);
                    rowNode.AppendChild(columnNode);
                    break;
                case FravaerStatistsikkGrupperingEnum.StillingsKategori:
                    columnNode = CreateColumn(xmlDoc, WinTid.PersonaliaStillingskategori, false);
                    rowNode.AppendChild(columnNode);
                    break;
                case FravaerStatistsikkGrupperingEnum.HeltidDeltid:
                    columnNode = CreateColumn(xmlDoc, WinTid.FravaersStatistikkStillingsandel, false);
                    rowNode.AppendChild(columnNode);
                    break;
                case FravaerStatistsikkGrupperingEnum.Alder:
                    columnNode = CreateColumn(xmlDoc, WinTid.FravaersStatistikkAldersgruppe, false);
                    rowNode.AppendChild(columnNode);
                    break;
            }
            // The average-employees column exists only in the non-detailed view, matching the
            // gender and average cells written for detail rows and the average cell in summary and
            // total rows.
            if (!VisDetaljer)
            {
                columnNode = CreateColumn(xmlDoc, WinTid.FravaersStatistikkGjsnittligAntAnsatte, true);
                rowNode.AppendChild(columnNode);
            }
            // From here on every column is right-aligned via CreateColumn's numeric flag.
            columnNode = CreateColumn(xmlDoc, WinTid.FravaersStatistikkMuligeDagsverk, true);
            rowNode.AppendChild(columnNode);

            // Fraværsgrupper.
            if (_setupCargo.Varighet1 > 0)
            {
                // Each enabled duration group adds two columns, its own heading and a percent
                // column, in the order 1 to 4; a group whose Varighet is zero or below adds no
                // columns here, in data rows or in total rows.
                columnNode = CreateColumn(xmlDoc, _setupCargo.Overskrift1, true);
                rowNode.AppendChild(columnNode);
                columnNode = CreateColumn(xmlDoc, "%", true);
                rowNode.AppendChild(columnNode);
            }

            if (_setupCargo.Varighet2 > 0)
            {
                columnNode = CreateColumn(xmlDoc, _setupCargo.Overskrift2, true);
                rowNode.AppendChild(columnNode);
                columnNode = CreateColumn(xmlDoc, "%", true);
                rowNode.AppendChild(columnNode);
            }

            if (_setupCargo.Varighet3 > 0)
            {
                columnNode = CreateColumn(xmlDoc, _setupCargo.Overskrift3, true);
                rowNode.AppendChild(columnNode);
                columnNode = CreateColumn(xmlDoc, "%", true);
                rowNode.AppendChild(columnNode);
            }

            if (_setupCargo.Varighet4 > 0)
            {
                columnNode = CreateColumn(xmlDoc, _setupCargo.Overskrift4, true);
                rowNode.AppendChild(columnNode);
                columnNode = CreateColumn(xmlDoc, "%", true);
                rowNode.AppendChild(columnNode);
            }

            // Til sammen fraværsdager
            columnNode = CreateColumn(xmlDoc, WinTid.FravaersStatistikkTilsammen, true);
            rowNode.AppendChild(columnNode);

            // Herav betalt av bedriften (fraværsdager)
            columnNode = CreateColumn(xmlDoc, WinTid.FravaersStatistikkHeravBetavBedrift, true);
            rowNode.AppendChild(columnNode);

            // % Fravær
            columnNode = CreateColumn(xmlDoc, WinTid.FravaersStatistikkProsentFravaer, true);
            rowNode.AppendChild(columnNode);

            // Each result becomes one row of one of three kinds: a group heading (IsNewGroup), a
            // group summary (IsSummaryGroup) or a detail row; the list order is kept as it is.
            foreach (AbsenceStatisticsResultsCargo result in ResultCargoList)
            {
                rowNode = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");

                // Group heading rows hold just one cell with the group's label and no numeric
                // columns.
                if (result.IsNewGroup)
                {
                    // Xml Setting Row Name Bold
                    att = xmlDoc.CreateAttribute("bold");
                    att.Value = "1";
                    rowNode.Attributes.Append(att);
                    // Heading rows are appended here, while summary and detail rows are appended
                    // only after all their cells are built, further down.
                    tableNode.AppendChild(rowNode);

                    // A group number of zero shows only the name; otherwise the number and name
                    // are joined by a space, for example 5 and a name give "5 " plus that name.
                    if (result.GruppeNo == 0)
                    {
                        columnNode = CreateColumn(xmlDoc, result.GruppeName, false);
                    }
                    else
                    {
                        StringBuilder strColumnN0 = new StringBuilder(result.GruppeNo.ToString());
                        strColumnN0.Append(" " + result.GruppeName);
                        columnNode = CreateColumn(xmlDoc, strColumnN0.ToString(), false);
                    }

                    rowNode.AppendChild(columnNode);
                }
                else
                {
                    // Summary rows leave the first cell blank, and further down they always print
                    // their numbers, zeros included.
                    if (result.IsSummaryGroup)
                    {
                        // Xml Setting Row Name Bold
                        att = xmlDoc.CreateAttribute("bold");
                        att.Value = "1";
                        rowNode.Attributes.Append(att);

                        // First col is empty
                        columnNode = CreateColumn(xmlDoc, String.Empty, false);
                        rowNode.AppendChild(columnNode);

                        if (!VisDetaljer)
                        {
                            columnNode = CreateColumn(xmlDoc, result.GjsnittligAntallAnsatte.ToString(), true);
                            rowNode.AppendChild(columnNode);
                        }
                    }
                    else
                    {
                        // In the detailed view the first cell is the employee's name; otherwise it
                        // is a gender label and the row also carries the average number of
                        // employees.
                        if (VisDetaljer)
                        {
                            columnNode = CreateColumn(xmlDoc, result.EmployeeName, false);
                            rowNode.AppendChild(columnNode);
                        }
                        else
                        {
                            string gender = GetGenderString(result.Kjonn);

                            columnNode = CreateColumn(xmlDoc, gender, false);
                            rowNode.AppendChild(columnNode);

                            columnNode = CreateColumn(xmlDoc, result.GjsnittligAntallAnsatte.ToString(), true);
                            rowNode.AppendChild(columnNode);
                        }
                    }

                    // Possible work days always appear with one decimal, for every row that is not
                    // a group heading.
                    columnNode = CreateColumn(xmlDoc, String.Format("{0:0.0}", result.MuligeDagsverk), true);
                    rowNode.AppendChild(columnNode);

                    // For summary rows the value and its percent are always printed; for detail
                    // rows both cells are left blank when the value is zero or below, so the
                    // column count stays the same either way.
                    if (_setupCargo.Varighet1 > 0)
                    {
                        if (result.IsSummaryGroup)
                        {
                            columnNode = CreateColumn(xmlDoc, String.Format("{0:0.0}", result.FravaerVarighet1), true);
                            rowNode.AppendChild(columnNode);
                            StringBuilder strColumnF = new StringBuilder(String.Format("{0:0.0}", result.ProsentVarighet1));
                            strColumnF.Append("%");
                            columnNode = CreateColumn(xmlDoc, strColumnF.ToString(), true);
                            rowNode.AppendChild(columnNode);
                        }
                        else
                        {
                            // For example 2.5 days at 4.1666 percent prints "2.5" and "4.2%" under
                            // the current culture.
                            if (result.FravaerVarighet1 > 0)
                            {
                                columnNode = CreateColumn(xmlDoc, String.Format("{0:0.0}", result.FravaerVarighet1), true);
                                rowNode.AppendChild(columnNode);
                                StringBuilder strColumnF = new StringBuilder(String.Format("{0:0.0}", result.ProsentVarighet1));
                                strColumnF.Append("%");
                                columnNode = CreateColumn(xmlDoc, strColumnF.ToString(), true);
                                rowNode.AppendChild(columnNode);
                            }
                            else
                            {
                                columnNode = CreateColumn(xmlDoc, String.Empty, true);
                                rowNode.AppendChild(columnNode);
                                columnNode = CreateColumn(xmlDoc, String.Empty, true);
                                rowNode.AppendChild(columnNode);
                            }
                        }
                    }

                    // Same pattern as the first duration group, using the second group's value and
                    // percent.
                    if (_setupCargo.Varighet2 > 0)
                    {
                        if (result.IsSummaryGroup)
                        {
                            columnNode = CreateColumn(xmlDoc, String.Format("{0:0.0}", result.FravaerVarighet2), true);
                            rowNode.AppendChild(columnNode);
                            StringBuilder strColumnF = new StringBuilder(String.Format("{0:0.0}", result.ProsentVarighet2));
                            strColumnF.Append("%");
                            columnNode = CreateColumn(xmlDoc, strColumnF.ToString(), true);
                            rowNode.AppendChild(columnNode);
                        }
                        else
                        {
                            if (result.FravaerVarighet2 > 0)
                            {
                                columnNode = CreateColumn(xmlDoc, String.Format("{0:0.0}", result.FravaerVarighet2), true);
                                rowNode.AppendChild(columnNode);

                                StringBuilder strColumnF = new StringBuilder(String.Format("{0:0.0}", result.ProsentVarighet2));
                                strColumnF.Append("%");
                                columnNode = CreateColumn(xmlDoc, strColumnF.ToString(), true);
                                rowNode.AppendChild(columnNode);
                            }
                            else
                            {
                                columnNode = CreateColumn(xmlDoc, String.Empty, true);
                                rowNode.AppendChild(columnNode);

                                columnNode = CreateColumn(xmlDoc, String.Empty, true);
                                rowNode.AppendChild(columnNode);
                            }
                        }
                    }

                    // Same pattern as the first duration group, using the third group's value and
                    // percent.
                    if (_setupCargo.Varighet3 > 0)
                    {
                        if (result.IsSummaryGroup)
                        {
                            columnNode = CreateColumn(xmlDoc, String.Format("{0:0.0}", result.FravaerVarighet3), true);
                            rowNode.AppendChild(columnNode);
                            StringBuilder strColumnF = new StringBuilder(String.Format("{0:0.0}", result.ProsentVarighet3));
                            strColumnF.Append("%");
                            columnNode = CreateColumn(xmlDoc, strColumnF.ToString(), true);
                            rowNode.AppendChild(columnNode);
                        }
                        else
                        {
                            if (result.FravaerVarighet3 > 0)
                            {
                                columnNode = CreateColumn(xmlDoc, String.Format("{0:0.0}", result.FravaerVarighet3), true);
                                rowNode.AppendChild(columnNode);

                                StringBuilder strColumnF = new StringBuilder(String.Format("{0:0.0}", result.ProsentVarighet3));
                                strColumnF.Append("%");
                                columnNode = CreateColumn(xmlDoc, strColumnF.ToString(), true);
                                rowNode.AppendChild(columnNode);
                            }
                            else
                            {
                                columnNode = CreateColumn(xmlDoc, String.Empty, true);
                                rowNode.AppendChild(columnNode);

                                columnNode = CreateColumn(xmlDoc, String.Empty, true);
                                rowNode.AppendChild(columnNode);
                            }
                        }
                    }

                    // Same pattern as the first duration group, using the fourth group's value and
                    // percent.
                    if (_setupCargo.Varighet4 > 0)
                    {
                        if (result.IsSummaryGroup)
                        {
                            columnNode = CreateColumn(xmlDoc, String.Format("{0:0.0}", result.FravaerVarighet4), true);
                            rowNode.AppendChild(columnNode);
                            StringBuilder strColumnF = new StringBuilder(String.Format("{0:0.0}", result.ProsentVarighet4));
                            strColumnF.Append("%");
                            columnNode = CreateColumn(xmlDoc, strColumnF.ToString(), true);
                            rowNode.AppendChild(columnNode);
                        }
                        else
                        {
                            if (result.FravaerVarighet4 > 0)
                            {
                                columnNode = CreateColumn(xmlDoc, String.Format("{0:0.0}", result.FravaerVarighet4), true);
                                rowNode.AppendChild(columnNode);

                                StringBuilder strColumnF = new StringBuilder(String.Format("{0:0.0}", result.ProsentVarighet4));
                                strColumnF.Append("%");
                                columnNode = CreateColumn(xmlDoc, strColumnF.ToString(), true);
                                rowNode.AppendChild(columnNode);
                            }
                            else
                            {
                                columnNode = CreateColumn(xmlDoc, String.Empty, true);
                                rowNode.AppendChild(columnNode);

                                columnNode = CreateColumn(xmlDoc, String.Empty, true);
                                rowNode.AppendChild(columnNode);
                            }
                        }
                    }

                    // Detail rows blank the combined total when it is zero or below; summary rows
                    // print it even at 0.0.
                    columnNode = result.IsSummaryGroup
                        ? CreateColumn(xmlDoc, String.Format("{0:0.0}", result.TilSammen), true)
                        : CreateColumn(xmlDoc, result.TilSammen > 0 ? String.Format("{0:0.0}", result.TilSammen) : String.Empty, true);
                    rowNode.AppendChild(columnNode);

                    // For detail rows this cell is blanked on TilSammen, not on BetaltAvBedrift,
                    // so a row with no combined absence shows no employer-paid figure.
                    columnNode = result.IsSummaryGroup
                        ? CreateColumn(xmlDoc, String.Format("{0:0.0}", result.BetaltAvBedrift), true)
                        : CreateColumn(xmlDoc, result.TilSammen > 0 ? String.Format("{0:0.0}", result.BetaltAvBedrift) : String.Empty, true);
                    rowNode.AppendChild(columnNode);

                    // The overall percent follows the same rule: always shown on summary rows,
                    // blank on detail rows whose combined total is zero or below.
                    if (result.IsSummaryGroup)
                    {
                        StringBuilder strColumn = new StringBuilder(String.Format("{0:0.0}", result.ProsentTilSammen));
                        strColumn.Append("%");
                        columnNode = CreateColumn(xmlDoc, strColumn.ToString(), true);
                    }
                    else
                    {
                        if (result.TilSammen > 0)
                        {
                            StringBuilder strColumn = new StringBuilder(String.Format("{0:0.0}", result.ProsentTilSammen));
                            strColumn.Append("%");
                            columnNode = CreateColumn(xmlDoc, strColumn.ToString(), true);
                        }
                        else
                        {
                            columnNode = CreateColumn(xmlDoc, String.Empty, true);
                        }
                    }

                    rowNode.AppendChild(columnNode);
                    tableNode.AppendChild(rowNode);
                }
            }

            // Five bold total rows close the table in this order: men, women, other, not specified
            // and then the overall total, each fed from its own set of accumulated fields.
            TotalRow(xmlDoc, tableNode, _totalAverageNumberOfEmployeesMen, _totalPotentialWorkhoursMen, _totalAbsenceDays1Men, _totalAbsenceDays2Men,
                     _totalAbsenceDays3Men, _totalAbsenceDays4Men, _totalAbsenceDaysMen, _totalPaidByEmployerMen,
                     WinTid.FravaersStatistikkTotaltfravaerMenn);
            TotalRow(xmlDoc, tableNode, _totalAverageNumberOfEmployeesWomen, _totalPotentialWorkhoursWomen, _totalAbsenceDays1Women, _totalAbsenceDays2Women,
                     _totalAbsenceDays3Women, _totalAbsenceDays4Women, _totalAbsenceDaysWomen, _totalPaidByEmployerWomen,
                     WinTid.FravaersStatistikkTotaltfravaerKvinner);
            TotalRow(xmlDoc, tableNode, _totalAverageNumberOfEmployeesOther, _totalPotentialWorkhoursOther, _totalAbsenceDays1Other, _totalAbsenceDays2Other,
                     _totalAbsenceDays3Other, _totalAbsenceDays4Other, _totalAbsenceDaysOther, _totalPaidByEmployerOther,
                     WinTid.AbsenceStatisticsTotalAbsenceOther);
            TotalRow(xmlDoc, tableNode, _totalAverageNumberOfEmployeesNotSpecified, _totalPotentialWorkhoursNotSpecified, _totalAbsenceDays1NotSpecified,
                     _totalAbsenceDays2NotSpecified, _totalAbsenceDays3NotSpecified, _totalAbsenceDays4NotSpecified, _totalAbsenceDaysNotSpecified,
                     _totalPaidByEmployerNotSpecified, WinTid.AbsenceStatisticsTotalAbsenceNotSpecified);
            TotalRow(xmlDoc, tableNode, _totalAverageNumberOfEmployees, _totalPotentialWorkhours, _totalAbsenceDays1, _totalAbsenceDays2,
                     _totalAbsenceDays3, _totalAbsenceDays4, _totalAbsenceDays, _totalPaidByEmployer,
                     WinTid.FravaersStatistikkTotaltfravaer);

            return xmlDoc;
        }

        /// <summary>
        /// Appends one bold total row with a caption and the same column layout as the data rows.
        /// Percentages are worked out here from the given day counts rather than taken from stored
        /// values.
        /// </summary>
        private void TotalRow(XmlDocumentSerializable doc, XmlNode tableNode,
            int averageNumberOfEmployees, double totalPossibleWorkhours,
            double totalAbsenceDays1, double totalAbsenceDays2, double totalAbsenceDays3,
            double totalAbsenceDays4, double totalAbsenceDays, double totaltPaidByEmployer, string caption)
        {
            XmlNode rowNodeTotal = doc.CreateNode(XmlNodeType.Element, "Row", "");
            XmlAttribute attTotal = doc.CreateAttribute("bold");
            attTotal.Value = "1";
            rowNodeTotal.Attributes.Append(attTotal);
            tableNode.AppendChild(rowNodeTotal);

            XmlNode columnNodeTotal = CreateColumn(doc, caption, false);
            rowNodeTotal.AppendChild(columnNodeTotal);

            // The integer average is printed without decimals, unlike the other numbers in the
            // row.
            if (!VisDetaljer)
            {
                columnNodeTotal = CreateColumn(doc, averageNumberOfEmployees.ToString(), true);
                rowNodeTotal.AppendChild(columnNodeTotal);
            }

            columnNodeTotal = CreateColumn(doc, String.Format("{0:0.0}", totalPossibleWorkhours), true);
            rowNodeTotal.AppendChild(columnNodeTotal);

            double proc;
            // Each percent is absence days times 100 over possible work days; for example 3 days
            // over 60 gives 5.0%. When possible work days is zero or below the percent is printed
            // as 0.0% instead of being divided.
            if (_setupCargo.Varighet1 > 0)
            {
                //Prosent
                if (totalPossibleWorkhours > 0)
                    proc = (totalAbsenceDays1 * 100) / totalPossibleWorkhours;
                else
                    proc = 0.0d;

                columnNodeTotal = CreateColumn(doc, String.Format("{0:0.0}", totalAbsenceDays1), true);
                rowNodeTotal.AppendChild(columnNodeTotal);

                StringBuilder procString = new StringBuilder(String.Format("{0:0.0}", proc));
                procString.Append("%");
                columnNodeTotal = CreateColumn(doc, procString.ToString(), true);
                rowNodeTotal.AppendChild(columnNodeTotal);
            }

            if (_setupCargo.Varighet2 > 0)
            {
                if (totalPossibleWorkhours > 0)
                    proc = (totalAbsenceDays2 * 100) / totalPossibleWorkhours;
                else
                    proc = 0.0d;

                columnNodeTotal = CreateColumn(doc, String.Format("{0:0.0}", totalAbsenceDays2), true);
                rowNodeTotal.AppendChild(columnNodeTotal);

                StringBuilder procString = new StringBuilder(String.Format("{0:0.0}", proc));
                procString.Append("%");
                columnNodeTotal = CreateColumn(doc, procString.ToString(), true);
                rowNodeTotal.AppendChild(columnNodeTotal);
            }

            if (_setupCargo.Varighet3 > 0)
            {
                if (totalPossibleWorkhours > 0)
                    proc = (totalAbsenceDays3 * 100) / totalPossibleWorkhours;
                else
                    proc = 0.0d;

                columnNodeTotal = CreateColumn(doc, String.Format("{0:0.0}", totalAbsenceDays3), true);
                rowNodeTotal.AppendChild(columnNodeTotal);

                StringBuilder procString = new StringBuilder(String.Format("{0:0.0}", proc));
                procString.Append("%");
                columnNodeTotal = CreateColumn(doc, procString.ToString(), true);
                rowNodeTotal.AppendChild(columnNodeTotal);
            }

            if (_setupCargo.Varighet4 > 0)
            {
                if (totalPossibleWorkhours > 0)
                    proc = (totalAbsenceDays4 * 100) / totalPossibleWorkhours;
                else
                    proc = 0.0d;

                columnNodeTotal = CreateColumn(doc, String.Format("{0:0.0}", totalAbsenceDays4), true);
                rowNodeTotal.AppendChild(columnNodeTotal);

                StringBuilder procString = new StringBuilder(String.Format("{0:0.0}", proc));
                procString.Append("%");
                columnNodeTotal = CreateColumn(doc, procString.ToString(), true);
                rowNodeTotal.AppendChild(columnNodeTotal);
            }

            // Combined absence and employer-paid days are printed even when zero, unlike in detail
            // rows.
            columnNodeTotal = CreateColumn(doc, String.Format("{0:0.0}", totalAbsenceDays), true);
            rowNodeTotal.AppendChild(columnNodeTotal);

            columnNodeTotal = CreateColumn(doc, String.Format("{0:0.0}", totaltPaidByEmployer), true);
            rowNodeTotal.AppendChild(columnNodeTotal);

            // Same percent rule for the combined total; for example 9 days over 120 gives 7.5%.
            if (totalPossibleWorkhours > 0)
                proc = (totalAbsenceDays * 100) / totalPossibleWorkhours;
            else
                proc = 0.0d;

            StringBuilder strTotalColumn = new StringBuilder(String.Format("{0:0.0}", proc));
            strTotalColumn.Append("%");
            columnNodeTotal = CreateColumn(doc, strTotalColumn.ToString(), true);
            rowNodeTotal.AppendChild(columnNodeTotal);
        }

        /// <summary>
        /// Creates columns in the report rows
        /// Since we will most likely will have more columns than 5, the xml is created 
        /// in a slightly different way than in the TilstedevaelserReport.
        /// </summary>
        private static XmlNode CreateColumn(XmlDocument doc, string text, bool rightJustified)
        {
            // Each cell is a Columns element wrapping a verdi element that holds the text;
            // right-justified cells get numeric="1" on the Columns element.
            XmlNode colNode = doc.CreateElement("Columns");
            XmlNode node = doc.CreateElement("verdi");

            if (rightJustified)
            {
                XmlAttribute att = doc.CreateAttribute("numeric");
                att.Value = "1";
                colNode.Attributes.Append(att);
            }

            node.InnerText = text;
            colNode.AppendChild(node);
            return colNode;
        }

        /// <summary>
        /// This function deals with continuous absence. For instance, a fixed term employee that's on sick  
        /// leave from Monday the 27th to Wednesday the 29th at 8 hours/day, taking him up to 24 hours. But 
        /// then he becomes permanent from the beginning of wednesday, and will now work 4 hours/day. It 
        /// will be calculated as if he has one absence that starts on the 27th and ends on the 29th, but its
        /// corresponding position had 8 hours a day during the first 20 hours of absence, and 4 hours a 
        /// day the last 4 hours of absence.
        /// </summary>
        private double AddAbsenceTimeForContinuousAbsence
            (List<long> positionsInGroup, List<BeregnetFravaerCargo> bfcEmployeeAbsencelist, DateTimeInterval interval,
             ITransactionHelper transaction)
        {
            // The list must hold at least one absence; the first entry's start and the end of the
            // entry with the latest end date mark the streak, each clipped to the report interval.
            // For example a streak from the 27th to the 3rd in a period ending on the 30th is
            // measured from the 27th to the 30th.
            BeregnetFravaerCargo firstAbsenceInStreak = bfcEmployeeAbsencelist[0];
            DateTime start = firstAbsenceInStreak.FravaerFraDato > interval.Start ? firstAbsenceInStreak.FravaerFraDato : interval.Start;
            int indexForLastRow = IndexForLastRow(bfcEmployeeAbsencelist);
            BeregnetFravaerCargo lastAbsenceInStreak = bfcEmployeeAbsencelist[indexForLastRow];
            DateTime end = lastAbsenceInStreak.FravaerTilDato < interval.End ? lastAbsenceInStreak.FravaerTilDato : interval.End;
            DateTimeInterval absenceInterval = new DateTimeInterval(start, end, false);

            // Hours for the positions over the clipped interval are taken from AdjustSumHours
            // using the selected sick codes.
            double absenceTime = AdjustSumHours(positionsInGroup, absenceInterval, _selectedSickCodes, transaction);

            // Collects the absence codes of streak entries that appear in _selectedAbsenceCodes,
            // one entry per matching absence, so the same code can occur more than once.
            List<int> selectedSickMandics = bfcEmployeeAbsencelist
                .Where(absence => _selectedAbsenceCodes.Exists(ab => ab == absence.FravaerskodeNr))
                .Select(absence => absence.FravaerskodeNr)
                .ToList();
            // Stays zero when no entry matches, in which case the full AdjustSumHours result is
            // returned.
            double correntSickAbsence = 0.0;
            if (selectedSickMandics.Count > 0)
            {
                correntSickAbsence =
                    _sqlDb.GetResultsForAbsenceCodesThatOverrideHoliday(
                        positionsInGroup,
                        absenceInterval,
                        selectedSickMandics,
                        transaction
                        );

            }

            // The result is hours, not days; PlaceAbsence divides by the hours per work day later.
            return absenceTime - correntSickAbsence;
        }

        /// <summary>
        /// Adds an absence's hours, converted to days by dividing by DagsverkAntallTimer, to the
        /// bucket whose range holds the streak's total day count. A bucket covers counts from its
        /// own Varighet up to below the next non-zero Varighet, and the last non-zero one has no
        /// upper bound. For example with Varighet1 = 1, Varighet2 = 4 and the rest zero, a 5-day
        /// streak of 15 hours at 7.5 hours a day adds 2.0 to the second bucket only.
        /// </summary>
        private void PlaceAbsence(int numberOfDaysTotal, double absenceTimeTotal)
        {
            // With Varighet2 set to zero the first bucket takes every count from Varighet1
            // upwards.
            if (numberOfDaysTotal >= _setupCargo.Varighet1)
            {
                if (_setupCargo.Varighet2 == 0)
                    _absenceDaysAccumulated1 += absenceTimeTotal / _setupCargo.DagsverkAntallTimer;
                else if (numberOfDaysTotal < _setupCargo.Varighet2)
                    _absenceDaysAccumulated1 += absenceTimeTotal / _setupCargo.DagsverkAntallTimer;
            }

            // The Varighet2 > 0 check keeps a disabled second bucket from taking counts, since
            // every count is at least zero.
            if (_setupCargo.Varighet2 > 0 && numberOfDaysTotal >= _setupCargo.Varighet2)
            {
                if (_setupCargo.Varighet3 == 0)
                    _absenceDaysAccumulated2 += absenceTimeTotal / _setupCargo.DagsverkAntallTimer;
                else if (numberOfDaysTotal < _setupCargo.Varighet3)
                    _absenceDaysAccumulated2 += absenceTimeTotal / _setupCargo.DagsverkAntallTimer;
            }

            if (_setupCargo.Varighet3 > 0 && numberOfDaysTotal >= _setupCargo.Varighet3)
            {
                if (_setupCargo.Varighet4 == 0)
                    _absenceDaysAccumulated3 += absenceTimeTotal / _setupCargo.DagsverkAntallTimer;
                else if (numberOfDaysTotal < _setupCargo.Varighet4)
                    _absenceDaysAccumulated3 += absenceTimeTotal / _setupCargo.DagsverkAntallTimer;
            }

            // The fourth bucket has no upper limit.
            if (_setupCargo.Varighet4 > 0 && numberOfDaysTotal >= _setupCargo.Varighet4)
                _absenceDaysAccumulated4 += absenceTimeTotal / _setupCargo.DagsverkAntallTimer;
        }

        /// <summary>
        /// This function determines if the two absences are pertaining to the same fixed term position, that
        /// has been split into two due to a permanent employment on a different position with another 
        /// correlation id. 
        /// </summary>
        private bool IsSameNonSickAbsenceOnDifferentPositions(EmployeeCargo employee,
            BeregnetFravaerCargo firstAbsence, BeregnetFravaerCargo secondAbsence, ITransactionHelper transaction)
        {
            // Either position can be null when no position of the employee has the absence's
            // AnsattNr; the null-conditional reads then give null instead of throwing.
            EmployeePositionCargo firstPosition =
                employee.AllPositions
                    .Where(x => x.PositionId == firstAbsence.AnsattNr)
                    .FirstOrDefault();
            EmployeePositionCargo secondPosition =
                employee.AllPositions
                    .Where(x => x.PositionId == secondAbsence.AnsattNr)
                    .FirstOrDefault();

            // Fields for checking
            bool positionIsPermanentAndHasDifferentId = secondPosition?.CorrelationId == firstPosition?.CorrelationId;
            // Two null positions compare as equal here, as they do for CorrelationId above.
            bool isOnDifferentPositions = secondPosition?.PositionId != firstPosition?.PositionId;
            bool isSameAbsenceCode = firstAbsence.FravaerskodeNr == secondAbsence.FravaerskodeNr;
            // The gap count passed on is the whole-day difference minus one; for example an end on
            // the 10th and a start on the 13th, both at midnight, give a difference of 3 and a
            // count of 2.
            TimeSpan diff = secondAbsence.FravaerFraDato - firstAbsence.FravaerTilDato;
            // This check runs before the return, so the day-off lookup inside the transaction
            // happens even when one of the other conditions is already false.
            bool allDaysAreDaysOff = AllDaysAreDayOff(employee.AllPositionIds, firstAbsence.FravaerTilDato, diff.Days - 1, transaction);

            // All four conditions must hold: equal correlation ids, different position ids, the
            // same absence code and only days off in the gap.
            return positionIsPermanentAndHasDifferentId
                && isOnDifferentPositions
                && isSameAbsenceCode
                && allDaysAreDaysOff;
        }

        /// <summary>
        /// Returns the index of the first absence in the list that has the latest end date.
        /// </summary>
        private int IndexForLastRow(List<BeregnetFravaerCargo> absenceList)
        {
            // The maximum is worked out again for each element the predicate checks; on an empty
            // list the predicate never runs and FindIndex returns -1.
            return absenceList.FindIndex(x => x.FravaerTilDato == absenceList.Max(y => y.FravaerTilDato));
        }
    }
}
