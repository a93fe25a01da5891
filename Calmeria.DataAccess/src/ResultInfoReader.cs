/*
 * Reads per-employee, per-date result status from an IDataReader row: approval state, calculation
 * code, distribution and transfer details, stamp version and forgotten-stamp flags. As in the
 * other readers, the column enum goes to DataReaderWrapper. Each property maps its member through
 * indexArray before converting with DataHelper, and it reads the current row on every access.
 */
using System;
using System.Data;
using System.Data.Common;
using SupportLibrary.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess
{
   /// <summary>
   /// Summary description for ResultsInfoReader.
   /// </summary>
   public class ResultInfoReader : DataReaderWrapper
   {
      #region Enum declarations
      /// <summary>
      /// Enum order sets the indexArray slot for each property. The members need not follow the
      /// order of the properties below, but moving one shifts every later slot.
      /// </summary>
      private enum ResultInfoReaderEnum
      {
         forgotten_in_out_exists,
         forgotten_out_exists,
         max_result_approval,
         ansatt_nr,
         dato,
         ansatt_dato_godkjent,
         ansatt_dato_berkode,
         ansatt_dato_fordelt_ferdig,
         ansatt_dato_godkjent_av,
         ansatt_dato_godkjent_dato,
         overfortav,
         overfortdato,
         max_stemp_versjon
      }
      #endregion end enum declrations

      #region Constructors
      public ResultInfoReader (IDataReader reader)
         : base (reader, typeof (ResultInfoReaderEnum))  // map reader to enumerator values
      {
      }
      #endregion end constructors

      #region Public Properties
      public DateTime		Date					{get{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ResultInfoReaderEnum.dato]]);}}
      /// <summary>
      /// The int from Null2IntMin is cast straight to ApprovalStatusEnum. C# does not check such
      /// casts, so a stored value with no matching member comes through as an undefined enum value
      /// rather than an error.
      /// </summary>
      public ApprovalStatusEnum		AnsattDatoApprovalStatus{get{return (ApprovalStatusEnum)DataHelper.Null2IntMin(dataReader[indexArray[(int)ResultInfoReaderEnum.ansatt_dato_godkjent]]);}}
      public ApprovalStatusEnum		MaxResultApprovalStatus{get{return (ApprovalStatusEnum)DataHelper.Null2IntMin(dataReader[indexArray[(int)ResultInfoReaderEnum.max_result_approval]]);}}
      /// <summary>
      /// Named PositionId but read from the ansatt_nr column as a long.
      /// </summary>
      public Int64            PositionId      		{get{return DataHelper.Null2LongMin(dataReader[indexArray[(int)ResultInfoReaderEnum.ansatt_nr]]);}}
      public DateTime		ApprovalTime			{get{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ResultInfoReaderEnum.ansatt_dato_godkjent_dato]]);}}
      public DateTime		TransferredTime		{get{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ResultInfoReaderEnum.overfortdato]]);}}
      public String			ApprovedBy				{get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ResultInfoReaderEnum.ansatt_dato_godkjent_av]]);}}
      public String			TransferredBy       {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ResultInfoReaderEnum.overfortav]]);}}
      public Boolean			IsDistributed			{get{return DataHelper.Int2bool(dataReader[indexArray[(int)ResultInfoReaderEnum.ansatt_dato_fordelt_ferdig]]);}}
      /// <summary>
      /// Cast to BeregningVerdierEnum with the same unchecked conversion as the approval statuses
      /// above.
      /// </summary>
      public BeregningVerdierEnum		CalculationCode		{get{return (BeregningVerdierEnum)(DataHelper.Null2IntMin(dataReader[indexArray[(int)ResultInfoReaderEnum.ansatt_dato_berkode]]));}}
      public Int32			StampVersion		{get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)ResultInfoReaderEnum.max_stemp_versjon]]);}}
      /// <summary>
      /// Both flags go through Int2bool, the same conversion as IsDistributed.
      /// </summary>
      public Boolean         HasForgottenInOut    {get{return DataHelper.Int2bool(dataReader[indexArray[(int)ResultInfoReaderEnum.forgotten_in_out_exists]]);}}
      public Boolean         HasForgottenOut      {get{return DataHelper.Int2bool(dataReader[indexArray[(int)ResultInfoReaderEnum.forgotten_out_exists]]);}}

      #endregion end properties
   }
}
