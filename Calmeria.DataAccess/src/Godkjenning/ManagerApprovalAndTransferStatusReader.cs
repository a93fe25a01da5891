/*
 * Exposes one row of a day's approval and transfer status from the wrapped IDataReader as typed
 * values. The private enum passed to DataReaderWrapper lists the column names, and each property
 * reads dataReader at the indexArray slot given by its enum member's value. GetHashCode on an
 * int-based enum returns that value, so dato reads slot 0 and daglig_resultat_overfort reads slot
 * 6.
 */
using System;
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Godkjenning
{

    internal class ManagerApprovalAndTransferStatusReader : DataReaderWrapper
    {
        /// <summary>
        /// Member order sets each property's indexArray slot, so reordering or inserting members
        /// changes which slot each property reads.
        /// </summary>
        private enum ManagerApprovalAndTransferStatusEnum
        {
            dato,
            ansatt_dato_godkjent,
            lonn_overfort,
            frav_overfort,
            prod_overfort,
            daglig_resultat_godkjent,
            daglig_resultat_overfort,
        }

        public ManagerApprovalAndTransferStatusReader(IDataReader reader)
            : base(reader, typeof(ManagerApprovalAndTransferStatusEnum))
        {
        }

        public DateTime Date
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[ManagerApprovalAndTransferStatusEnum.dato.GetHashCode()]]);
            }
        }

        public ApprovalStatusEnum AnsattDatoApproved
        {
            get
            {
                // This is cast to ApprovalStatusEnum, whereas ManagerApprovalDaysCargoReader casts
                // the column with the same name to ApprovalLevelEnum.
                return (ApprovalStatusEnum)DataHelper.Null2IntMin(dataReader[indexArray[ManagerApprovalAndTransferStatusEnum.ansatt_dato_godkjent.GetHashCode()]]);
            }
        }

        public bool TransferredToSalary
        {
            get
            {
                // Only a stored 1 counts as transferred. Any other value gives false, including
                // what Null2IntMin returns for a null column, and the other flag properties follow
                // the same rule.
                return DataHelper.Null2IntMin(dataReader[indexArray[ManagerApprovalAndTransferStatusEnum.lonn_overfort.GetHashCode()]]) == 1;
            }
        }

        public bool TransferredAbsences
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[ManagerApprovalAndTransferStatusEnum.frav_overfort.GetHashCode()]]) == 1;
            }
        }

        public bool TransferredToProduction
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[ManagerApprovalAndTransferStatusEnum.prod_overfort.GetHashCode()]]) == 1;
            }
        }

        public ApprovalLevelEnum DagligResultatApproved
        {
            get
            {
                return (ApprovalLevelEnum)DataHelper.Null2IntMin(dataReader[indexArray[ManagerApprovalAndTransferStatusEnum.daglig_resultat_godkjent.GetHashCode()]]);
            }
        }
        public bool DagligResultatTransferred
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[ManagerApprovalAndTransferStatusEnum.daglig_resultat_overfort.GetHashCode()]]) == 1;
            }
        }

    }
}
