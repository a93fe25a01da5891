/*
 * Exposes the current row of an absence code query as typed properties, one per member of the
 * private enum. Each getter casts its enum member to int and uses it as a slot in indexArray. It
 * reads dataReader at the position stored there and passes the raw value through a DataHelper
 * converter chosen per column: Null2IntMin for numbers and most settings, Null2EmptyString or
 * Null2NullString for text, Null2EmptyDateTime for the date, Null2doubleMin for the day fractions
 * and Int2bool for four flags. Nothing is cached, so each property reflects the row the reader is
 * on when it is read.
 */
using System;	using System.Data; using SupportLibrary.Data;  namespace Calmeria.DataAccess.Fravaer{
public class AbsenceCodeReader: DataReaderWrapper
{
	/// <summary>
	/// Member ordinals run from 0 in declaration order and are the indexes used on indexArray, and
	/// the type itself goes to the base constructor. Property order in the class does not matter:
	/// HelpText sits among the middle properties while help_text is the last member. What decides
	/// the slot each getter uses is the order of members here and the member each property names.
	/// </summary>
	private enum FravaerskodeReaderEnum
	{
		fravaerskode_nr=0,
		fravaerskode_navn,
		oppdater_fleks,
		oppdater_fleks_uten_grense,
		oppdater_normaltid,
		oppdater_tillegg,
		oppdater_overtid,
		begrenset_fravaer,
		bilde,
		tess_kode,
		kategori_nr,
		trekk_kategori_nr,
		fremtidig_fravaerskode,
		oppdater_prod,
		fravaerskode_halv_fravdag,
		fravaerskode_hel_fravdag,
		fravaerskode_sent_inn,
		oppdater_sumtid,
		overstyr_hellig,
		begrens_til_dag,
		erstatt_tillegg,
		kun_i_ktid,
		uten_pause,
		reason_text_mandatory,
		visible_in_registration,
		visible_in_maintenance,
		visible_in_absence,
		visible_in_sickleave,
		visible_in_absence_overlaps,
		absence_color,
		private_appointment,
		resting_time,
		only_as_all_day_absence,
		managed_externally,
		help_text
	}

	/// <summary>
	/// The reader is passed on unchanged together with the enum type; this class adds no fields,
	/// only getters over the base's dataReader and indexArray.
	/// </summary>
	public AbsenceCodeReader(IDataReader reader) : base(reader,typeof(FravaerskodeReaderEnum))
	{
			
	}

	public System.Int32 AbsenceCodeId
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.fravaerskode_nr]]);
		}
	}
	public System.String AbsenceCodeName
	{
		get
		{
			return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerskodeReaderEnum.fravaerskode_navn]]);
		}
	}
	/// <summary>
	/// The Update columns, like the other Int32 settings below, are returned as raw numbers rather
	/// than bool, so callers compare the values themselves; only ReasonTextMandatory, RestingTime,
	/// OnlyAlldayAbsenceInPlannedAbsence and ManagedExternally go through Int2bool.
	/// </summary>
	public System.Int32 UpdateFlexTime
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.oppdater_fleks]]);
		}
	}
	public System.Int32 UpdateFlexTimeWithoutLimit
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.oppdater_fleks_uten_grense]]);
		}
	}
	public System.Int32 UpdateNormalTime
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.oppdater_normaltid]]);
		}
	}
	public System.Int32 UpdateExtra
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.oppdater_tillegg]]);
		}
	}
	public System.Int32 UpdateOvertime
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.oppdater_overtid]]);
		}
	}
	/// <summary>
	/// Despite reading begrenset_fravaer, this property is a DateTime and goes through
	/// Null2EmptyDateTime, not a number converter.
	/// </summary>
	public System.DateTime LimitedAbsence
	{
		get
		{
			return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)FravaerskodeReaderEnum.begrenset_fravaer]]);
		}
	}
	public System.String Picture
	{
		get
		{
			return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerskodeReaderEnum.bilde]]);
		}
	}
	public System.Int32 TessCode
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.tess_kode]]);
		}
	}
	public System.Int32 CategoryId
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.kategori_nr]]);
		}
	}
	public System.Int32 DrawCategoryId
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.trekk_kategori_nr]]);
		}
	}
	public System.Int32 FutureAbsenceCode
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.fremtidig_fravaerskode]]);
		}
	}
	public System.Int32 UpdateProduction
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.oppdater_prod]]);
		}
	}
	/// <summary>
	/// The Null2doubleMin result is cast to double before returning; WholeAbsenceDay below reads
	/// fravaerskode_hel_fravdag the same way.
	/// </summary>
	public System.Double HalfAbsenceDay
	{
		get
		{
			return (double) DataHelper.Null2doubleMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.fravaerskode_halv_fravdag]]);
		}
	}
	public System.Double WholeAbsenceDay
	{
		get
		{
			return (double) DataHelper.Null2doubleMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.fravaerskode_hel_fravdag]]);
		}
	}
	public System.Int32 CodeForLateIn
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.fravaerskode_sent_inn]]);
		}
	}
	public System.Int32 UpdateSumTime
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.oppdater_sumtid]]);
		}
	}
	public System.Int32 OverrideHoliday
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.overstyr_hellig]]);
		}
	}
	public System.Int32 LimitToDay
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.begrens_til_dag]]);
		}
	}
	public System.Int32 ReplaceExtra
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.erstatt_tillegg]]);
		}
	}
	public System.Int32 OnlyInCoreTime
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.kun_i_ktid]]);
		}
	}
	public System.Int32 WithoutBreak
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.uten_pause]]);
		}
	}
	public System.Boolean ReasonTextMandatory
	{
		get
		{
			return DataHelper.Int2bool(dataReader[indexArray[(int)FravaerskodeReaderEnum.reason_text_mandatory]]);
		}
	}
	public System.Int32 VisibleInRegistration
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.visible_in_registration]]);
		}
	}
	public System.Int32 VisibleInMaintenance
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.visible_in_maintenance]]);
		}
	}
	public System.Int32 VisibleInAbsence
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.visible_in_absence]]);
		}
	}
	public System.Int32 VisibleInSickleave
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.visible_in_sickleave]]);
		}
	}
	public System.Int32 VisibleInAbsenceOverlaps
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.visible_in_absence_overlaps]]);
		}
	}
	/// <summary>
	/// Colour and help text go through Null2NullString, whereas AbsenceCodeName and Picture use
	/// Null2EmptyString, so a database null may come back differently here than for those two.
	/// </summary>
	public System.String AbsenceColor
	{
		get
		{
			return DataHelper.Null2NullString(dataReader[indexArray[(int)FravaerskodeReaderEnum.absence_color]]);
		}
	}
	public System.String HelpText
	{
		get
		{
			return DataHelper.Null2NullString(dataReader[indexArray[(int)FravaerskodeReaderEnum.help_text]]);
		}
	}
	public System.Int32 PrivateAppointment
	{
		get
		{
			return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerskodeReaderEnum.private_appointment]]);
		}
	}
	public System.Boolean RestingTime
	{
		get
		{
			return DataHelper.Int2bool(dataReader[indexArray[(int)FravaerskodeReaderEnum.resting_time]]);
		}
	}
	public System.Boolean OnlyAlldayAbsenceInPlannedAbsence
	{
		get
		{
			return DataHelper.Int2bool(dataReader[indexArray[(int)FravaerskodeReaderEnum.only_as_all_day_absence]]);
		}
	}
	public System.Boolean ManagedExternally
	{
		get
		{
			return DataHelper.Int2bool(dataReader[indexArray[(int)FravaerskodeReaderEnum.managed_externally]]);
		}
	}
} 
}
