/*
 * Service-layer operations for shift holiday profiles, holiday types, terminal answer values and
 * overtime rules, with each database step delegated to GrunndataSqlDb. Each public method passes
 * null to an internal overload that takes an ITransactionHelper, so that overload gets and
 * finishes a transaction of its own, while internal callers can run several operations in one
 * shared transaction. Overtime rule zones read from the database pass through
 * SanitizeOvertimeRuleZones, which moves their clock times onto a day-numbered timeline.
 * GetRecalculatedOvertimeRuleZones copies client-sent zones and runs them through that same step.
 * ListGlobalOtRule joins rules, day types, general rules, zones and holiday types into one nested
 * structure keyed by rule number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Grunndata
{
    public partial class GrunndataService : AbstractService
    {
#region HellidagsprofilSkift


        /// <summary>
        /// Deletes a holiday profile and its calendar rows in a transaction of its own, and returns
        /// the value the data layer gives for the profile delete.
        /// </summary>
        public int SlettHellidagsprofil(int hellidagsprofilId)
        {
            return SlettHellidagsprofil(hellidagsprofilId, null);
        }

        /// <summary>
        /// Transaction ownership: when transaction is null, the helper from GetTransactionObject
        /// belongs to this call, so it is aborted on any exception and finalized in finally. When
        /// the caller passes one, neither happens and the caller decides its outcome. Every
        /// overload below that takes an ITransactionHelper follows this same pattern.
        /// </summary>
        internal int SlettHellidagsprofil(int hellidagsprofilId, ITransactionHelper transaction)
        {
            Log.TraceEntry(hellidagsprofilId, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            int result;
            try
            {

                // The in-use check runs first, so a profile that is still referenced is rejected
                // with ConstraintException before anything is deleted. The message comes from a
                // resource string with the id filled in.
                if (GrunndataSqlDb.CheckIfHellidagsprofilIdIsInUse(hellidagsprofilId, trans))
                {
                    throw new ConstraintException(String.Format(Resources.WinTid.HolidayProfileIsInUse, hellidagsprofilId));
                }

                // Calendar rows are removed before the profile row, inside the same transaction,
                // so a failure on the second delete aborts both when this call owns the
                // transaction.
                GrunndataSqlDb.SlettKalHellidags(hellidagsprofilId, trans);

                result = GrunndataSqlDb.SlettHellidagsprofil(hellidagsprofilId, trans);
                
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lists every shift holiday profile with its calendar rows filled in, in a transaction of
        /// its own.
        /// </summary>
        public GeneriskIdOgCargoListe<int, HellidagsprofilSkiftCargo> ListHellidagsprofilSkift()
        {
            return ListHellidagsprofilSkift(null);
        }

        internal GeneriskIdOgCargoListe<int, HellidagsprofilSkiftCargo> ListHellidagsprofilSkift(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<int, HellidagsprofilSkiftCargo> result;
            try
            {
                var hellidagsprofilList = GrunndataSqlDb.ListHellidagsprofilSkift(trans);

                // Fills each profile's calendar list with one extra query per profile. IsChanged
                // is cleared after the list is attached, so a freshly loaded profile does not
                // start out flagged as edited.
                foreach (HellidagsprofilSkiftCargo cargo in hellidagsprofilList)
                {
                    cargo.KalHellidagsListeSkift = GrunndataSqlDb.ListKalHellidagsprofilSkift(cargo.HellProfilSkiftNr, trans);
                    cargo.IsChanged = false;
                }

                result = hellidagsprofilList;
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Hellidagsprofil",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Loads only the calendar rows of one shift holiday profile. The method is static, so it
        /// uses no instance state and can be called without a service object.
        /// </summary>
        internal static RelationCargoList<KalHellidagsprofilSkiftCargo> ListKalHellidagsprofilSkift(int hellidagsprofilSkiftId,
                                                                                                   ITransactionHelper transaction)
        {
            Log.TraceEntry(hellidagsprofilSkiftId, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<KalHellidagsprofilSkiftCargo> result;
            try
            {
                result = GrunndataSqlDb.ListKalHellidagsprofilSkift(hellidagsprofilSkiftId, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av BrukerGruppeFunksjon",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Saves a new or existing shift holiday profile together with its calendar rows, in one
        /// transaction of its own.
        /// </summary>
        public void LagreHellidagsprofilSkift(HellidagsprofilSkiftCargo c)
        {
            LagreHellidagsprofilSkift(c, null);
        }

        /// <summary>
        /// All validation runs before any write: first the name check, then the duplicate-row
        /// check. Only after both pass is the profile inserted or updated and its calendar rows
        /// replaced, so a rejected save leaves the database as it was.
        /// </summary>
        internal void LagreHellidagsprofilSkift(HellidagsprofilSkiftCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            try
            {
                // If the data layer reports the name as existing for this number and name, the
                // save stops with ConstraintException before any row is written.
                if (GrunndataSqlDb.CheckIfHellidagsprofilSkiftNameExist(c.HellProfilSkiftNr, c.HellProfilSkiftNavn, trans))
                {
                    throw new ConstraintException("Error: HellidagsprofilSkift name=" + c.HellProfilSkiftNavn +
                                                  "  already exist. HellProfilSkiftNr=" + c.HellProfilSkiftNr + " not saved.");
                }

                // Each calendar row is keyed by its holiday type and FraSkjemaNr. For example,
                // type 3 with FraSkjemaNr 12 gives "3_12". A second row with the same pair throws
                // a ValidationException carrying the resource name HolidayTypeNameAlreadyInUse, so
                // this method writes no duplicate pair.
                var keySet = new Dictionary<string, KalHellidagsprofilSkiftCargo>();
                foreach (var kalHellidagsprofilSkiftCargo in c.KalHellidagsListeSkift)
                {
                    var key = kalHellidagsprofilSkiftCargo.HellTyperType + "_" + kalHellidagsprofilSkiftCargo.FraSkjemaNr;
                    if (!keySet.ContainsKey(key))
                    {
                        keySet.Add(key, kalHellidagsprofilSkiftCargo);
                    }
                    else
                    {
                        var ex = new SupportLibrary.Exceptions.ValidationException("Duplicate rows");
                        ex.ResourceName = "HolidayTypeNameAlreadyInUse";
                        throw ex;
                    }
                }

                // A new profile gets its number from GetNextAvailableHellidagsprofilSkiftNr. That
                // number is then checked against a full reload of all profiles inside the same
                // transaction, and a clash throws ConstraintException before the insert.
                if (c.IsNew)
                {
                    c.HellProfilSkiftNr = GrunndataSqlDb.GetNextAvailableHellidagsprofilSkiftNr(trans);
                    if (ListHellidagsprofilSkift(trans).FinnesId(c.HellProfilSkiftNr))
                    {
                        throw new ConstraintException("Error: HellidagsprofilSkift Id=" + c.HellProfilSkiftNr + "  already exist. Id=" + c.HellProfilSkiftNr +
                                                      " not saved.");
                    }

                    GrunndataSqlDb.NyHellidagsprofilSkift(c, trans);
                    // Calendar rows are saved after the profile row, because
                    // LagreKalHellidagsprofilSkiftList stamps each row with the number that was
                    // just assigned.
                    LagreKalHellidagsprofilSkiftList(c.KalHellidagsListeSkift, c.HellProfilSkiftNr, trans);
                }
                else
                {
                    // An existing profile keeps its number. After the update, its calendar rows
                    // are replaced by the same delete-then-insert step as for a new profile.
                    GrunndataSqlDb.EndreHellidagsprofilSkift(c, trans);
                    LagreKalHellidagsprofilSkiftList(c.KalHellidagsListeSkift, c.HellProfilSkiftNr, trans);
                }
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Replaces the calendar rows of one profile. The stored rows for that number are deleted,
        /// then each row in the list is stamped with the number and inserted. The delete and the
        /// inserts share one transaction.
        /// </summary>
        private void LagreKalHellidagsprofilSkiftList(RelationCargoList<KalHellidagsprofilSkiftCargo> relationCargoList, int hellidagsprofilSkiftNr,
                                                      ITransactionHelper transaction)
        {
            Log.TraceEntry(relationCargoList, hellidagsprofilSkiftNr, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A list that is new and empty is skipped, so no stored rows are deleted. A list
                // that is not new but empty deletes every stored row and inserts none. For
                // example, a list that is not new and has 0 rows clears the profile, while a new
                // list with 2 rows deletes first and then inserts 2.
                if (!relationCargoList.IsNew || relationCargoList.Count > 0)
                {
                    GrunndataSqlDb.SlettKalHellidagsSkift(hellidagsprofilSkiftNr, trans);

                    foreach (KalHellidagsprofilSkiftCargo kalHellidagsCargo in relationCargoList)
                    {
                        kalHellidagsCargo.HellProfilSkiftNr = hellidagsprofilSkiftNr;
                        GrunndataSqlDb.NyKalHellidagsSkift(kalHellidagsCargo, trans);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av KalHellidagsprofilList",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Deletes a shift holiday profile and its calendar rows, in a transaction of its own.
        /// </summary>
        public int SlettHellidagsprofilSkift(int hellidagsprofilSkiftId)
        {
            return SlettHellidagsprofilSkift(hellidagsprofilSkiftId, null);
        }

        internal int SlettHellidagsprofilSkift(int hellidagsprofilSkiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(hellidagsprofilSkiftId, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            int result;
            try
            {
                
                // A profile that is in use is refused with ConstraintException. Otherwise its
                // calendar rows go first and the profile row second, and the data layer's result
                // for the profile delete is returned.
                if (GrunndataSqlDb.CheckIfHellidagsprofilSkiftIdIsInUse(hellidagsprofilSkiftId, trans))
                {
                    throw new ConstraintException("Error: hellidagsprofilSkift nr=" + hellidagsprofilSkiftId +
                                                  "  is in use and can not be removed.");
                }

                GrunndataSqlDb.SlettKalHellidagsSkift(hellidagsprofilSkiftId, trans);

                result = GrunndataSqlDb.SlettHellidagsprofilSkift(hellidagsprofilSkiftId, trans);
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

#endregion

        /// <summary>
        /// Lists holiday types as id and text pairs. includeNone is passed straight to the data
        /// layer.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListHellidagsType(bool includeNone)
        {
            return ListHellidagsType(null, includeNone);
        }

        /// <summary>
        /// Reads the holiday types inside the given or newly obtained transaction.
        /// </summary>
        internal GeneriskIdOgVerdiListe<int, string> ListHellidagsType(ITransactionHelper transaction, bool includeNone)
        {
            Log.TraceEntry(transaction, includeNone);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<int, string> result;

            try
            {
                result = GrunndataSqlDb.ListHellidagsType(trans, includeNone);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Grunndata",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Looks up the integer stored for a terminal registration constant, in a transaction of
        /// its own.
        /// </summary>
        public int GetValueForTerminalAnswer(string registrationConstant)
        {
            return GetValueForTerminalAnswer(registrationConstant, null);
        }

        /// <summary>
        /// This overload has no access modifier, so only code inside the class can pass it a
        /// transaction.
        /// </summary>
        int GetValueForTerminalAnswer(string registrationConstant, ITransactionHelper transaction)
        {
            Log.TraceEntry(registrationConstant, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            int result;

            try
            {
                result = GrunndataSqlDb.GetValueForTerminalAnswer(registrationConstant, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Grunndata",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }
        /// <summary>
        /// Builds the complete overtime rule tree in a transaction of its own.
        /// </summary>
        public GeneriskIdOgCargoListe<int, GlobalOtRuleCargo> ListGlobalOtRule()
        {
            return ListGlobalOtRule(null);
        }
        /// <summary>
        /// For each overtime rule, loads its day types and its general rules keyed by day type id.
        /// Each day type is paired with its zones and its general rule, and the pairs are then
        /// grouped under each holiday type whose HellTyperNr equals the day type's HellType. Each
        /// rule costs two queries plus one zone query per day type.
        /// </summary>
        GeneriskIdOgCargoListe<int, GlobalOtRuleCargo> ListGlobalOtRule(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            // resultList lives outside try so that the returned list can be built after finally
            // has finished the transaction. With no rules it stays empty, and an empty list is
            // returned.
            var resultList = new Dictionary<int, GlobalOtRuleCargo>();

            GeneriskIdOgCargoListe<int, GlobalOtRuleCargo> result;

            try
            {
                GeneriskIdOgCargoListe<int, OtRuleCargo> otRuleCargoList = ListOtRule(trans);
                // Holiday types are loaded once and reused for every rule.
                GeneriskIdOgCargoListe<int, HellidagsTypeCargo> hellidagsTypeCargoList = ListHellidagsTypeCargo(trans);

                foreach (OtRuleCargo otRuleCargo in otRuleCargoList)
                {

                    var holidayTypeOtRuleCargoList = new List<HolidayTypeOtRuleCargo>();
                    GeneriskIdOgCargoListe<long, OtDayTypeCargo> dayTypeCargoList = ListOtDayTypeByRule(otRuleCargo.OtRegelNr, trans);
                    GeneriskIdOgCargoListe<long, OtGeneralRuleCargo> otGeneralRuleCargoList = ListOtGeneralRuleByRuleNrDayTypeIdKey(otRuleCargo.OtRegelNr, trans);
                    var weekDayOtRuleCargoList = new List<WeekDayOtRuleCargo>();
                     
                     foreach (OtDayTypeCargo otDayTypeCargo in dayTypeCargoList)
                     {
                         // Zones come through ListOtRuleZoneByDayTypeId, so their times have
                         // already been sanitized onto the day-numbered timeline.
                         GeneriskIdOgCargoListe<long, OtRuleZoneCargo> otRuleZoneCargoList = ListOtRuleZoneByDayTypeId(otDayTypeCargo.OtDagtypeId, trans);
                         // A day type with no matching general rule is paired with a new, empty
                         // OtGeneralRuleCargo instead.
                         var otGeneralRuleCargo = new OtGeneralRuleCargo();
                         // Is there a OtGeneralRule yes then find it
                         if (otGeneralRuleCargoList.FinnesId(otDayTypeCargo.OtDagtypeId))
                         {
                             otGeneralRuleCargo = otGeneralRuleCargoList[otDayTypeCargo.OtDagtypeId];
                         }
                         var weekDayOtRuleCargo = new WeekDayOtRuleCargo(otDayTypeCargo, otGeneralRuleCargo, otRuleZoneCargoList);
                          weekDayOtRuleCargoList.Add(weekDayOtRuleCargo);
                     }
                     // Every holiday type gets one group, which stays empty when no day type
                     // matches it. A day type whose HellType matches no holiday type ends up in no
                     // group.
                     foreach (HellidagsTypeCargo hellidagsTypeCargo in hellidagsTypeCargoList)
                     {
                         var weekDyOtRuleCargoDictonary = new Dictionary<long, WeekDayOtRuleCargo>();

                         foreach (WeekDayOtRuleCargo remainingWeekdayMinusHoliday in weekDayOtRuleCargoList)
                         {
                             if (remainingWeekdayMinusHoliday.DayType.HellType == hellidagsTypeCargo.HellTyperNr)
                             {
                                 // The key is OtDagtypeId. Dictionary.Add throws if the same id
                                 // appears twice, and that aborts an owned transaction.
                                 weekDyOtRuleCargoDictonary.Add(remainingWeekdayMinusHoliday.DayType.OtDagtypeId, remainingWeekdayMinusHoliday);
                             }
                         }

                         var weekDyOtRuleCargoList = new GeneriskIdOgCargoListe<long, WeekDayOtRuleCargo>(weekDyOtRuleCargoDictonary, false);

                         var holidayTypeOtRuleCargo = new HolidayTypeOtRuleCargo(hellidagsTypeCargo, weekDyOtRuleCargoList);

                         holidayTypeOtRuleCargoList.Add(holidayTypeOtRuleCargo);
                     }
                     var holidayTypeRuleCargoListStatic = new StaticCargoList<HolidayTypeOtRuleCargo>(holidayTypeOtRuleCargoList);

                    var ruleCargo = new GlobalOtRuleCargo(otRuleCargo, holidayTypeRuleCargoListStatic);

                    // The key is OtRegelNr. A repeated rule number makes Dictionary.Add throw
                    // ArgumentException, which is logged and rethrown.
                    resultList.Add(otRuleCargo.OtRegelNr, ruleCargo);
                }

                
                
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Grunndata",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            result = new GeneriskIdOgCargoListe<int, GlobalOtRuleCargo>(resultList, false);
               
            Log.TraceExit(result);

          return result;   
        }

        /// <summary>
        /// Loads the zones of one day type, with sanitized times, in a transaction of its own.
        /// </summary>
        public GeneriskIdOgCargoListe<long, OtRuleZoneCargo> ListOtRuleZoneByDayTypeId(long dayTypeId)
        {
            return ListOtRuleZoneByDayTypeId(dayTypeId, null);
        }

        /// <summary>
        /// Rules sent from clients follow a weird pattern where the endtime/ToDate
        /// on a particular zone must overlap with midnight. We also need to make sure
        /// that the first 'FromDate' represent the initial day and time. As a sanity
        /// check we also need to make sure that the last 'ToDate' ends just before (or equal)
        /// to the last -start of the first zone (this is mostly an issue with full weeks
        /// default schedules. By doing all these fixes we can ensure that regardless
        /// of when we see a rule set we can always display and update it in a sane way
        /// independent of what clients send us.
        /// </summary>
        public void SanitizeOvertimeRuleZones(ref GeneriskIdOgCargoListe<long, OtRuleZoneCargo> zones)
        {
            Log.TraceEntry(zones);

            // For a null list, zones?.Count is null and the comparison is false, so null and empty
            // lists pass through unchanged. Failures are logged and rethrown, and TraceExit is
            // reached only on success.
            try
            {
                /* Special logic we need to apply to the wacky structure /database scheme 
                 * where end day/time just before midnight instead of at the start of the next day.
                 * 
                 * FROM DATABASE: 
                 *      dato_fra         dato_til           dagnr
                 * 7   2233-08-27-07-31 2000-08-27-14-00   1week
                 * 8   2233-08-27-14-30 2000-08-27-24-00   1week
                 * 9   0001-01-01-00-01 2000-08-28-07-00   2week
                 * 10  0001-01-01-07-31 2000-08-28-16-30   2week
                 * 11  0001-01-01-16-31 2000-08-29-00-00   3week
                 */
                if (zones?.Count > 0)
                {
                    // First pass: FraKlokke moves forward DagNr - 1 days and TilKlokke moves
                    // forward one day. For example, DagNr 3 with FraKlokke at 07:31 on day D
                    // becomes 07:31 on D+2, and TilKlokke at 16:30 on day E becomes 16:30 on E+1.
                    // IsChanged is then cleared, so the shift alone does not mark a zone as
                    // changed.
                    foreach (OtRuleZoneCargo cargo in zones)
                    {
                        // The shift is applied again on every call, so running this method twice
                        // on the same list moves every time a second time. Each list must pass
                        // through it only once.
                        cargo.FraKlokke = cargo.FraKlokke.AddDays(cargo.DagNr - 1);

                        cargo.TilKlokke = cargo.TilKlokke.AddDays(1);

                        cargo.IsChanged = false;
                    }

                    // AdjustGantTimeList runs only after every zone has been shifted, so each call
                    // sees the shifted times of all zones rather than a mix of old and new values.
                    foreach (OtRuleZoneCargo cargo in zones)
                    {
                        AdjustGantTimeList(zones, cargo, false);
                    }    
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure sanitizing overtime rule zones",e);
                throw;
            }
        }

        /// <summary>
        /// Copies client-sent zones into a new list, runs them through the same day-numbered shift
        /// used when loading, and returns them keyed 1, 2, 3 and so on, in iteration order.
        /// </summary>
        public GeneriskIdOgCargoListe<long, OtRuleZoneCargo> GetRecalculatedOvertimeRuleZones(List<OtRuleZoneCargo> ruleZoneCargos)
        {
            Log.TraceEntry(ruleZoneCargos);

            try
            {
                // A null argument is treated as an empty list and produces an empty result.
                if (ruleZoneCargos == null) { ruleZoneCargos = new List<OtRuleZoneCargo>(); }

                var otRuleZoneCargoList = new GeneriskIdOgCargoListe<long, OtRuleZoneCargo> { AllowAllItems = true };

                int counter = 1;

                foreach (OtRuleZoneCargo otRuleZoneCargo in ruleZoneCargos)
                {
                    // Each zone is copied into a new cargo from its id, day type, FraKlokke,
                    // BerTidsTypeNr, KategoriNr and DagNr. The steps below therefore change only
                    // the copies, not the caller's objects.
                    var newOtRuleZoneCargo = new OtRuleZoneCargo(otRuleZoneCargo.OtRegelSonerId, otRuleZoneCargo.OtDagtypeId,
                                                                 otRuleZoneCargo.FraKlokke, otRuleZoneCargo.BerTidsTypeNr,
                                                                 otRuleZoneCargo.KategoriNr, otRuleZoneCargo.DagNr);

                    // TilKlokke is copied only when it differs from the min-value constant;
                    // otherwise the constructor's value stays. SanitizeOtRuleZoneBeforeSave sees
                    // this copied value, but the loop further down overwrites it.
                    if (otRuleZoneCargo.TilKlokke != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        newOtRuleZoneCargo.TilKlokke = otRuleZoneCargo.TilKlokke;    
                    }

                    SanitizeOtRuleZoneBeforeSave(newOtRuleZoneCargo);
                    otRuleZoneCargoList.Add(counter, newOtRuleZoneCargo);
                }

                // Make sure that the first day will have the correct #n+ time summed with the 'TilKlokke' from the 
                // last zone. Set a temporary 'broken' value to the 'TilKlokke' so the array doesn't get messed up
                // during the calculation.
                foreach (OtRuleZoneCargo otRuleZoneCargo in otRuleZoneCargoList)
                {
                    // Every zone's TilKlokke becomes the min-value constant plus one day minus one
                    // second. After sanitizing adds one more day, it ends at min-value plus two
                    // days minus one second.
                    var largestDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                    largestDate = largestDate.AddDays(1);
                    otRuleZoneCargo.TilKlokke = largestDate.AddSeconds(-1);
                }

                // Sanitizing shifts FraKlokke by DagNr - 1 days and TilKlokke by one day, then
                // calls AdjustGantTimeList for each zone, just as on load.
                SanitizeOvertimeRuleZones(ref otRuleZoneCargoList);

                counter = 1;

                // Zones are given new keys 1..n in iteration order; for example, three zones get
                // keys 1, 2 and 3.
                var resultCargos = new Dictionary<long, OtRuleZoneCargo>();

                foreach(var zone in otRuleZoneCargoList)
                {
                    resultCargos.Add(counter, zone);
                    counter++;
                }

                otRuleZoneCargoList = new GeneriskIdOgCargoListe<long, OtRuleZoneCargo>(resultCargos, true);

                Log.TraceExit(otRuleZoneCargoList);
                return otRuleZoneCargoList;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure sanitizing overtime rule zones",e);

                throw;
            }
        }

        /// <summary>
        /// Loads the zones and sanitizes them in place before returning, so every zone list from
        /// this method is already on the day-numbered timeline. Callers must not sanitize it again.
        /// </summary>
        internal GeneriskIdOgCargoListe<long, OtRuleZoneCargo> ListOtRuleZoneByDayTypeId(long dayTypeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(dayTypeId, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<long, OtRuleZoneCargo> result;

            try
            {
                result = GrunndataSqlDb.ListOtRuleZoneByDayTypeId(dayTypeId, trans);
                SanitizeOvertimeRuleZones(ref result);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av OtRuleZone",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }
        /// <summary>
        /// Lists every overtime rule, in a transaction of its own.
        /// </summary>
        public GeneriskIdOgCargoListe<int, OtRuleCargo> ListOtRule()
        {
            return ListOtRule(null);
        }

        /// <summary>
        /// Static, so ListGlobalOtRule and other callers can use it without instance state.
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, OtRuleCargo> ListOtRule(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<int, OtRuleCargo> result;

            try
            {
                result = GrunndataSqlDb.ListOtRule(trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av OtRule",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Lists the general rules of one overtime rule, in a transaction of its own.
        /// </summary>
        public GeneriskIdOgCargoListe<long, OtGeneralRuleCargo> ListOtGeneralRuleByRuleNrDayTypeIdKey(int ruleNr)
        {
            return ListOtGeneralRuleByRuleNrDayTypeIdKey(ruleNr, null);
        }

        /// <summary>
        /// The returned list is keyed by day type id, and ListGlobalOtRule relies on this when it
        /// looks up a general rule by OtDagtypeId.
        /// </summary>
        internal static GeneriskIdOgCargoListe<long, OtGeneralRuleCargo> ListOtGeneralRuleByRuleNrDayTypeIdKey(int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ruleNr, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<long, OtGeneralRuleCargo> result;

            try
            {
                result = GrunndataSqlDb.ListOtGeneralRuleByRuleNrDayTypeIdKey(ruleNr, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av OtGeneralRule",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Lists the day types of one overtime rule, in a transaction of its own.
        /// </summary>
        public GeneriskIdOgCargoListe<long, OtDayTypeCargo> ListOtDayTypeByRule(int ruleNr)
        {
            return ListOtDayTypeByRule(ruleNr, null);
        }

        /// <summary>
        /// ListGlobalOtRule iterates these and loads one zone list per day type.
        /// </summary>
        internal static GeneriskIdOgCargoListe<long, OtDayTypeCargo> ListOtDayTypeByRule(int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ruleNr, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<long, OtDayTypeCargo> result;

            try
            {
                result = GrunndataSqlDb.ListOtDayTypeByRule(ruleNr, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av OtDayType",e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Deletes one overtime rule in a transaction of its own.
        /// </summary>
        public int DeleteOtRule(int otRegelNr)
        {
            return DeleteOtRule(otRegelNr,null);
        }
        /// <summary>
        /// Makes a single data-layer call and returns its result. This method itself removes no day
        /// types, general rules or zones.
        /// </summary>
        internal static int DeleteOtRule(int otRegelNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(otRegelNr, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            int result;

            try
            {
                result = GrunndataSqlDb.DeleteOtRule(otRegelNr, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av OtRule, OtRegelNr =" + otRegelNr,e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Deletes one general overtime rule by id in a transaction of its own.
        /// </summary>
        public long DeleteOtGeneralRule(long otRegelGenerellId )
        {
            return DeleteOtGeneralRule(otRegelGenerellId  , null);
        }
        /// <summary>
        /// Makes a single data-layer call and returns its long result. The id appears in the log
        /// message when the call fails.
        /// </summary>
        internal static long DeleteOtGeneralRule(long otRegelGenerellId, ITransactionHelper transaction)
        {
            Log.TraceEntry(otRegelGenerellId , transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            long result;

            try
            {
                result = GrunndataSqlDb.DeleteOtGeneralRule(otRegelGenerellId, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av OtGeneralRule, OtRegelGenerellId =" + otRegelGenerellId ,e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }
        /// <summary>
        /// Deletes one overtime day type by id in a transaction of its own.
        /// </summary>
        public long DeleteOtDayType(long otDagtypeId)
        {
            return DeleteOtDayType(otDagtypeId,null);
        }

        /// <summary>
        /// Makes a single data-layer call and returns its result. This method removes no zones or
        /// general rules itself.
        /// </summary>
        internal static long DeleteOtDayType(long otDagtypeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(otDagtypeId, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            long result;

            try
            {
                result = GrunndataSqlDb.DeleteOtDayType(otDagtypeId, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av OtDayType, OtDagtypeId =" + otDagtypeId,e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Deletes one overtime rule zone by id in a transaction of its own.
        /// </summary>
        public long DeleteOtRuleZone(long otRegelSonerId)
        {
            return DeleteOtRuleZone(otRegelSonerId, null);
        }
        /// <summary>
        /// Makes a single data-layer call and returns its result. The id appears in the log message
        /// when the call fails.
        /// </summary>
        internal static long DeleteOtRuleZone(long otRegelSonerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(otRegelSonerId, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            long result;

            try
            {
                result = GrunndataSqlDb.DeleteOtRuleZone(otRegelSonerId, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av OtRuleZone, OtRegelSonerId =" + otRegelSonerId,e);

                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }

    }
}
