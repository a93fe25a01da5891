/*
 * Reads a full job row from the wrapped IDataReader as typed properties: number, name, five pfelt
 * numbers, start and end dates, four flags, budget and completion figures, planned dates,
 * responsible employee, status and two quantities. The enum type goes to the DataReaderWrapper
 * base. Every getter turns its member's ordinal into an indexArray position and converts the
 * reader value with a DataHelper method chosen for the property's type. The properties only read
 * the reader's current row and keep no state of their own.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class JobbReader : SupportLibrary.Data.DataReaderWrapper
    {
        public JobbReader(System.Data.IDataReader reader) :
                base(reader, typeof(JobbReaderEnum))
        {

        }

        /// <summary>
        /// Twenty-one members are numbered 0 to 20 in declaration order, so responsible_employee_id
        /// is 17 and jobb_antall is 20. Adding a member anywhere but the end renumbers every member
        /// after it.
        /// </summary>
        private enum JobbReaderEnum
        {
            jobb_nr,
            jobb_navn,

            pfelt1_nr,
            pfelt2_nr,
            pfelt3_nr,
            pfelt4_nr,
            pfelt5_nr,

            jobb_startet,
            jobb_sluttet,

            jobb_kort_utskrevet,
            avsluttet,
            godkjent,
            overfort,

            jobb_budsjett,
            jobb_ferdig,

            jobb_plan_start,
            jobb_plan_slutt,
            responsible_employee_id,

            jobb_status,
            jobb_prod_antall,
            jobb_antall
        }

        public long Nr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[JobbReaderEnum.jobb_nr.GetHashCode()]]); }
        }

        public string Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbReaderEnum.jobb_navn.GetHashCode()]]); }
        }

        /// <summary>
        /// Reads the pfelt1_nr member, ordinal 2, as a string. Pfelt2 to Pfelt5 follow at ordinals
        /// 3 to 6, and this reader exposes no pfelt names.
        /// </summary>
        public string Pfelt1
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbReaderEnum.pfelt1_nr.GetHashCode()]]); }
        }

        public string Pfelt2
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbReaderEnum.pfelt2_nr.GetHashCode()]]); }
        }

        public string Pfelt3
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbReaderEnum.pfelt3_nr.GetHashCode()]]); }
        }

        public string Pfelt4
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbReaderEnum.pfelt4_nr.GetHashCode()]]); }
        }

        public string Pfelt5
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbReaderEnum.pfelt5_nr.GetHashCode()]]); }
        }

       
        public DateTime Startet
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[JobbReaderEnum.jobb_startet.GetHashCode()]]); }
        }

        public DateTime Sluttet
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[JobbReaderEnum.jobb_sluttet.GetHashCode()]]); }
        }

        /// <summary>
        /// The four flags at ordinals 9 to 12 all go through DataHelper.Int2bool rather than a
        /// direct bool read.
        /// </summary>
        public bool KortUtskrevet
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[JobbReaderEnum.jobb_kort_utskrevet.GetHashCode()]]); }
        }

        public bool Avsluttet
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[JobbReaderEnum.avsluttet.GetHashCode()]]); }
        }

        public bool Godkjent
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[JobbReaderEnum.godkjent.GetHashCode()]]); }
        }

        public bool Overfort
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[JobbReaderEnum.overfort.GetHashCode()]]); }
        }

        public double Budsjett
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[JobbReaderEnum.jobb_budsjett.GetHashCode()]]); }
        }

        public double Ferdig
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[JobbReaderEnum.jobb_ferdig.GetHashCode()]]); }
        }

        public DateTime PlanStart
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[JobbReaderEnum.jobb_plan_start.GetHashCode()]]); }
        }

        public DateTime PlanSlutt
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[JobbReaderEnum.jobb_plan_slutt.GetHashCode()]]); }
        }
        /// <summary>
        /// This is the only nullable property here. The (int) cast gives the same ordinal, 17, that
        /// GetHashCode gives in the other getters, and the conversion goes through
        /// Object2NullableInt instead of a Min-style helper.
        /// </summary>
        public int? ResponsibleEmployeeId
        {
            get { return DataHelper.Object2NullableInt(dataReader[indexArray[(int)JobbReaderEnum.responsible_employee_id]]); }
        }

        public int Status
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[JobbReaderEnum.jobb_status.GetHashCode()]]); }
        }

        /// <summary>
        /// ProdAntall is converted to int while Antall at ordinal 20 is converted to double, so the
        /// two quantities are not the same type.
        /// </summary>
        public int ProdAntall
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[JobbReaderEnum.jobb_prod_antall.GetHashCode()]]); }
        }

        public double Antall
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[JobbReaderEnum.jobb_antall.GetHashCode()]]); }
        }
    }
}
