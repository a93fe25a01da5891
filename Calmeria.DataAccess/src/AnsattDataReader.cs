/*
 * Exposes the current row of a wrapped IDataReader as typed properties. The base class receives
 * the column enum, and each getter passes an enum member's integer value through the inherited
 * indexArray to pick the column. It then converts the raw value with a DataHelper routine. Getters
 * read the live row on every call and keep nothing between calls, so the caller must position the
 * reader on a row before reading any property.
 */
using System.Data;
using SupportLibrary.Data;
using System;


namespace Calmeria.DataAccess
{
    public class AnsattDataReader : DataReaderWrapper
    {
        /// <summary>
        /// Each member's integer value, from employee_id at 0 to sole_custody at 12, is the
        /// position used in indexArray. Inserting, removing or reordering members changes which
        /// slot every property below reads.
        /// </summary>
        private enum AnsattDataReaderEnum
        {
            employee_id,
            ad_syktb_maks,
            ad_egn_maks,
            ad_egn_periode,
            ad_egn_regel,
            ad_egn_sperre_tildato,
            ad_egn_regel_fradato,
            syktb_sjekktype,
            syktb_maks_timer,
            advanced_work_hours,
            sick_child_adjustment,
            sick_child_days,
            sole_custody
        }

        /// <summary>
        /// Passes the reader and this column enum to the base class; indexArray, used by every
        /// getter, is inherited rather than built here, and the reader is not advanced.
        /// </summary>
        public AnsattDataReader(IDataReader reader)
            : base(reader, typeof(AnsattDataReaderEnum)) { }


        public int EmployeeId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AnsattDataReaderEnum.employee_id]]);
            }
        }
        public double MaxHoursSickChild
        {
            get
            {
                return (double)DataHelper.Null2doubleMin(dataReader[indexArray[(int)AnsattDataReaderEnum.syktb_maks_timer]]);
            }
        }
        public int SickChildType
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AnsattDataReaderEnum.syktb_sjekktype]]);
            }
        }

        public int NumberOfDaysSickChildRightTo
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AnsattDataReaderEnum.ad_syktb_maks]]);
            }
        }
        public DateTime SelfDeclaredSickSuspendedUntilDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AnsattDataReaderEnum.ad_egn_sperre_tildato]]);
            }
        }

        public int NumberOfSelfDeclaredSickRightTo
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AnsattDataReaderEnum.ad_egn_maks]]);
            }
        }
        public int MaxNumberOfDaysInSelfDeclaredSick
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AnsattDataReaderEnum.ad_egn_periode]]);
            }
        }

        public int AgreementForSelfDeclaredSick
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AnsattDataReaderEnum.ad_egn_regel]]);
            }
        }
        public DateTime AgreementForSelfDeclaredSickFromDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AnsattDataReaderEnum.ad_egn_regel_fradato]]);
            }
        }

        public double AdvancedWorkHours
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AnsattDataReaderEnum.advanced_work_hours]]);
            }
        }

        /// <summary>
        /// The return type is nullable, unlike the plain double getters above, so callers must
        /// check HasValue or supply a default before arithmetic; SickChildDays below follows the
        /// same pattern for int.
        /// </summary>
        public double? SickChildAdjustment
        {
            get
            {
                return DataHelper.NullableFieldToValueWithConversion<double>(dataReader[indexArray[(int)AnsattDataReaderEnum.sick_child_adjustment]]);
            }
        }

        public int? SickChildDays
        {
            get
            {
                return DataHelper.NullableFieldToValueWithConversion<int>(dataReader[indexArray[(int)AnsattDataReaderEnum.sick_child_days]]);
            }
        }

        /// <summary>
        /// The value is converted by DataHelper.Int2bool rather than cast straight to bool, so any
        /// change to how this column is stored must stay compatible with that helper.
        /// </summary>
        public bool SoleCustody
        {
            get
            {
                return DataHelper.Int2bool(dataReader[indexArray[(int)AnsattDataReaderEnum.sole_custody]]);
            }
        }
    }
}
