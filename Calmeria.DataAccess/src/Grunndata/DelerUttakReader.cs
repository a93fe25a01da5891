/*
 * Exposes one DelerUttak row from an IDataReader as typed values: two long ids (AnsattNr, JobbNr),
 * DelNr and BrukerId strings, four DateTime fields, an Antall double, a Merk code, three Int2bool
 * flags and a Generelt string. The constructor registers DelerUttakReaderEnum with
 * DataReaderWrapper, and each getter picks a DataHelper conversion matching its return type.
 */
namespace Calmeria.DataAccess.Grunndata
{
	using System;
	using log4net;
	using SupportLibrary.Data;

	using System.Data;

	///<summary>
	///	Summary description for DelerUttakReader.
	///</summary>
	public class DelerUttakReader: DataReaderWrapper
	{
		/// <summary>
		/// The last three members use different casing from the rest but still occupy positions 11
		/// to 13, which the FraDato, TilDato and Generelt getters read by literal index.
		/// </summary>
		enum DelerUttakReaderEnum
		{
			ansatt_nr,
			dato,
			jobb_nr,
			del_nr,
			deler_registrert,
			deler_uttak_antall,
			deler_merk,
			deler_uttak_bruker_id,
			deler_uttak_tasmed,
			deler_uttak_belastes,
			deler_uttak_monstr,
			FraDato,
			TilDato,
			Generelt
		}
		
		public DelerUttakReader(IDataReader reader)
			: base(reader, typeof(DelerUttakReaderEnum))
		{}

		public long AnsattNr
		{
			get { return DataHelper.Null2LongMin(dataReader[indexArray[0]]); }
		}

		public DateTime Dato
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[1]]); }
		}

		public long JobbNr
		{
			get { return DataHelper.Null2LongMin(dataReader[indexArray[2]]); }
		}

		public string DelNr
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[3]]); }
		}

		public DateTime Registrert
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[4]]); }
		}

		public double Antall
		{
			// Antall is the only value read as a double, through Null2doubleZero, so fractional
			// quantities pass through.
			get { return DataHelper.Null2doubleZero(dataReader[indexArray[5]]); }
		}

		public int Merk
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[6]]); }
		}

		public string BrukerId
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[7]]); }
		}

		public bool TasMed
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[8]]); }
		}

		public bool Belastes
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[9]]); }
		}

		public bool Monstr
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[10]]); }
		}
		
		public DateTime FraDato
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[11]]); }
		}
		
		public DateTime TilDato
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[12]]); }
		}
		
		public string Generelt
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[13]]); }
		}
	}
}
