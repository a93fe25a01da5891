/*
 * Saves and deletes overtime rules as a tree. A global rule holds holiday-type groups, and each
 * group holds weekday day types that carry one general rule and a list of time zones. Save methods
 * walk the tree from the top down, writing each parent first so that its number or generated id
 * can be stamped onto its children. Deletes go the other way: zones, then the general rule, then
 * the day type, then the rule row. Every method gets a transaction object from DataHelper, and
 * nested calls pass it on so that a whole tree is written as one unit of work.
 */
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Calmeria.Service.Grunndata
{
    public partial class GrunndataService: AbstractService
    {
        /// <summary>Saves an ot rule list</summary>
        public void SaveGlobalOtRuleList(GeneriskIdOgCargoListe<int, Cargo.Grunndata.GlobalOtRuleCargo> c) =>
            SaveGlobalOtRuleList(c, null);

        ///<summary>Saves an ot rule list</summary>
        internal void SaveGlobalOtRuleList(GeneriskIdOgCargoListe<int, Cargo.Grunndata.GlobalOtRuleCargo> c,
            ITransactionHelper transaction)
        {
            // When the caller passes null, this method owns t: it aborts t on failure and
            // finalizes it in finally. The same ownership pattern repeats in every method below.
            Log.TraceEntry(c, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            // The removed entries are collected before any writes. The save loop skips them and
            // the last loop deletes them, so a cargo that is both changed and removed is only
            // deleted.
            var deleted = c.ListSlettede();

            try
            {

                foreach (var otRuleCargo in c)
                {
                    if (deleted.ContainsValue(otRuleCargo))
                        continue;

                    // Unchanged cargos are passed over without any database call.
                    if (otRuleCargo.IsChanged)
                    {
                        if (otRuleCargo.IsNew)
                        {
                            // New rules take their number from the database before SaveOtRule
                            // runs, because the holiday-type list below is saved under that same
                            // number. SaveOtRule's return value is not used here.
                            otRuleCargo.OtRuleCargo.OtRegelNr = GetNextAvailableRuleNr(t);
                        }

                        SaveOtRule(otRuleCargo.OtRuleCargo, t);
                        SaveHolidayTypeOtRuleList(otRuleCargo.HolidayTypeOtRuleList, otRuleCargo.OtRuleCargo.OtRegelNr, t);
                    }
                }

                // Deletions run after all saves, each through DeleteGlobalOtRule, which throws
                // ConstraintException for a rule that is still in use and so aborts an owned
                // transaction.
                foreach (var di in deleted)
                {
                    var cargo = di.Value;
                    DeleteGlobalOtRule(cargo, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av OtRule", ex);
                if (transaction == null)
                    t.Abort();
                // A bare throw rethrows the original exception with its stack intact after the
                // abort.
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        public int SaveNewOtRuleCargo(GlobalOtRuleCargo cargo) =>
            SaveNewOtRuleCargo(cargo, null);

        /// <summary>
        /// Always assigns a fresh rule number, whatever the cargo's IsNew state, then writes the
        /// rule and its holiday-type subtree in one transaction. Returns the number that was
        /// assigned.
        /// </summary>
        internal int SaveNewOtRuleCargo(GlobalOtRuleCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                cargo.OtRuleCargo.OtRegelNr = GetNextAvailableRuleNr(t);
                SaveOtRule(cargo.OtRuleCargo, t);
                SaveHolidayTypeOtRuleList(cargo.HolidayTypeOtRuleList, cargo.OtRuleCargo.OtRegelNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed to save new overtime rule.", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            // Reached only on success, since every failure path rethrows.
            Log.TraceExit();

            return cargo.OtRuleCargo.OtRegelNr;
        }

        ///<summary>Save UrBuaOtRule lists graph</summary>
        private void SaveHolidayTypeOtRuleList(StaticCargoList<Cargo.Grunndata.HolidayTypeOtRuleCargo> staticCargoList, int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(staticCargoList, ruleNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {

                // The holiday-type entries are not rows of their own here; only their weekday
                // lists are written, all under the same ruleNr.
                foreach (var holidayTypeOtRuleCargo in staticCargoList)
                {
                    SaveWeekDayOtRuleList(holidayTypeOtRuleCargo.WeekDayOtRuleList, ruleNr, t);
                }

            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av HolidayTypeOtRuleList", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>Save weekday overtime rule</summary>
        public void SaveWeekdayOtRule(WeekdayOvertimeRule cargo, int ruleNr) =>
            SaveWeekdayOtRule(cargo, ruleNr, null);

        private void SaveWeekdayOtRule(WeekdayOvertimeRule cargo, int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, ruleNr);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Builds a fresh general-rule cargo from the weekday model's fields, so
                // SaveOtGeneralRule works on that copy rather than on cargo.GeneralRule.
                var generalRule = new OtGeneralRuleCargo(cargo.GeneralRule.OtRegelGenerellId, cargo.GeneralRule.OtDagtypeId,
                    cargo.GeneralRule.Mandag, cargo.GeneralRule.Tirsdag, cargo.GeneralRule.Onsdag, cargo.GeneralRule.Torsdag,
                    cargo.GeneralRule.Fredag, cargo.GeneralRule.Lordag, cargo.GeneralRule.Sondag,
                    cargo.GeneralRule.MinMaksRegelNr);

                // The day type is saved first because its id, whether new or existing, is the
                // parent key that the general rule and the zones are linked to.
                long dayTypeId = SaveOtDayType(new OtDayTypeCargo(cargo.DayType.OtDagtypeId, cargo.DayType.OtRegelNr, cargo.DayType.HellType, cargo.DayType.OtDagtypeNavn), ruleNr, t);
                SaveOtGeneralRule(generalRule, dayTypeId, t);

                // An id of -1 marks a day type that was not yet stored. The generated id is
                // written back to the model and to every zone. For example, if the day type is
                // inserted as 57, then DayType.OtDagtypeId and each zone's OtDagtypeId become 57
                // before the zone list is reconciled.
                if (cargo.DayType.OtDagtypeId == -1)
                {
                    cargo.DayType.OtDagtypeId = dayTypeId;
                    if (cargo.ZoneRuleList != null)
                    {
                        foreach (var z in cargo.ZoneRuleList)
                        {
                            z.OtDagtypeId = dayTypeId;
                        }
                    }
                }
                // Reconciles the zones against what is stored for this day type, so zones left out
                // of ZoneRuleList are deleted.
                SaveWeekdayOtRuleZoneList(cargo.DayType.OtDagtypeId, cargo.ZoneRuleList, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Saving weekday overtime rule failed.", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>Sletter en enkelt OT-beregningsregelen</summary>
        public void DeleteOvertimeRule(OvertimeRuleIdModel model) =>
            DeleteOvertimeRule(model, null);

        /// <summary>Sletter en enkelt OT-beregningsregelen</summary>
        private void DeleteOvertimeRule(OvertimeRuleIdModel model, ITransactionHelper transaction)
        {
            Log.TraceEntry(model, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A null WeekdayIdsList is skipped. For each weekday, children go before parents:
                // first zones, then the general rule, then the day type.
                model.WeekdayIdsList?.ForEach(weekdayIds =>
                {
                    DeleteOtRuleZoneByDayType(weekdayIds.DayTypeId, t);
                    DeleteOtGeneralRule(weekdayIds.OtRuleGeneralId, t);
                    DeleteOtDayType(weekdayIds.DayTypeId, t);
                });

                // An OvertimeRuleId of -1 means only the weekday parts are removed and no rule row
                // is deleted.
                if (model.OvertimeRuleId != -1)
                    DeleteOtRule(model.OvertimeRuleId, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av OtRule", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        ///<summary>Save UrBuaOtRule lists graph</summary>
        private void SaveWeekDayOtRuleList(GeneriskIdOgCargoListe<long, Cargo.Grunndata.WeekDayOtRuleCargo> weekDayOtRuleListe, int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(weekDayOtRuleListe, ruleNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            // As in SaveGlobalOtRuleList, removed entries are taken once before the loop, skipped
            // during saving and deleted afterwards.
            var deleted = weekDayOtRuleListe.ListSlettede();

            try
            {

                foreach (var weekDayOtRuleCargo in weekDayOtRuleListe)
                {
                    if (deleted.ContainsValue(weekDayOtRuleCargo))
                        continue;

                    if (weekDayOtRuleCargo.IsChanged)
                    {
                        // id is the day type's id, either the newly generated one or the existing
                        // OtDagtypeId, and it links the general rule and the zones to their
                        // parent.
                        long id = SaveOtDayType(weekDayOtRuleCargo.DayType, ruleNr, t);
                        SaveOtGeneralRule(weekDayOtRuleCargo.GeneralRule, id, t);
                        // Zones are written through the list's own change tracking; see
                        // SaveOtRuleZoneList.
                        SaveOtRuleZoneList(weekDayOtRuleCargo.ZoneRuleList, id, t);
                    }
                }

                foreach (var di in deleted)
                {
                    var cargo = di.Value;
                    // Removed weekday entries are deleted child-first, with zones by day type, so
                    // every zone of the day type goes, not only the tracked ones.
                    DeleteOtRuleZoneByDayType(cargo.DayType.OtDagtypeId, t);
                    DeleteOtGeneralRule(cargo.GeneralRule.OtRegelGenerellId, t);
                    DeleteOtDayType(cargo.DayType.OtDagtypeId, t);
                }

            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av OtRule", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>Deletes all OtRuleZones based on OtDayType</summary>
        private void DeleteOtRuleZoneByDayType(long dayTypeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(dayTypeId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Removes every zone row tied to the day type in one data-layer call.
                GrunndataSqlDb.DeleteOtRuleZoneByDayType(dayTypeId, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av OtRuleZone by dayType, dayTypeId =" + dayTypeId, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        ///<summary>Sletter en enkelt ot rule</summary>
        private void DeleteGlobalOtRule(GlobalOtRuleCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The in-use check comes before any delete, so a rule that is still referenced is
                // left untouched and the ConstraintException reaches the caller.
                if (CheckIfOtRuleIsInUse(cargo.OtRuleCargo.OtRegelNr, t))
                {
                    throw new ConstraintException("Error: OtRule code nr=" + cargo.OtRuleCargo.OtRegelNr + "  is in use and can not be removed.");
                }

                // The weekday subtree goes first and the rule row last, keeping the
                // child-before-parent order.
                DeleteHolidayTypeOtRuleList(cargo.HolidayTypeOtRuleList, cargo.OtRuleCargo.OtRegelNr, t);
                DeleteOtRule(cargo.OtRuleCargo.OtRegelNr, t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        ///<summary>Delete HolidayTypeOtRuleList graph</summary>
        private void DeleteHolidayTypeOtRuleList(StaticCargoList<Cargo.Grunndata.HolidayTypeOtRuleCargo> staticCargoList, int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(staticCargoList, ruleNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Each holiday-type group's weekday list is handed to DeleteWeekDayOtRuleList
                // under the same rule number.
                foreach (var holidayTypeOtRuleCargo in staticCargoList)
                {
                    DeleteWeekDayOtRuleList(holidayTypeOtRuleCargo.WeekDayOtRuleList, ruleNr, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av HolidayTypeOtRuleList", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        ///<summary>Delete WeekDayOtRule list</summary>
        private void DeleteWeekDayOtRuleList(GeneriskIdOgCargoListe<long, Cargo.Grunndata.WeekDayOtRuleCargo> generiskIdOgCargoListe, int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(generiskIdOgCargoListe, ruleNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {

                // Database rows are not deleted in this loop. Each entry is removed from the list,
                // and the list is then passed to SaveWeekDayOtRuleList, whose pass over
                // ListSlettede issues the deletes.
                foreach (var otWeekDayCargo in generiskIdOgCargoListe)
                {
                    generiskIdOgCargoListe.Remove(otWeekDayCargo);
                }

                SaveWeekDayOtRuleList(generiskIdOgCargoListe, ruleNr, t);

            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av HolidayTypeOtRuleList", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

        }

        ///<summary>Saves an ot rule</summary>
        internal static int SaveOtRule(Cargo.Grunndata.OtRuleCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            int returnValue;

            try
            {
                // A name clash reported by the database check stops the save with
                // ConstraintException before any write.
                if (GrunndataSqlDb.CheckIfOtRuleNameExist(c.OtRegelNr, c.OtRegelNavn, t))
                {
                    throw new ConstraintException("Error: OvertimeRule name=" + c.OtRegelNavn + "  already exist. Id=" + c.OtRegelNr + " not saved.");
                }

                // Existing rules return their own number, while new rules return whatever
                // NewOtRule yields.
                returnValue = c.OtRegelNr;
                if (c.IsNew)
                {
                    returnValue = GrunndataSqlDb.NewOtRule(c, t);
                }
                else
                {
                    GrunndataSqlDb.UpdateOtRule(c, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring  av OtRule, OtRegelNr =" + c.OtRegelNr, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>Saves an ot general rule</summary>
        internal static long SaveOtGeneralRule(OtGeneralRuleCargo c, long id, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, id, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            long returnValue;

            try
            {
                // A new general rule is stamped with its parent day type id before the insert. An
                // update leaves OtDagtypeId as it is and returns the stored OtRegelGenerellId.
                if (c.IsNew)
                {
                    c.OtDagtypeId = id;
                    returnValue = GrunndataSqlDb.NewOtGeneralRule(c, t);
                }
                else
                {
                    GrunndataSqlDb.UpdateOtGeneralRule(c, t);
                    returnValue = c.OtRegelGenerellId;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring  av OtGeneralRule, OtRegelGenerellId =" + c.OtRegelGenerellId, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>Saves an ot day type</summary>
        internal static long SaveOtDayType(OtDayTypeCargo c, int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, ruleNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            long returnValue;

            try
            {
                // Uniqueness is checked on the day type name together with its holiday type and
                // rule number, and a clash stops the save before any write.
                if (GrunndataSqlDb.CheckIfWeekOtRuleNameExist(c.OtDagtypeId, c.OtDagtypeNavn, c.HellType, ruleNr, t))
                {
                    throw new ConstraintException("Error: Weekday OvertimeRule name=" + c.OtDagtypeNavn + " for HolidayType=" + c.HellType +
                                                  "  already exist. Id=" + c.OtDagtypeId + " not saved.");
                }

                // Only new day types are assigned ruleNr. An update keeps the rule number the
                // cargo already carries.
                if (c.IsNew)
                {
                    // The returned id is the key that callers pass on to the general rule and the
                    // zones.
                    c.OtRegelNr = ruleNr;
                    returnValue = GrunndataSqlDb.NewOtDayType(c, t);
                }
                else
                {
                    GrunndataSqlDb.UpdateOtDayType(c, t);
                    returnValue = c.OtDagtypeId;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring  av OtDayType, OtDagtypeId =" + c.OtDagtypeId, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Public entry point that starts its own transaction.
        /// </summary>
        public void SaveWeekdayOtRuleZoneList(long dayTypeId, List<Cargo.Grunndata.OtRuleZoneCargo> zoneCargos) =>
            SaveWeekdayOtRuleZoneList(dayTypeId, zoneCargos, null);

        internal void SaveWeekdayOtRuleZoneList(long dayTypeId, List<Cargo.Grunndata.OtRuleZoneCargo> zoneCargos, ITransactionHelper transaction)
        {
            Log.TraceEntry(dayTypeId, zoneCargos, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Reconciles the stored zones with the incoming list. For example, if zones 10, 11
                // and 12 are stored and the list holds 11 plus one other, then 10 and 12 are
                // deleted and every incoming zone is saved. A null or empty list deletes every
                // stored zone for the day type.
                var existingZones = ListOtRuleZoneByDayTypeId(dayTypeId, t).Values.ToList();

                var newZonesIsNullish = zoneCargos.IsNullOrEmpty();

                foreach (var zone in existingZones)
                {
                    if (newZonesIsNullish || !zoneCargos.Any(x => x.OtRegelSonerId == zone.OtRegelSonerId))
                    {
                        DeleteOtRuleZone(zone.OtRegelSonerId, t);
                    }
                }
            
                // IsNullOrEmpty already covers null for the delete pass, but the foreach below
                // still needs this guard, because iterating a null list throws.
                if (zoneCargos != null)
                {
                    foreach (var ruleZone in zoneCargos)
                    {                     
                        // Each zone is copied into a new cargo, and only the fields listed here
                        // plus TilKlokke reach the database.
                        var zone = new Cargo.Grunndata.OtRuleZoneCargo(ruleZone.OtRegelSonerId, ruleZone.OtDagtypeId, ruleZone.FraKlokke, ruleZone.BerTidsTypeNr, ruleZone.KategoriNr, ruleZone.DagNr);

                        // TilKlokke is copied only when it differs from the minimum-value
                        // constant, so a zone with no end time keeps the new cargo's default.
                        if (ruleZone.TilKlokke != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                            zone.TilKlokke = ruleZone.TilKlokke;

                        SaveOtRuleZone(zone, t);
                    }
                }
                // Exit is traced inside the try, before an owned transaction is finalized.
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av OtRuleZone", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }


        ///<summary>Save an ot zone rule list</summary>
        internal void SaveOtRuleZoneList(GeneriskIdOgCargoListe<long, Cargo.Grunndata.OtRuleZoneCargo> c, long id, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, id, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            // The changed, new and removed sets are all captured before any write.
            var changed = c.ListEndrede();
            var newCargos = c.ListNye();
            var deleted = c.ListSlettede();

            try
            {
                // Changed zones are saved with the day type id they already carry.
                foreach (var zoneCargo in changed)
                {
                    SaveOtRuleZone(zoneCargo.Value, t);
                }

                foreach (var zoneCargo in newCargos)
                {
                    // New zones take the parent day type id before they are saved.
                    zoneCargo.OtDagtypeId = id;
                    SaveOtRuleZone(zoneCargo, t);
                }

                foreach (var di in deleted)
                {
                    var cargo = di.Value;
                    // Removed zones are deleted by their own zone id.
                    DeleteOtRuleZone(cargo.OtRegelSonerId, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av OtRuleZone", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Adjust times to use correct dates before writing OtRuleZone to database. 
        /// </summary>
        private static void SanitizeOtRuleZoneBeforeSave(Cargo.Grunndata.OtRuleZoneCargo c)
        {            
            // The day of month in FraKlokke carries the weekday number, so DagNr is always derived
            // from it, whatever DagNr held before. For example, day 3 at 08:00 gives DagNr 3, and
            // FraKlokke is moved back 2 days to day 1 at 08:00.
            c.DagNr = c.FraKlokke.Day;
            c.FraKlokke = c.FraKlokke.AddDays(-(c.DagNr - 1));  // -1 to not alter the date for day 1 (= 1900-01-01)
        }

        ///<summary>Saves an ot rule zone</summary>
        internal static long SaveOtRuleZone(Cargo.Grunndata.OtRuleZoneCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            long returnValue;

            try
            {
                // Sanitizing changes the caller's cargo in place, so the DagNr and FraKlokke it
                // holds after the save are the normalized values.
                SanitizeOtRuleZoneBeforeSave(c);
                if (c.IsNew)
                {
                    // Whether the row is inserted or updated depends on the cargo's IsNew flag. An
                    // update returns the existing OtRegelSonerId.
                    returnValue = GrunndataSqlDb.NewOtRuleZone(c, t);
                }
                else
                {
                    GrunndataSqlDb.UpdateOtRuleZone(c, t);
                    returnValue = c.OtRegelSonerId;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring  av OtRuleZone, OtRegelSonerId =" + c.OtRegelSonerId, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>Check if Holidays are generated for periods from given date</summary>
        public bool CheckIfHolidaysAreGeneratedFromGivenDate(DateTime date) =>
            CheckIfHolidaysAreGeneratedFromGivenDate(date, null);

        /// <summary>Check if Holidays are generated for periods from given date</summary>
        internal bool CheckIfHolidaysAreGeneratedFromGivenDate(DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(date, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            // The result stays false unless the query reports that holidays are generated.
            var isGenerated = false;
            try
            {
                // There is no catch: an error propagates without Abort, while finally still
                // finalizes an owned transaction.
                if (GrunndataSqlDb.CheckIfHolidaysAreGeneratedFromGivenDate(date, t))
                {
                    isGenerated = true;
                }
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(isGenerated);
            return isGenerated;
        }

        ///<summary>Check if given rule is used</summary>
        public bool CheckIfOtRuleIsInUse(int ruleNr) =>
            CheckIfOtRuleIsInUse(ruleNr, null);

        ///<summary>Check if given rule is used</summary>
        internal bool CheckIfOtRuleIsInUse(int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ruleNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            var isUsed = false;
            try
            {
                // This is the check DeleteGlobalOtRule relies on. Passing t lets it see rows
                // written earlier in the same transaction.
                if (GrunndataSqlDb.CheckIfOtRuleIsInUse(ruleNr, t))
                {
                    isUsed = true;
                }
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(isUsed);
            return isUsed;
        }

        /// <summary>Get first available rule Nr</summary>
        public int GetNextAvailableRuleNr() =>
            GetNextAvailableRuleNr(null);

        /// <summary>Get first available rule Nr</summary>
        internal static int GetNextAvailableRuleNr(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            int returnValue;
            try
            {
                // The number comes from the database inside the given transaction.
                // SaveGlobalOtRuleList therefore asks for it per new cargo, just before that cargo
                // is saved.
                returnValue = GrunndataSqlDb.GetNextAvailableRuleNr(t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>List all OtGeneralRules</summary>
        public List<OtGeneralRuleCargo> ListOtGeneralRule() =>
            ListOtGeneralRule(null);

        /// <summary>List all OtGeneralRules</summary>
        internal List<OtGeneralRuleCargo> ListOtGeneralRule(ITransactionHelper transaction)
        {
            // The transaction is wrapped in an anonymous object so that the trace records it as a
            // named value.
            Log.TraceEntry(new { transaction });
            var t = DataHelper.GetTransactionObject(transaction);
            List<OtGeneralRuleCargo> returnValue;
            try
            {
                // Returns the data layer's list as is, with no filtering.
                returnValue = GrunndataSqlDb.ListOtGeneralRule(t);
            }
            catch (Exception ex)
            {

                Log.TraceCatch(ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>List all OtDayTypes</summary>
        public GeneriskIdOgCargoListe<long, OtDayTypeCargo> ListOtDayType() =>
            ListOtDayType(null);

        /// <summary>List all OtDayTypes</summary>
        internal GeneriskIdOgCargoListe<long, OtDayTypeCargo> ListOtDayType(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });
            var t = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<long, OtDayTypeCargo> returnValue;
            try
            {
                // Returns every day type as the tracked id-and-cargo list that the data layer
                // builds.
                returnValue = GrunndataSqlDb.ListOtDayType(t);
            }
            catch (Exception ex)
            {

                Log.TraceCatch(ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>List all OtSoneRuler</summary>
        public GeneriskIdOgCargoListe<long, OtRuleZoneCargo> ListOtRuleZone() =>
            ListOtRuleZone(null);

        /// <summary>List all OtSoneRuler</summary>
        internal GeneriskIdOgCargoListe<long, OtRuleZoneCargo> ListOtRuleZone(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });
            var t = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<long, OtRuleZoneCargo> returnValue;
            try
            {
                // Returns all zones, across day types, in the same tracked list form.
                returnValue = GrunndataSqlDb.ListOtRuleZone(t);
            }
            catch (Exception ex)
            {

                Log.TraceCatch(ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }
    }
}
