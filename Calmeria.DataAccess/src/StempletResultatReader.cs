using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
   /// <summary>
   /// Klasse for å lese resultdata fra stemplet oppdaterterte resultater tabellen.
   /// </summary>
   public class StempletResultatReader : DataReaderWrapper
   {
      #region Enum declarations
      /// <summary>
      /// This enum is nested without a modifier, so it is private like the other readers' enums.
      /// ResultatDager goes through Null2doubleZero and ResultatTimer through Null2doubleMin, so
      /// the two columns are converted by different DataHelper methods.
      /// </summary>
      enum StempletResultatReaderEnum
      {
         resultat_dager,
         resultat_timer
      }
      #endregion end enum declations

      #region Constructors
      /// <summary>  
      /// Klasse for å lese resultdata fra stemplet oppdaterterte resultater tabellen.
      /// 
      /// </summary>                        
      public StempletResultatReader (IDataReader reader)
         : base (reader, typeof (StempletResultatReaderEnum))
      {
      }
      #endregion end constructors

      #region Public Properties
      /// <summary>
      /// resultat dager
      /// </summary>
      public Double		ResultatDager	{get{return DataHelper.Null2doubleZero(dataReader[indexArray[(int)StempletResultatReaderEnum.resultat_dager]]);}}

      /// <summary>
      /// resultat timer
      /// </summary>
      public Double		ResultatTimer	{get{return DataHelper.Null2doubleMin(dataReader[indexArray[(int)StempletResultatReaderEnum.resultat_timer]]);}}
      #endregion
   }
}
