/*
 * Wraps an IDataReader so that the current row's employee and login columns can be read as typed
 * properties. The enum type is handed to DataReaderWrapper. Each getter turns an enum member into
 * a slot in indexArray, reads the reader value at that position and converts it through
 * DataHelper.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
   /// <summary>
   /// Summary description for BrukerInformasjonReader.
   /// </summary>
   public class BrukerInformasjonReader : DataReaderWrapper
   {
      #region Private enums
      /// <summary>
      /// Members are cast to int to index indexArray, so their order fixes which slot each property
      /// reads; adding or reordering members shifts those positions for every property that
      /// follows.
      /// </summary>
      private enum BrukerInformasjonReaderEnum
      {
         Ansatt_nr,
         Ansatt_navn,
         logginn_brukernavn,
         logginn_passord,
         ansatt_oppsettID,
         epostadresse,
         prosjektoppsett_id,
         employee_id
      }
      #endregion end enum declrations

      #region Constructors
      /// <summary>
      /// Nothing is cached here: every getter reads the reader directly, so the values follow
      /// whatever row the reader is on at the moment of the call.
      /// </summary>
      public BrukerInformasjonReader (IDataReader reader) : base (reader, typeof (BrukerInformasjonReaderEnum))
      {
      }
      #endregion end constructors

      #region Properties
      /// <summary>
      /// Read as a long from Ansatt_nr, while EmployeeId below comes from the separate employee_id
      /// column as an int.
      /// </summary>
      public long   AnsattID        {get{return DataHelper.Null2LongMin(dataReader[indexArray[(int)BrukerInformasjonReaderEnum.Ansatt_nr]]);}}
      public string AnsattNavn      {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerInformasjonReaderEnum.Ansatt_navn]]);}}
      public string EpostAdresse    {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerInformasjonReaderEnum.epostadresse]]);}}
      public string Brukernavn      {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerInformasjonReaderEnum.logginn_brukernavn]]);}}
      public string Passord         {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerInformasjonReaderEnum.logginn_passord]]);}}
      public int    OppsettID       {get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerInformasjonReaderEnum.ansatt_oppsettID]]);}}
      public int    ProsjektOppsettID{get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerInformasjonReaderEnum.prosjektoppsett_id]]);}}
      public int    EmployeeId      {get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerInformasjonReaderEnum.employee_id]]);}}
      #endregion end properties
   }
}
