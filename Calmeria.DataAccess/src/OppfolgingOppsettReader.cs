/*
 * Wraps an IDataReader so that each row of an OppfolgingOppsett result can be read through named,
 * typed properties. The constructor hands the reader and the private enum type to
 * DataReaderWrapper. Every getter then takes the column position from indexArray at its enum
 * member's index, reads that column from the reader and converts it with DataHelper into an int,
 * string, bool or DateTime.
 */
using System;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// Summary description for OppfolgingOppsettReader.
	/// </summary>
	public class OppfolgingOppsettReader : DataReaderWrapper
	{
		#region Constructor

		public OppfolgingOppsettReader(System.Data.IDataReader reader) : base(reader, typeof(OppfolgingOppsettReaderEnum)) 
		{}
    
		#endregion
    
		#region Properties
		/// <summary>
		/// Member order matters: a property's ordinal picks its indexArray slot, so inserting or
		/// moving a member shifts the column read by every property after it.
		/// </summary>
		enum OppfolgingOppsettReaderEnum { OppsettId, Navn, BrukerId, KanBrukesAvAndre, FravaerVarsling, GlemtUtOgInn, AntallDagerUtOgInn, 
			GlemtUt, AntallDagerGlemtUt, KorreksjonVarsling, KorreksjonVerdi, AntallDagerKorreksjon, SistEndret, Godkjenning, AntallDagerGodkjenning, SistEndretAv }
		/// <summary>
		/// Getters cache nothing and read the reader's current record on each access, so their
		/// values change once the reader moves to another row.
		/// </summary>
		public int OppsettId  { get { return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.OppsettId]]); } }
		public string Navn { get { return DataHelper.Null2EmptyString(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.Navn]]); } } 
		public string BrukerId { get { return DataHelper.Null2EmptyString(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.BrukerId]]); } } 
		public bool KanBrukesAvAndre { get { return DataHelper.Int2bool(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.KanBrukesAvAndre]]); } }
		public bool FravaerVarsling { get { return DataHelper.Int2bool(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.FravaerVarsling]]); } }
		/// <summary>
		/// Each flag and its AntallDager count are separate columns read independently, and nothing
		/// here ties a count to whether its flag is set.
		/// </summary>
		public bool GlemtUtOgInn { get { return DataHelper.Int2bool(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.GlemtUtOgInn]]); } }
		public int AntallDagerUtOgInn { get { return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.AntallDagerUtOgInn]]); } }
		public bool GlemtUt { get { return DataHelper.Int2bool(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.GlemtUt]]); } }
		public int AntallDagerGlemtUt { get { return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.AntallDagerGlemtUt]]); } }
		public bool KorreksjonVarsling { get { return DataHelper.Int2bool(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.KorreksjonVarsling]]); } }
		public int KorreksjonVerdi { get { return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.KorreksjonVerdi]]); } }
		public int AntallDagerKorreksjon { get { return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.AntallDagerKorreksjon]]); } }
		/// <summary>
		/// System.DateTime is a value type, so a missing date has to come back from DataHelper as
		/// some DateTime value rather than null.
		/// </summary>
		public System.DateTime SistEndret { get { return DataHelper.Null2EmptyDateTime(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.SistEndret]]); } }
		public bool Godkjenning { get { return DataHelper.Int2bool(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.Godkjenning]]); } }
		public int AntallDagerGodkjenning { get { return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.AntallDagerGodkjenning]]); } }
		public string SistEndretAv { get { return DataHelper.Null2EmptyString(this.dataReader[this.indexArray[(int)OppfolgingOppsettReaderEnum.SistEndretAv]]); } }
    #endregion
	}
}
