/*
 * Keeps gantbar plans (OtRuleZoneCargo bars placed on a day-and-clock timeline) consistent, reads
 * and writes feature switches and settings stored in wt_system, hands out blocks of export
 * transaction numbers, maintains funksjon rows, and writes audit log entries for absence, overtime
 * and attendance codes. Most database methods come in pairs: a public overload passes a null
 * transaction, and the internal overload gets one from DataHelper.GetTransactionObject. When the
 * internal overload was given null, it aborts on an exception and finalizes in finally, so it owns
 * only the transactions it opened. A transaction passed in by a caller is used but left for that
 * caller to close. The audit helpers write into the caller's transaction and never finalize it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Integration;
using Calmeria.DataAccess.Grunndata;
using System.ServiceModel;
using Calmeria.Resources;
using Calmeria.Service.Jobb;
using DataHelper = SupportLibrary.Data.DataHelper;
using System.Linq;
using SupportLibrary.Logging;
using Calmeria.DataAccess.Employee;
using Calmeria.Service.Employee;
using SupportLibrary.Data;
using FunksjonType = Calmeria.Cargo.FunksjonType;
using Moduls = Calmeria.Cargo.Moduls;
using AbsenceCodeCargoAuditable = Calmeria.Cargo.Grunndata.AbsenceCodeCargoAuditable;
using OvertimeCodeCargoAuditable = Calmeria.Cargo.Grunndata.OvertimeCodeCargoAuditable;

namespace Calmeria.Service.Grunndata
{
    public partial class GrunndataService : AbstractService
    {
        /// <summary>
        /// Validates if a new gantbar is allowed to be saved with the current ganbar plan
        /// </summary>
        /// <param name="gantList">Dictionary containing all current gantbars</param>
        /// <param name="gantCargo">The gantbar to be validated</param>
        /// <returns>Boolean indicating if the gantbar is allowed or not</returns>
        public bool AllowChangeonGantTimeList(GeneriskIdOgCargoListe<long, OtRuleZoneCargo> gantList, OtRuleZoneCargo gantCargo)
        {
            // Puts the bar on one timeline across days by moving its clock time forward DagNr-1
            // days. For example, FraKlokke 08:00 with DagNr 3 becomes 08:00 two days later, while
            // DagNr 1 keeps the time unchanged. Every comparison below uses this same shift.
            DateTime gantStartTime = gantCargo.FraKlokke.AddDays(gantCargo.DagNr-1);
            int berTidsTypeNr = gantCargo.BerTidsTypeNr;
            OtRuleZoneCargo previousGant = null;
            OtRuleZoneCargo nextGant = null;
            bool returncheck = true;
            
            // A single pass finds the neighbours. previousGant is the bar with the latest shifted
            // start at or before the new bar's start. nextGant is the bar with the earliest
            // shifted start after it. Ties keep the first bar found, because both replacements use
            // strict comparisons. If gantCargo is itself in the list, its start equals
            // gantStartTime, so it can become previousGant.
            foreach (OtRuleZoneCargo zoned in gantList)
            {
                if (zoned.FraKlokke.AddDays(zoned.DagNr-1) <= gantStartTime)
                {
                    if (previousGant == null)
                    {
                        previousGant = zoned;
                    }
                    else if(zoned.FraKlokke.AddDays(zoned.DagNr-1) > previousGant.FraKlokke.AddDays(previousGant.DagNr-1))
                    {
                        previousGant = zoned;
                    }
                }

                if (zoned.FraKlokke.AddDays(zoned.DagNr - 1) > gantStartTime)
                {
                    if (nextGant == null)
                    {
                        nextGant = zoned;
                    }
                    else if (zoned.FraKlokke.AddDays(zoned.DagNr - 1) < nextGant.FraKlokke.AddDays(nextGant.DagNr - 1))
                    {
                        nextGant = zoned;
                    }
                }
            }

            // A bar may not sit next to another bar with the same BerTidsTypeNr. With no
            // neighbour, the null-conditional gives a null int?, which never equals berTidsTypeNr,
            // so a missing neighbour passes. The reference check stops the bar from being rejected
            // for matching itself.
            if (previousGant?.BerTidsTypeNr == berTidsTypeNr && previousGant != gantCargo)
            {
                returncheck = false;
            }

            if (nextGant?.BerTidsTypeNr == berTidsTypeNr && nextGant != gantCargo)
            {
                returncheck = false;
            }

            return returncheck;
        }


        /// <summary>
        /// takes a new ganbar and fixes potential overlap of existing ones to ensure a valid ganbar plan
        /// </summary>
        /// <param name="gantList">Dictionary containing all current gantbars</param>
        /// <param name="gantCargo">The gantbar to be validated</param>
        /// <param name="changed">Boolean indicating if this is a New gantbar and therefore changes</param>
        public void AdjustGantTimeList(GeneriskIdOgCargoListe<long, OtRuleZoneCargo> gantList, OtRuleZoneCargo gantCargo, bool changed)
        {
            // Compares only FraKlokke and TilKlokke, not DagNr. The branches are tried in a fixed
            // order: full cover, then inside, then start overlap, then end overlap. Only the first
            // two need changed to be true. The two trimming branches run even when changed is
            // false, and then copy changed into IsChanged.
            foreach (OtRuleZoneCargo zone in gantList )
            {
                if (zone != gantCargo)
                {
                    // Example: existing bar 08:00-16:00 and new bar 06:00-18:00. The new bar
                    // covers the old one completely, so the old bar is dropped. Equal times also
                    // count as covering.
                    if (NewGantBarOverExisting(zone, gantCargo) & changed)
                    {
                        //remove that gantbar
                        gantList.Remove(zone);
                    }
                    else if (NewGantBarInsideExisting(zone, gantCargo) & changed)
                    {
                        //split existing gantbar into 2
                        OtRuleZoneCargo newGantbar = new OtRuleZoneCargo { BerTidsTypeNr = zone.BerTidsTypeNr, FraKlokke = gantCargo.TilKlokke, KategoriNr = zone.KategoriNr, OtDagtypeId = zone.OtDagtypeId, TilKlokke = zone.TilKlokke };
                        gantList.Add(newGantbar.OtRegelSonerId, newGantbar);
                        // This must run after the copy is built, because the copy reads
                        // zone.TilKlokke. Trimming first would give the copy an end time of 10:00
                        // in the example above, instead of 16:00.
                        zone.TilKlokke = gantCargo.FraKlokke;
                    }
                    else if (NewGantStartOverlappedCurrentGant(zone, gantCargo))
                    {
                        //adjust gantbar end
                        zone.TilKlokke = gantCargo.FraKlokke;
                        // Example: existing bar 08:00-16:00 and new bar 12:00-18:00. The new bar
                        // is not inside the old one because 18:00 is past 16:00. Its start, 12:00,
                        // falls within the old bar, so the old bar now ends at 12:00.
                        zone.IsChanged = changed;
                    }
                    else if (NewGantEndOverlappedCurrentGant(zone, gantCargo))
                    {
                        //adjust gantbar start
                        zone.FraKlokke = gantCargo.TilKlokke;
                        // Example: existing bar 08:00-16:00 and new bar 06:00-10:00. The new bar's
                        // end falls within the old bar, so the old bar now starts at 10:00.
                        zone.IsChanged = changed;
                    }
                }
            }
        }
        

        /// <summary>
        /// Both ends use strict comparisons, so a new bar that shares an edge is not "inside". For
        /// example, new 08:00-12:00 against existing 08:00-16:00 returns false here. The
        /// start-overlap check also fails (08:00 is not greater than 08:00), so the end-overlap
        /// branch moves the existing start to 12:00.
        /// </summary>
        private bool NewGantBarInsideExisting(OtRuleZoneCargo originalBar, OtRuleZoneCargo newBar)
        { 
            if (newBar.FraKlokke > originalBar.FraKlokke & newBar.TilKlokke < originalBar.TilKlokke)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both ends use inclusive comparisons, so a new bar with exactly the same times as an
        /// existing one counts as covering it.
        /// </summary>
        private bool NewGantBarOverExisting(OtRuleZoneCargo originalBar, OtRuleZoneCargo newBar)
        {
            if (newBar.FraKlokke <= originalBar.FraKlokke & newBar.TilKlokke >= originalBar.TilKlokke)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the new start lies strictly inside the existing bar. A start that equals the
        /// existing start or end does not count.
        /// </summary>
        private bool NewGantStartOverlappedCurrentGant(OtRuleZoneCargo originalGantCargo, OtRuleZoneCargo newGantCargo)
        {
            if(newGantCargo.FraKlokke > originalGantCargo.FraKlokke & newGantCargo.FraKlokke < originalGantCargo.TilKlokke)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the new end lies strictly inside the existing bar. An end that touches the
        /// existing start, such as new 06:00-08:00 against existing 08:00-16:00, leaves the bar
        /// unchanged.
        /// </summary>
        private bool NewGantEndOverlappedCurrentGant(OtRuleZoneCargo originalGantCargo, OtRuleZoneCargo newGantCargo)
        {
            if (newGantCargo.TilKlokke > originalGantCargo.FraKlokke & newGantCargo.TilKlokke < originalGantCargo.TilKlokke)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes null, so the internal overload opens and closes its own transaction.
        /// </summary>
        public bool IsMpsOnlineInUse()
        {
            return IsMpsOnlineInUse(null);
        }

        /// <summary>
        /// Determines if the mps_online functionality is enabled.
        /// </summary>
        /// <param name="transaction">The instance of the database transaction.<br></br>If none is provided, one will be created.</param>
        /// <returns>True if the mps_online functionality is enabled.</returns>
        internal bool IsMpsOnlineInUse(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            var isMpsOnlineInUse = false;

            try
            {
                // Reads the raw mps_online text from wt_system within the transaction t.
                var mpsOnlineValueStr = HentWTSystemVerdi(wtSystemNokkelEnum.mps_online, t);

                // A missing or empty value is only logged at debug level and reads as off.
                if (string.IsNullOrEmpty(mpsOnlineValueStr))
                    Log.Debug("mps_online in wt_system is missing or empty.");
                else
                {
                    int mpsOnlineValue;
                    // Text that is not an integer is logged as an error and reads as off, rather
                    // than throwing.
                    if (!int.TryParse(mpsOnlineValueStr, out mpsOnlineValue))
                        Log.Error("mps_online in wt_system is set to a non-integer value. It should be 0 or 1.");
                    else
                    {
                        // Any non-zero integer turns the feature on, so "2" or "-1" count the same
                        // as "1".
                        if (mpsOnlineValue != 0) isMpsOnlineInUse = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // Only a transaction created here is aborted. A caller's transaction is left for
                // the caller to roll back before the exception is rethrown.
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                // Runs after an abort as well, so a transaction opened here is finalized on every
                // path.
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(isMpsOnlineInUse);
            return isMpsOnlineInUse;
        }

        public bool IsMpsInUse()
        {
            return IsMpsInUse(null);
        }

        /// <summary>
        /// Determines if the mps functionality is enabled.
        /// </summary>
        /// <param name="transaction">The instance of the database transaction.<br></br>If none is provided, one will be created.</param>
        /// <returns>True if the mps functionality is enabled.</returns>
        internal bool IsMpsInUse(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            var isMpsInUse = false;

            try
            {
                // Works like IsMpsOnlineInUse but reads the mps key. Missing or empty values give
                // false with a debug log, non-integers give false with an error log, and any
                // non-zero integer gives true.
                var mpsValueStr = HentWTSystemVerdi(wtSystemNokkelEnum.mps, t);

                if (string.IsNullOrEmpty(mpsValueStr))
                    Log.Debug("mps in wt_system is missing or empty.");
                else
                {
                    int mpsValue;
                    if (!int.TryParse(mpsValueStr, out mpsValue))
                        Log.Error("mps in wt_system is set to a non-integer value. It should be 0 or 1.");
                    else
                    {
                        if (mpsValue != 0) isMpsInUse = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(isMpsInUse);
            return isMpsInUse;
        }

        public bool IsDrabevikKommuneIntegrasjonOn()
        {
            return IsDrabevikKommuneIntegrasjonOn(null);
        }

        /// <summary>
        /// Determines if the Drabevik Kommune Integrasjon functionality is enabled.
        /// </summary>
        /// <param name="transaction">The instance of the database transaction.<br></br>If none is provided, one will be created.</param>
        /// <returns>True if the Drabevik Kommune Integrasjon functionality is enabled.</returns>
        internal bool IsDrabevikKommuneIntegrasjonOn(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            bool isOn;

            try
            {
                // The switch is read from the wt_system key oslo_kom_integrasjon.
                var value = HentWTSystemVerdi(wtSystemNokkelEnum.oslo_kom_integrasjon, t);
                // Stricter than the MPS checks: only the text "1", after trimming spaces, counts
                // as on. " 1 " is on, while "2" or a missing row is off, and no log entry is
                // written.
                isOn = value != null && value.Trim() == "1";
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(isOn);
            return isOn;
        }

        public void SetDrabevikKommuneIntegrasjon(bool enabled)
        {
            SetDrabevikKommuneIntegrasjon(enabled, null);
        }

        /// <summary>
        /// Sets the Drabevik Kommune Integrasjon functionality
        /// </summary>
        /// <param name="enabled">Enabled flag to set to</param>
        /// <param name="transaction">The instance of the database transaction.<br></br>If none is provided, one will be created.</param>
        internal void SetDrabevikKommuneIntegrasjon(bool enabled, ITransactionHelper transaction)
        {
            Log.TraceEntry(enabled, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The old row is always deleted first, so disabling leaves no row at all, and
                // IsDrabevikKommuneIntegrasjonOn reads a missing row as off.
                DeleteWtSystemValue(wtSystemNokkelEnum.oslo_kom_integrasjon, t);

                // The delete and the save both run in transaction t, so with a transaction opened
                // here they are aborted or finalized together.
                if (enabled)
                {
                    SaveWtSystemValue(new WtSystemCargo(wtSystemNokkelEnum.oslo_kom_integrasjon, true), t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public TransactionCounterCargo IncrementTransactionCounter(int count)
        {
            return IncrementTransactionCounter(count, null);
        }

        /**
         * Setter internt tellepunkt for integrasjoner sånn at hver enkelt integrasjon får et unikt nr for mottakende system.
         * Verdiene setter vi i wtSystem og får den tilbake neste gang vi setter den, slik at denne vil øke hver gang.
         */
        /// <summary>
        /// Increments the transaction counter to be used in export IDs
        /// </summary>
        /// <param name="count">The amount to increment the counter by</param>
        /// <param name="transaction">The instance of the database transaction.<br></br>If none is provided, one will be created.</param>
        /// <returns>The value of the transaction counter</returns>
        internal TransactionCounterCargo IncrementTransactionCounter(int count, ITransactionHelper transaction)
        {
            Log.TraceEntry(count, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            long transactionNumber;
            try
            {
                var counterWtSystemValue = GetWtSystemValue(wtSystemNokkelEnum.eksport_trans_teller, t) ?? new WtSystemCargo {Key = wtSystemNokkelEnum.eksport_trans_teller.ToString(), Value = 0.ToString(CultureInfo.CurrentCulture)};
                long currentCounter;
                // An unreadable stored value is logged as a warning and treated as 0, so numbering
                // restarts from 1.
                if (!long.TryParse(counterWtSystemValue.Value, out currentCounter))
                {
                    Log.Warn(String.Format("wt_system entry {0} was unreadable. Resetting the value to 0.", wtSystemNokkelEnum.eksport_trans_teller));
                    currentCounter = 0;
                }
                // The number handed out is the first number in the reserved block, one past the
                // stored counter. For example, stored 100 with count 5 returns 101 and stores 105,
                // so the next call starts at 106.
                transactionNumber = currentCounter + 1;
                // Numbers stay within ten digits. A stored 9999999999 would give 10000000000,
                // which becomes 1 instead.
                if (transactionNumber == 10000000000)
                    transactionNumber = 1;

                currentCounter += count;
                // Rollover for the stored value. For example, stored 9999999998 with count 3 gives
                // the first number 9999999999 and a stored sum of 10000000001. Subtracting
                // 9999999999 stores 2, so the block was 9999999999, 1, 2 and the next call starts
                // at 3.
                if (currentCounter > 9999999999L)
                {
                    currentCounter -= 9999999999L;
                    Log.Info(String.Format("Global transaction counter {0} had value {1} and was incremented by {2}, rolled over and is now {3}.", wtSystemNokkelEnum.eksport_trans_teller, counterWtSystemValue.Value, count, currentCounter));
                }
                // Formatting uses the current culture, the same culture long.TryParse uses by
                // default when reading the value back.
                counterWtSystemValue.Value = currentCounter.ToString(CultureInfo.CurrentCulture);

                // Saves the cargo that was read, or the new one, in transaction t, so the read and
                // the write of the counter share a transaction.
                SaveWtSystemValue(counterWtSystemValue, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(transactionNumber);
            // The result carries the first number of the block together with the requested count.
            return new TransactionCounterCargo(transactionNumber, count);
        }

        public int GetLonnartForKategori(int lonnsarttabell, int kategoriNr)
        {
            return GetLonnartForKategori(lonnsarttabell, kategoriNr, null);
        }

        /// <summary>
        /// Returns lonnart for kategorinr from Lonnsart in tabell
        /// </summary>
        internal int GetLonnartForKategori(int lonnsarttabell, int kategoriNr, ITransactionHelper transaction)
        {
            // Only wraps GrunndataSqlDb.GetLonnartForKategori in the transaction handling, using
            // the given lonnsarttabell and kategoriNr.
            Log.TraceEntry(lonnsarttabell, kategoriNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            int lonnart;

            try
            {
                lonnart = GrunndataSqlDb.GetLonnartForKategori(lonnsarttabell, kategoriNr, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(lonnart);
            return lonnart;
        }

        public int CreateFunksjon(string name, bool isReadOnly, Moduls applicationNr, FunksjonType functionType)
        {
            return CreateFunksjon(name, isReadOnly, applicationNr, functionType, null);            
        }

        internal int CreateFunksjon(string name, bool isReadOnly, Moduls applicationNr, FunksjonType functionType, ITransactionHelper transaction)
        {
            Log.TraceEntry(name, isReadOnly, applicationNr, functionType, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            int funksjonNr;

            try
            {
                // The new number is one above the current highest. For example, if the highest
                // funksjonNr is 57, the new funksjon gets 58. The read and the insert share
                // transaction t.
                funksjonNr = GrunndataSqlDb.GetMaxFunksjonNr(t) + 1;
                GrunndataSqlDb.CreateFunksjon(funksjonNr, name, isReadOnly, applicationNr, functionType, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed to create funksjon.", e);

                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(funksjonNr);
            return funksjonNr;
        }

        public void UpdateFunksjon(int funksjonNr, string name, bool isReadOnly, Moduls applicationNr, FunksjonType functionType)
        {
            UpdateFunksjon(funksjonNr, name, isReadOnly, applicationNr, functionType, null);            
        }

        internal void UpdateFunksjon(int funksjonNr, string name, bool isReadOnly, Moduls applicationNr, FunksjonType functionType, ITransactionHelper transaction)
        {
            Log.TraceEntry(funksjonNr, name, isReadOnly, applicationNr, functionType, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Writes the given name, read-only flag, module and type to the row funksjonNr.
                GrunndataSqlDb.UpdateFunksjon(funksjonNr, name, isReadOnly, applicationNr, functionType, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(String.Format("Failed to update funksjon: {0}", funksjonNr), e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public void DeleteFunksjon(int funksjonNr)
        {
            DeleteFunksjon(funksjonNr, null);
        }

        internal void DeleteFunksjon(int funksjonNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(funksjonNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Deletes by number inside transaction t, and rethrows any failure after logging
                // it.
                GrunndataSqlDb.DeleteFunksjon(funksjonNr, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(String.Format("Failed to delete funksjon: {0}", funksjonNr), e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public bool IsPositionHistoryEnabled()
        {
            return IsPositionHistoryEnabled(null);
        }

        internal bool IsPositionHistoryEnabled(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });
            var t = DataHelper.GetTransactionObject(transaction);
            bool enabled = false;

            try
            {
                var valueStr = HentWTSystemVerdi(wtSystemNokkelEnum.position_history, t);
                int value;
                // A missing, empty or non-integer value reads as disabled. Unlike the MPS checks,
                // nothing is logged.
                if (!string.IsNullOrEmpty(valueStr) && int.TryParse(valueStr, out value))
                {
                    // Only 1 and 2 enable position history. 0, 3 or any other integer reads as
                    // disabled.
                    if (value == 1 || value == 2)
                        enabled = true;
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(enabled);
            return enabled;
        }

        public KategoriListe ListKategorierAlle()
        {
            return ListKategorierAlle(null);
        }

        internal KategoriListe ListKategorierAlle(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });
            var t = DataHelper.GetTransactionObject(transaction);
            KategoriListe retVal;

            try
            {
                // Returns the category list as GrunndataSqlDb provides it, without filtering.
                retVal = GrunndataSqlDb.ListKategorierAlle(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        public EmployeeImportCalendarListSetting GetEmployeeImportCalendarSetting()
        {
            return GetEmployeeImportCalendarSetting(null);
        }

        internal EmployeeImportCalendarListSetting GetEmployeeImportCalendarSetting(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            EmployeeImportCalendarListSetting employeeImportCalendarListSetting;

            try
            {
                // Reads the setting stored under emp_import_calendar_setting.
                employeeImportCalendarListSetting = GetEmployeeImportSetting(wtSystemNokkelEnum.emp_import_calendar_setting, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(employeeImportCalendarListSetting);
            return employeeImportCalendarListSetting;
        }

        public EmployeeImportCalendarListSetting GetEmployeeImportWagegroupSetting()
        {
            return GetEmployeeImportWagegroupSetting(null);
        }

        /// <summary>
        /// The wage group setting uses the same EmployeeImportCalendarListSetting enum as the
        /// calendar setting, and differs only in its wt_system key.
        /// </summary>
        internal EmployeeImportCalendarListSetting GetEmployeeImportWagegroupSetting(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            EmployeeImportCalendarListSetting employeeImportCalendarListSetting;

            try
            {
                // Reads the setting stored under emp_import_wagegroup_setting.
                employeeImportCalendarListSetting = GetEmployeeImportSetting(wtSystemNokkelEnum.emp_import_wagegroup_setting, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(employeeImportCalendarListSetting);
            return employeeImportCalendarListSetting;
        }

        public EmployeeImportCalendarListSetting GetEmployeeImportCostCenterSetting()
        {
            return GetEmployeeImportCostCenterSetting(null);
        }

        internal EmployeeImportCalendarListSetting GetEmployeeImportCostCenterSetting(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            EmployeeImportCalendarListSetting employeeImportCalendarListSetting;

            try
            {
                // Reads the setting stored under emp_import_costcenter_setting, with the same enum
                // and defaults as the other two.
                employeeImportCalendarListSetting = GetEmployeeImportSetting(wtSystemNokkelEnum.emp_import_costcenter_setting, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(employeeImportCalendarListSetting);
            return employeeImportCalendarListSetting;
        }

        private EmployeeImportCalendarListSetting GetEmployeeImportSetting(wtSystemNokkelEnum setting, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // Only the three employee import keys are accepted. Any other key throws
            // ArgumentException before a transaction is obtained, so nothing is left to abort or
            // finalize.
            switch (setting)
            {
                case wtSystemNokkelEnum.emp_import_calendar_setting:
                case wtSystemNokkelEnum.emp_import_wagegroup_setting:
                case wtSystemNokkelEnum.emp_import_costcenter_setting:
                    break;
                default:
                    throw new ArgumentException("Method only supports wtSystemNokkelEnum.emp_import_calendar_setting and emp_import_wagegroup_setting");
            }

            var t = DataHelper.GetTransactionObject(transaction);
            // The result defaults to Default. An empty value, a missing row or text that does not
            // parse all return Default, because Enum.TryParse leaves its out argument at default(T)
            // when it fails.
            EmployeeImportCalendarListSetting retVal = EmployeeImportCalendarListSetting.Default;
            try
            {
                var value = GetWtSystemValue(setting, transaction);
                if (value != null && !String.IsNullOrEmpty(value.Value))
                {
                    // The match ignores letter case when turning the stored text into an enum
                    // member.
                    Enum.TryParse(value.Value, true, out retVal);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// The keys come from localized resource strings and so follow the current UI culture,
        /// while the values are fixed expression texts. If two resources ever translate to the same
        /// text, the dictionary initializer throws ArgumentException on the duplicate key.
        /// </summary>
        public Dictionary<string, string> CategoryFunctions()
        {
            return new Dictionary<string, string>()
            {
                {Resources.WinTid.Resultat, "[ ]"},
                {Resources.WinTid.InResult,"{ }"},
                {Resources.WinTid.If, "If( b, t ,f )"},
                {Resources.WinTid.Bergningsdato, "Beregningsdato()"},
                {Resources.WinTid.Month, "Month( d )"},
                {Resources.WinTid.Day, "Day( d )"},
                {Resources.WinTid.DayNumber, "DayNumber( d )"},
                {Resources.WinTid.AND, "AND"},
                {Resources.WinTid.OR,"OR"},
                {Resources.WinTid.AnsattnrErLik, "Ansatt_nr ="},
                {Resources.WinTid.MonstringJobb,"Jobb_nr = 0" },
                {Resources.WinTid.JobbNrErLik, "Jobb_nr ="}
            };
        }

        private void SaveAbsenceCodeAuditLogChanges(AssembleCodeCargo originalCargo, AssembleCodeCargo newCargo,
            ITransactionHelper t)
        {
            // A null original or new cargo stays null, so one side of the comparison can be
            // absent. The created and deleted event types in the options below cover those cases.
            var originalAuditableCargo = originalCargo == null ? null : AbsenceCodeCargoAuditable.GetAbsenceCodeCargoAuditable(originalCargo);
            var newAuditableCargo = newCargo == null ? null : AbsenceCodeCargoAuditable.GetAbsenceCodeCargoAuditable(newCargo);
            // Sets which event type is used for a create, a change or a delete. The code number
            // and name are written into every entry even when they did not change, so each entry
            // can be matched to its code.
            var changed = new AuditObjectChangeOptions(AuditEventType.AbsenceCodeCreated,
                            AuditEventType.AbsenceCodeChanged, AuditEventType.AbsenceCodeDeleted)
            {
                AuditKeysToAlwaysInclude = new System.Collections.Generic.List<AuditLogDataKey>()
                {
                    AuditLogDataKey.AbsenceCodeNr,
                    AuditLogDataKey.AbsenceCodeName
                }
            };

            var auditableChanges = originalAuditableCargo
                .GetAuditChanges(newAuditableCargo, changed);

            // When nothing audited differs, no entry is written.
            if (!auditableChanges.HasChanges)
            {
                return;
            }

            var auditLogService = new AuditLogService();
            // The entry is attributed to the internal MinWinTid system identity, not to a user.
            var auditLog = AuditLogService.CreateAuditLogEntry(
                AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid),
                auditableChanges);

            // Writes into the caller's transaction t, which is neither aborted nor finalized here,
            // so the audit entry is kept or lost together with the caller's save.
            auditLogService.SaveNewLogEntry(auditLog, t);
        }

        private void SaveOvertimeCodeAuditLogChanges(OvertidsKodeCargo originalCargo, OvertidsKodeCargo newCargo,
           ITransactionHelper t)
        {
            // Same flow as the absence code audit, using overtime code events. The code id and
            // name are always included in the entry.
            var originalAuditableCargo = originalCargo == null ? null : OvertimeCodeCargoAuditable.GetOvertimeCodeCargoAuditable(originalCargo);
            var newAuditableCargo = newCargo == null ? null : OvertimeCodeCargoAuditable.GetOvertimeCodeCargoAuditable(newCargo);
            var changed = new AuditObjectChangeOptions(AuditEventType.OvertimeCodeCreated,
                            AuditEventType.OvertimeCodeChanged, AuditEventType.OvertimeCodeDeleted)
            {
                AuditKeysToAlwaysInclude = new System.Collections.Generic.List<AuditLogDataKey>()
                {
                    AuditLogDataKey.OvertimeCodeId,
                    AuditLogDataKey.OvertimeCodesName
                }
            };

            var auditableChanges = originalAuditableCargo
                .GetAuditChanges(newAuditableCargo, changed);

            if (!auditableChanges.HasChanges)
            {
                return;
            }

            var auditLogService = new AuditLogService();
            var auditLog = AuditLogService.CreateAuditLogEntry(
                AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid),
                auditableChanges);

            // Saved in the caller's transaction. Closing it is left to the caller.
            auditLogService.SaveNewLogEntry(auditLog, t);
        }

        private void SaveAttendanceCodeAuditLogChanges(OvertidsKodeCargo originalCargo, OvertidsKodeCargo newCargo,
            ITransactionHelper t)
        {
            // Attendance codes are carried in the same OvertidsKodeCargo type as overtime codes,
            // but are audited through the attendance auditable type and the attendance event
            // types.
            var originalAuditableCargo = originalCargo == null ? null : AttendanceCodeCargoAuditable.GetAttendanceCodeCargoAuditable(originalCargo);
            var newAuditableCargo = newCargo == null ? null : AttendanceCodeCargoAuditable.GetAttendanceCodeCargoAuditable(newCargo);
            var changed = new AuditObjectChangeOptions(AuditEventType.AttendanceCodeCreated,
                            AuditEventType.AttendanceCodeChanged, AuditEventType.AttendanceCodeDeleted)
            {
                AuditKeysToAlwaysInclude = new System.Collections.Generic.List<AuditLogDataKey>()
                {
                    AuditLogDataKey.AttendanceCodeNr,
                    AuditLogDataKey.AttendanceCodeName
                }
            };

            var auditableChanges = originalAuditableCargo
                .GetAuditChanges(newAuditableCargo, changed);

            if (!auditableChanges.HasChanges)
            {
                return;
            }

            var auditLogService = new AuditLogService();
            var auditLog = AuditLogService.CreateAuditLogEntry(
                AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid),
                auditableChanges);

            // Saved in the caller's transaction, like the other two audit helpers.
            auditLogService.SaveNewLogEntry(auditLog, t);
        }

        public bool IsStaffing2Enabled()
        {
            // Passes null as the transaction argument to the one-argument overload.
            return IsStaffing2Enabled(null);
        }
    }
}
