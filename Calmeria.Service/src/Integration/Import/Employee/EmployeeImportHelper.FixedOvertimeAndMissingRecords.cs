/*
 * Prepares one imported position before it is saved. One helper moves undated fixed overtime
 * entries onto the position start date and rejects conflicting codes on that date. Four helpers
 * handle the category, salary table, company and department ids the same way: int.MinValue is
 * skipped as unset, and a negative id is replaced by its positive value. If no record with that
 * number exists yet, a placeholder named from a resource text plus the number is saved through the
 * transaction passed in.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using Itenso.TimePeriod;
using Newtonsoft.Json;
using RestSharp;
using SmsNotifier;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Cargo.Person;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Enhet;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Integration.Import.Employee;
using Calmeria.Service.Person;

namespace Calmeria.Service.Integration.Import.Employee
{
    public abstract partial class EmployeeImportHelper
    {
        /// <summary>
        /// Gives every fixed overtime entry with OvertidsKodeFraDato equal to DateTime.MinValue the
        /// position start date instead. For example, undated entries with codes 5 and 5 become one
        /// code 5 entry on the start date, while undated codes 5 and 7 throw. A code already dated
        /// on the start date is kept and not duplicated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void UpdateFixedOvertimeFromDatesThatShouldBeSetToPositionStartDate(EmployeePositionCargoWithRelations position)
        {
            // On a new position that has undated entries, those entries take priority: every entry
            // already dated on the start date is dropped so the undated ones can take its place.
            if (position.IsNew && position.AnsattFastOvertidsKodeList.Any(x => x.OvertidsKodeFraDato == position.StartDate))
            {
                if (position.AnsattFastOvertidsKodeList.Any(x => x.OvertidsKodeFraDato == DateTime.MinValue))
                {

                    // ToList takes a snapshot, since removing from the list while enumerating the
                    // live query would throw.
                    foreach (var existingFastOvertidskode in position.AnsattFastOvertidsKodeList
                                 .Where(x => x.OvertidsKodeFraDato == position.StartDate).ToList())
                    {
                        position.AnsattFastOvertidsKodeList.Remove(existingFastOvertidskode);
                    }

                }
            }

            // Snapshot of the undated entries, taken before any of them is removed from the list.
            var fastOvertidsKoder = position.AnsattFastOvertidsKodeList.Where(x => x.OvertidsKodeFraDato == DateTime.MinValue).ToList();
            // int.MinValue means no undated entry has been moved yet; afterwards this holds the
            // code number of the first one moved.
            int updatedValue = int.MinValue;
            foreach (var fastOvertidsKode in fastOvertidsKoder)
            {
                // Each undated entry is removed. Only the first is re-added with the start date;
                // later ones with the same code are dropped as duplicates.
                position.AnsattFastOvertidsKodeList.Remove(fastOvertidsKode);
                var updated = new FastOvertidsKodeCargo(fastOvertidsKode.AnsattNr, fastOvertidsKode.OvertidskodeNr, position.StartDate, fastOvertidsKode.GjelderSone);

                if (updatedValue == int.MinValue)
                {
                    // A different code already on the start date cannot be merged with the moved
                    // entry.
                    if (
                        position.AnsattFastOvertidsKodeList.Any(
                            x =>
                                x.OvertidsKodeFraDato == updated.OvertidsKodeFraDato &&
                                 x.OvertidskodeNr != updated.OvertidskodeNr)
                        )
                    {
                        throw new ValidationException("Attempting to update an Employee fixed overtime entry without date, to the position start date on "
                            + string.Format("{0}, but there is already a different fixed overtime entry on that date", position.StartDate));
                    }
                    if (!position.AnsattFastOvertidsKodeList.Any(x => x.OvertidsKodeFraDato == updated.OvertidsKodeFraDato))
                    {
                        position.AnsattFastOvertidsKodeList.Add(updated);
                    }
                    // Later undated entries are checked against this code in the else branch.
                    updatedValue = updated.OvertidskodeNr;
                }
                else if (updated.OvertidskodeNr != updatedValue)
                {
                    throw new ValidationException("Multiple AnsattFastOvertidsKode entries with different fixed overtime IDs would end up on the position start date.");
                }
            }
        }

        /// <summary>
        /// Turns a negative category id into its positive value, for example -12 becomes 12, and
        /// saves category 12 if it does not exist. The position keeps the positive id even when the
        /// category already exists. int.MinValue is excluded, since negating it overflows back to
        /// int.MinValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void AddMissingPositionCategory(EmployeePositionCargoWithRelations position,
            StillingsKategoriService stillingKategoryService, ITransactionHelper transaction)
        {
            if (position.PositionCategoryId != int.MinValue && position.PositionCategoryId < 0)
            {
                position.PositionCategoryId = position.PositionCategoryId * -1;

                // The existence check and the save use the same transaction, so a category created
                // here is visible to later checks in that transaction.
                if (!stillingKategoryService.CheckIfPositionCategoryNrExists(position.PositionCategoryId, transaction))
                {
                    var newCategory = new StillingskategoriCargo
                    {
                        StillingskategoriNr = position.PositionCategoryId,
                        Navn =
                            $"{WinTid.PersonaliaStillingskategori} {position.PositionCategoryId}"
                    };
                    stillingKategoryService.SaveStillingsKategori(newCategory, transaction);
                }
            }
        }

        /// <summary>
        /// Same pattern for the salary table id: a negative id becomes positive, and if no wage
        /// type table has that number, one is saved named from the resource text plus the number.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void AddMissingSalaryTable(EmployeePositionCargoWithRelations position,
            WageTypeService wageTypeService, ITransactionHelper transaction)
        {
            if (position.SalaryTableId != int.MinValue && position.SalaryTableId < 0)
            {
                position.SalaryTableId = position.SalaryTableId * -1;

                if (!wageTypeService.CheckIfWageTypeTableNrExists(position.SalaryTableId, transaction))
                {
                    var newWageType = new LonnsartTabellCargo
                    {
                        LonnsartTabellNr = position.SalaryTableId,
                        LonnsartTabellNavn =
                            $"{WinTid.Wintid_Wagetype} {position.SalaryTableId}"
                    };
                    wageTypeService.SaveWageType(newWageType, transaction);
                }
            }
        }

        /// <summary>
        /// Same pattern for the company id: the negative value becomes positive, and a company with
        /// that number is created if the check finds none.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void AddMissingCompany(EmployeePositionCargoWithRelations position,
            FirmaService firmaService, ITransactionHelper transaction)
        {
            if (position.CompanyId != int.MinValue && position.CompanyId < 0)
            {
                position.CompanyId = position.CompanyId * -1;

                if (!firmaService.CheckIfFirmaNrExists(position.CompanyId, transaction))
                {
                    var newFirma = new FirmaCargo
                    {
                        FirmaNr = position.CompanyId,
                        Navn = $"{WinTid.Firma} {position.CompanyId}"
                    };
                    firmaService.SaveFirm(newFirma, transaction);
                }
            }
        }

        /// <summary>
        /// Same pattern for the department id: the negative value is made positive, and a
        /// department with that number is saved when none exists, inside the caller's transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void AddMissingDepartment(EmployeePositionCargoWithRelations position,
            EnhetService enhetService, ITransactionHelper transaction)
        {
            if (position.DepartmentId != int.MinValue && position.DepartmentId < 0)
            {
                position.DepartmentId = position.DepartmentId * -1;

                if (!enhetService.CheckIfDepartmentNrExists(position.DepartmentId, transaction))
                {
                    var newAvdeling = new AvdelingCargo
                    {
                        AvdelingNr = position.DepartmentId,
                        Navn =
                            $"{WinTid.WinTid_Generell_Avdeling} {position.DepartmentId}"
                    };
                    enhetService.SaveDepartment(newAvdeling, transaction);
                }
            }
        }

    }
}
