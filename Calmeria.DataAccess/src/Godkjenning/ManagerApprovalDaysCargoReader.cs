/*
 * Reads one row of per-employee day approval and transfer status from the wrapped IDataReader. It
 * has the same flags as ManagerApprovalAndTransferStatusReader, plus ansatt_nr in front. Unlike
 * that reader, each property uses a literal indexArray slot rather than an enum member, so the
 * literals must follow the enum order: ansatt_nr is member 0, dato is 1 and
 * daglig_resultat_overfort is 7.
 */
using System;
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Godkjenning
{

    internal class ManagerApprovalDaysCargoReader : DataReaderWrapper
    {
        /// <summary>
        /// Adding or moving a member here does not change the literal slots used in the properties,
        /// so those properties would then read different columns.
        /// </summary>
        private enum ManagerApprovalDaysCargoReaderEnum
        {
            ansatt_nr,
            dato,
            ansatt_dato_godkjent,
            lonn_overfort,
            frav_overfort,
            prod_overfort,
            daglig_resultat_godkjent,
            daglig_resultat_overfort
        }

        public ManagerApprovalDaysCargoReader(IDataReader reader)
            : base(reader, typeof(ManagerApprovalDaysCargoReaderEnum))
        {
        }

        public Int64 AnsattNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[0]]);
            }
        }

        public DateTime Date
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[1]]);
            }
        }

        public ApprovalLevelEnum AnsattDatoApproved
        {
            get
            {
                // Both approval columns are cast to ApprovalLevelEnum, and the flag properties
                // below are true only for a stored 1.
                return (ApprovalLevelEnum)DataHelper.Null2IntMin(dataReader[indexArray[2]]);
            }
        }

        public bool TransferredToSalary
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[3]]) == 1;
            }
        }

        public bool TransferredAbsences
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[4]]) == 1;
            }
        }

        public bool TransferredToProduction
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[5]]) == 1;
            }
        }

        public ApprovalLevelEnum DagligResultatApproved
        {
            get
            {
                return (ApprovalLevelEnum)DataHelper.Null2IntMin(dataReader[indexArray[6]]);
            }
        }

        public bool DagligResultatTransferred
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[7]]) == 1;
            }
        }

    }
}
