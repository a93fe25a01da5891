/*
 * Exposes the current row of an IDataReader as typed properties for project approval data. The
 * enum type is handed to the DataReaderWrapper base, and each property reads dataReader through
 * indexArray at the enum member's ordinal. NULL columns are turned into DataHelper's min values or
 * empty strings instead of DBNull.
 */
using SupportLibrary.Data;
using System.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Prosjekt
{
    public class ProjectApprovalReader : DataReaderWrapper
    {
        /// <summary>
        /// The member names match the column names the feeding query must return, and each member's
        /// position gives its slot in indexArray. Reordering or renaming members changes which
        /// column a property reads.
        /// </summary>
        private enum ProjectApprovalReaderEnum { jobb_nr, ansatt_nr, dato, daglig_resultat_resultat, daglig_resultat_godkjent, first_name, last_name, external_employee_id, email, jobb_navn, kategori_nr, FakturaTekst }

        public ProjectApprovalReader(IDataReader reader)
            : base(reader, typeof(ProjectApprovalReaderEnum))
        { }

        /// <summary>
        /// Reads jobb_nr; a NULL column gives Null2LongMin's value.
        /// </summary>
        public long Nr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectApprovalReaderEnum.jobb_nr]]);
            }
        }
        public int CategoryNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProjectApprovalReaderEnum.kategori_nr]]);
            }
        }

        public long ExternalEmployeeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectApprovalReaderEnum.external_employee_id]]); }
        }

        /// <summary>
        /// Despite the name, this reads the ansatt_nr column.
        /// </summary>
        public long PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectApprovalReaderEnum.ansatt_nr]]);
            }
        }
        public System.DateTime Date
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ProjectApprovalReaderEnum.dato]]); }
        }

        public double Hours
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)ProjectApprovalReaderEnum.daglig_resultat_resultat]]); }
        }
        /// <summary>
        /// The stored int is cast straight to ApprovalStatusEnum, so a NULL or unlisted number
        /// yields a value that may match no defined member.
        /// </summary>
        public ApprovalStatusEnum ApprovalLevel
        {
            get { return (ApprovalStatusEnum)DataHelper.Null2IntMin(dataReader[indexArray[(int)ProjectApprovalReaderEnum.daglig_resultat_godkjent]]); }
        }
        public string FirstName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectApprovalReaderEnum.first_name]]); }
        }

        public string LastName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectApprovalReaderEnum.last_name]]); }
        }
        public string Name
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectApprovalReaderEnum.jobb_navn]]); }
        }
        public string Email
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectApprovalReaderEnum.email]]); }
        }
        public string InvoiceText
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectApprovalReaderEnum.FakturaTekst]]); }
        }
    }
}
