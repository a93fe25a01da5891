/*
 * Builds the XML for the result, result-per-date, overtime-with-reason and absence reports. Each
 * method reads its selection from the passed cargo, queries the report or result data layer, and
 * hands the rows to a matching Generere method or to AddValuesToList. Every method follows one
 * transaction rule: when the caller passes null, the method treats the object from
 * DataHelper.GetTransactionObject as its own, aborting it on failure and finalizing it afterwards.
 * The result-per-date and overtime methods replace cargo.Liste with an IdOgStrengListe of category
 * numbers before querying, so the caller's cargo is changed.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Godkjenning;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using DataHelper = SupportLibrary.Data.DataHelper;

#endregion

namespace Calmeria.Service
{
    public partial class RapporteringService : AbstractService
    {
        /// <summary> Lager Xml til rapporten som viser alle ansattes resultater. </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private XmlDocumentSerializable HentResultatRapport(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            // When transaction is null, this object belongs to the method. The catch and finally
            // blocks below abort and finalize it only in that case, and leave a caller-supplied
            // transaction for the caller to finish.
            var transactionHandled = DataHelper.GetTransactionObject(transaction);

            try
            {
                var resultSqlDb = new ResultatSqlDB();

                // Henter inn masse data.
                var resultater = new ResultaterTilGodkjenningListe();
                
                var oppsettService = new OppsettService();
                // The setup's KategoriOppsettListe decides which categories are summed per
                // employee. The same list is passed to the XML generation at the end, so balances
                // and report columns use one category set.
                var oppsett = (GodkjenningOppsettCargo) oppsettService.HentOppsett(oppsettCargoTypeEnum.Godkjenning, cargo.OppsettKode, transactionHandled);
                
                // Fyller resultatlisten
                foreach (var employee in cargo.AnsattListe)
                {
                    // Set to true if any category in the period has a nonzero result. Employees
                    // whose every category is zero are left out of the report.
                    var harData = false;
                    var ansatt = employee.Value;

                    // Her henter vi denne ansattes resultater for denne datoen for alle kategoriene i Cargoen
                    var akkumulerteSaldi = resultSqlDb.ListAkkumulertUtKategoriPeriode(ansatt.PositionId, oppsett.KategoriOppsettListe, cargo.FraDato, cargo.TilDato, cargo.SelectedDepartments, transactionHandled);
                    foreach (var akkumulertSaldo in akkumulerteSaldi)
                    {
                        var akkumulertKategoriS = akkumulertSaldo.Value;
                        // The values are compared as text, so only the exact strings "0" and
                        // "00:00" count as empty. For example, a category with "0" days and
                        // "01:30" hours marks the employee as having data.
                        if (akkumulertKategoriS.ResultatDager != "0" || akkumulertKategoriS.ResultatTimer != "00:00") harData = true;
                    }

                    if (!harData) continue;
                    
                    // Wraps the employee's identity and the balances just fetched into one entry.
                    // The entry is stored under PositionId, the same key used for the query.
                    var resultaterTilGodkjenning = new ResultaterTilGodkjenningCargo(ansatt.FirstName, ansatt.LastName, int.MinValue, "", akkumulerteSaldi, ansatt.PositionId, -1, PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), ansatt.EmployeeId, ansatt.Description, ansatt.Email);
                    resultater.Add(ansatt.PositionId, resultaterTilGodkjenning);
                }

                return GenerereResultatXmlFromListe(resultater, cargo, oppsett.KategoriOppsettListe, transactionHandled);
            }
            catch (Exception e)
            {
                // A failed call aborts a transaction this method owns before the exception leaves.
                if (transaction == null)
                    transactionHandled.Abort();

                // The original exception is kept as the inner exception and is logged before the
                // wrapped one is thrown.
                var couldNotFetchDataException = new CouldNotFetchDataException("Feil oppsto under henting av ResultatRapport.", e);
                Log.TraceCatch(couldNotFetchDataException);
                throw couldNotFetchDataException;
            }
            finally
            {
                // Runs on both success and failure. On failure it runs after Abort, so an owned
                // transaction is always finalized.
                if(transaction == null)
                    transactionHandled.FinalizeTransaction();
            }
        }

        /// <summary> Vil opprette Xml til behandling av rapporten RegistreringKorreksjon(Rapport)</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private XmlDocumentSerializable HentResultatPrDatoRapport(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            var transactionHandled = DataHelper.GetTransactionObject(transaction);
            XmlDocumentSerializable resultCorrectionRapport;
            // Collects pairs of category number and its invariant text. These replace cargo.Liste,
            // which the SQL query reads.
            var kategoriListe = new IdOgStrengListe();
            try
            {
                var oppsettService = new OppsettService();

                // With a positive OppsettKode the categories come from the approval setup.
                // Otherwise cargo.Liste must already hold a KategoriListe; any other type makes
                // the cast throw, and that exception is wrapped below.
                if (cargo.OppsettKode > 0)
                {
                    var oppsett = (GodkjenningOppsettCargo) oppsettService.HentOppsett(oppsettCargoTypeEnum.Godkjenning, cargo.OppsettKode, transactionHandled);
                    var katListe = oppsett.KategoriOppsettListe;

                    // KategoriOppsettListe is indexed from 1 up to and including Count.
                    for (var i = 1; i <= katListe.Count; i++)
                    {
                        var kategori = katListe[i];
                        // Invariant culture keeps the digits free of local formatting. For
                        // example, category 12 becomes the pair (12, "12").
                        kategoriListe.Add(kategori.KategoriNr, kategori.KategoriNr.ToString(CultureInfo.InvariantCulture));
                    }

                    // The caller's cargo keeps this replaced list after the call returns.
                    cargo.Liste = kategoriListe;
                }
                else
                {
                    var katListe = (KategoriListe) cargo.Liste;
                    foreach (var kategori in katListe)
                    {
                        kategoriListe.Add(kategori.Key, kategori.Key.ToString(CultureInfo.InvariantCulture));
                    }
                    cargo.Liste = kategoriListe;
                }

                // The query reads the category list from cargo, so the rewrite above must happen
                // first.
                resultCorrectionRapport = _reportSqlDb.ListResultatPrDatoRapport(cargo, transactionHandled);
                resultCorrectionRapport.FormatXmlElemets();

                resultCorrectionRapport = GenerereResultatPrDatoXmlFromListe(resultCorrectionRapport, cargo, transactionHandled);
             
                return resultCorrectionRapport;
            }
            catch (Exception e)
            {
                if (transaction == null)
                    transactionHandled.Abort();

                // Wraps the failure without logging; the original exception is kept as the inner
                // exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av RegistreringKorreksjonRapport.", e);
            }
            finally
            {
                if(transaction == null)
                    transactionHandled.FinalizeTransaction();
            }
        }

        /// <summary> Vil opprette Xml til behandling av rapporten OvertidMedBegrunnelse(Rapport)</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static XmlDocumentSerializable HentOvertidMedBegrunnelseRapport(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            XmlDocumentSerializable overtimeWithReasonRapport;
            var kategoriListe = new IdOgStrengListe();
            var transactionHandled = DataHelper.GetTransactionObject(transaction);

            try
            {
                XmlDocumentSerializable summeringsrapport;
                // cargo.Liste must be a KategoriListe here. Its keys are turned into category
                // number and text pairs exactly as in HentResultatPrDatoRapport.
                foreach (var kategori in (KategoriListe)cargo.Liste)
                {
                    kategoriListe.Add(kategori.Key, kategori.Key.ToString(CultureInfo.InvariantCulture));
                }

                cargo.Liste = kategoriListe;

                // Both queries run with the same rewritten cargo: one returns the detail rows and
                // the other returns the summary rows. Both results are then formatted and merged
                // into one document.
                overtimeWithReasonRapport = _reportSqlDb.ListResultsToOvertimeWithReasonReport(cargo, transactionHandled);
                summeringsrapport = _reportSqlDb.ListOvertidMedBegrunnelseRapport(cargo, transactionHandled);

                overtimeWithReasonRapport.FormatXmlElemets();
                summeringsrapport = summeringsrapport.FormatXmlElemets();

                overtimeWithReasonRapport = GenerereOvertidMedBegrunnelseXml(overtimeWithReasonRapport, summeringsrapport, cargo, transactionHandled);

                return overtimeWithReasonRapport;
            }
            catch (Exception e)
            {
                if (transaction == null)
                    transactionHandled.Abort();

                throw new CouldNotFetchDataException("Feil oppsto under henting av OvertidMedBegrunnelseRapport.", e);
            }
            finally
            {
                if (transaction == null)
                    transactionHandled.FinalizeTransaction();
            }
        }

        #region Absence Report

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal List<AbsenceCodesEmployeeCargo> GetAbsenceCodesEmployee(RapportCargoBase cargo, AbsenceReportCargo absenceReportCargo, ITransactionHelper transaction)
        {
            // The same transaction rule as the other report methods applies: the method aborts and
            // finalizes only an object it obtained itself.
            var transactionHandled = DataHelper.GetTransactionObject(transaction);

            // Created outside the try block so it is the value returned. It is filled in place by
            // each AddValuesToList call.
            var absenceCodesEmployees = new List<AbsenceCodesEmployeeCargo>();

            try
            { 
                // Recorded absence is read only for the exact requested interval.
                var absenceCodes = _reportSqlDb.HentAbsenceForEmplyees(cargo.DateTimeInterval.Start,
                                                                       cargo.DateTimeInterval.End,
                                                                       absenceReportCargo.EmployeeList,
                                                                       absenceReportCargo.AbsenceCodesList,
                                                                       transactionHandled);

                // Takes the later of the interval end and today. For example, an interval ending
                // before today is extended to today, while one ending next month keeps its own
                // end.
                var rapportEnd = cargo.DateTimeInterval.End.CompareTo(TimeProvider.CurrentTime.Today().Date) > 0 ? 
                                cargo.DateTimeInterval.End : 
                                TimeProvider.CurrentTime.Today().Date;

                // Planned absence and deviations are read from the interval start up to
                // rapportEnd, not just up to the interval end.
                var plannedAbsenceCodes = _reportSqlDb.HentAbsenceScheduledForEmplyees(cargo.DateTimeInterval.Start,
                                                                       rapportEnd,
                                                                       absenceReportCargo.EmployeeList,
                                                                       absenceReportCargo.AbsenceCodesList,
                                                                       transactionHandled);

                var absenceDeviation = _reportSqlDb.ListEmployeesDeviation(cargo.DateTimeInterval.Start,
                                                                           rapportEnd,
                                                                           absenceReportCargo.EmployeeList,
                                                                           absenceReportCargo.AbsenceCodesList,
                                                                           transactionHandled);

                var enhetService = new EnhetService();
                var departments = enhetService.ListEnhet(EnhetsTypeEnum.Avdeling, transactionHandled);
                // One dictionary and one output list are shared by all three AddValuesToList
                // calls, so later calls see the entries made by earlier ones.
                var absenceCodeEmployeesDictionary = new Dictionary<long, AbsenceCodesEmployeeCargo>();

                AddValuesToList(absenceReportCargo,
                                absenceCodes,
                                absenceCodeEmployeesDictionary,
                                departments,
                                absenceCodesEmployees);

                // The recorded-absence call always runs. The planned and deviation calls are
                // skipped when their result sets are empty.
                if (plannedAbsenceCodes.Count > 0)
                {
                    AddValuesToList(absenceReportCargo,
                                    plannedAbsenceCodes,
                                    absenceCodeEmployeesDictionary,
                                    departments,
                                    absenceCodesEmployees);
                }

                if (absenceDeviation.Count > 0)
                {
                    AddValuesToList(absenceReportCargo,
                                    absenceDeviation,
                                    absenceCodeEmployeesDictionary,
                                    departments,
                                    absenceCodesEmployees);
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                    transactionHandled.Abort();

                throw new CouldNotFetchDataException("Error occurred while ", e);
            }
            finally
            {
                if (transaction == null)
                    transactionHandled.FinalizeTransaction();
            }

            return absenceCodesEmployees;
        }

        #endregion
    }
}
