/*
 * Exposes the current row of a planned-absence query as typed properties: code number and name,
 * from and to dates, employee number and an all-day flag. Each getter casts its enum member to
 * int, reads the indexArray slot at that index and passes the dataReader value found there through
 * a DataHelper converter, so values follow whatever row the reader is on.
 */
using System;	using SupportLibrary.Data; using Calmeria.Cargo.Fravaer; namespace Calmeria.DataAccess.Fravaer{
public class AbsenceCargoSimpleWithDescriptionReader: DataReaderWrapper
{
	/// <summary>
	/// Ordinals start at 0 in declaration order and index indexArray; this type is handed to the
	/// base constructor.
	/// </summary>
	private enum AbsenceCargoSimpleWithDescriptionEnum
	{
		AbsenceCodeNo=0,
		AbsenceCodeName,
		FromDate,
		ToDate,
		EmployeeNo,
		IsAllDayAbsence
	}
	
	public AbsenceCargoSimpleWithDescriptionReader(System.Data.IDataReader reader) : base(reader, typeof(AbsenceCargoSimpleWithDescriptionEnum))
	{
			
	}
	public System.Int32 AbsenceCodeNo
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceCargoSimpleWithDescriptionEnum.AbsenceCodeNo]]);
		}
	}
	public System.DateTime FromDate
	{
		get
		{
			return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceCargoSimpleWithDescriptionEnum.FromDate]]);
		}
	}
	public System.DateTime ToDate
	{
		get
		{
			return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceCargoSimpleWithDescriptionEnum.ToDate]]);
		}
	}
	public System.Int64 EmployeeNo
	{
		get
		{
			return DataHelper.Null2LongMin(dataReader[indexArray[(int)AbsenceCargoSimpleWithDescriptionEnum.EmployeeNo]]);
		}
	}
	public System.Boolean IsAllDayAbsence
	{
		get
		{
			return DataHelper.Int2bool(dataReader[indexArray[(int)AbsenceCargoSimpleWithDescriptionEnum.IsAllDayAbsence]]);
		}
	}
	public System.String AbsenceCodeName
	{
		get
		{
			return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceCargoSimpleWithDescriptionEnum.AbsenceCodeName]]);
		}
	}
} 
}
