using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// Databasereader for projektoppsett.
	/// </summary>
	public class ProsjektOppsettReader : DataReaderWrapper
	{
		/// <summary>
		/// Each member names a result column of the setup query. Its ordinal indexes indexArray, so
		/// every property below depends on the member it casts. Renaming a member means the
		/// matching column has to change too.
		/// </summary>
		private enum ProsjektOppsettReaderEnum
		{
			OppsettID,
			Navn,
			BrukerID,
			SistEndret,
			KanBrukesAvAndre,
			MaksTimerPrDag,
			FriFordeling,
			HaandtereMaanedSlutt,
			SeleksjonsModus,
			MandatoryPFieldCount,
			KanAngiFakturaTekst,
			KanAngiTimeType,
			KategoriNr,
			KanGodkjenneFoerFordelt,
			ProjektNrSok,
			ProjektNavnSok,
			Pfelt1NrSok,
			Pfelt1NavnSok,
			Pfelt2NrSok,
			Pfelt2NavnSok,
			Pfelt3NrSok,
			Pfelt3NavnSok,
			Pfelt4NrSok,
			Pfelt4NavnSok,
			Pfelt5NrSok,
			Pfelt5NavnSok,
			SistEndretAv,
			AllowedToGenerateProjects,
			hide_inactive_pfields,
			ProjectNameConstruction,
			DefaultCatOnProjectAllocation,
			AutomaticAllocExportOnSave
		}

		/// <summary>
		/// ProsjektOppsettReader constructor
		/// </summary>
		/// <param name="reader">
		/// The reader
		/// </param>
		public ProsjektOppsettReader(IDataReader reader) : base(reader, typeof(ProsjektOppsettReaderEnum))
		{ }

		/// <summary>
		/// Id til oppsettet.
		/// </summary>
		public int OppsettID
		{
			// A NULL id comes back as int.MinValue, the same marker IntMin2inull turns back into
			// NULL on write.
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.OppsettID]]); }
		}

		/// <summary>
		/// Navnet til oppsettet.
		/// </summary>
		public String Navn
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Navn]]); }

		}

		/// <summary>
		/// Id til brukeren som har opprettet/endret oppsettet.
		/// </summary>
		public String BrukerID
		{
			// A NULL user id becomes an empty string, so an empty value cannot be told apart from
			// a missing one.
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.BrukerID]]); }
		}

		/// <summary>
		/// Sist endret.
		/// </summary>
		public DateTime SistEndret
		{
			// A NULL timestamp becomes the empty DateTime value from Null2EmptyDateTime and not a
			// nullable.
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.SistEndret]]); }
		}

		/// <summary>
		/// Om dette oppsettet kan brukes av andre enn brukeren som opprettet
		/// oppsettet.
		/// </summary>
		public Boolean KanBrukesAvAndre
		{
			// The flag is stored as an integer and turned into a bool by Int2bool. All the flag
			// properties below follow the same rule.
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.KanBrukesAvAndre]]); }
		}

		/// <summary>
		/// Maksimalt antall timer en bruker skal registrere pr. dag.
		/// </summary>
		public Int32 MaksTimerPrDag
		{
			// A NULL limit comes back as int.MinValue, so callers must treat that marker as "no
			// limit set" before doing arithmetic with it.
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.MaksTimerPrDag]]); }
		}

		/// <summary>
		/// Om timene kan fordeles fritt.
		/// </summary>
		public Boolean FriFordeling
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.FriFordeling]]); }
		}

		/// <summary>
		/// Om det skal hentes flere måneders data.
		/// </summary>
		public Boolean HaandtereMaanedSlutt
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.HaandtereMaanedSlutt]]); }
		}

		/// <summary>
		/// Om hent koder skal søke i alle koder / rapp. koder / fakturerbare /
		/// ikke-fakturerbare.
		/// </summary>
		public Int32 SeleksjonsModus
		{
			// The mode is returned as a raw integer code, and NULL becomes int.MinValue.
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.SeleksjonsModus]]); }
		}

		/// <summary>
		/// Antall obligatoriske personalfelt på en timeseddellinje.
		/// </summary>
		public Int32 MandatoryPFieldCount
		{
			// A NULL count becomes int.MinValue, so compare against the marker before using it as
			// a count.
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.MandatoryPFieldCount]]); }
		}

		/// <summary>
		/// Om det skal være mulig å angi timetype.
		/// </summary>
		public Boolean KanAngiTimetype
		{
			// The enum member is spelled KanAngiTimeType while the property is spelled
			// KanAngiTimetype. The enum spelling is the one that selects the column.
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.KanAngiTimeType]]); }
		}

		/// <summary>
		/// Om det skal være mulig å angi fakturatekst.
		/// </summary>
		public Boolean KanAngiFakturaTekst
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.KanAngiFakturaTekst]]); }
		}

		/// <summary>
		/// Om en timeseddel kan godkjennes selv om alle timene ikke er fordelt.
		/// </summary>
		public Boolean KanGodkjenneFoerFordelt
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.KanGodkjenneFoerFordelt]]); }
		}

		/// <summary>
		/// Hvilke koder som skal vises ved uttrekk av koder.
		/// </summary>
		public Int32 KategoriNr
		{
			// A NULL category becomes int.MinValue and not zero.
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.KategoriNr]]); }
		}

		/// <summary>
		/// Category downloaded on new activity allocation line
		/// </summary>
		public Int32 DefaultCategoryOnActivityAllocation
		{
			// The property name differs from the enum member it reads, which is
			// DefaultCatOnProjectAllocation, the column name.
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.DefaultCatOnProjectAllocation]]); }
		}

		/// <summary>
		/// Whether project allocation is automatically exported when saving
		/// </summary>
		public Boolean AutomaticAllocExportOnSave
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.AutomaticAllocExportOnSave]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på projektnr.
		/// </summary>
		public Boolean ProjektNrSok
		{
			// The search flags from here to Pfelt5NavnSok come in pairs for number and name. Each
			// reads its own column through the matching enum member.
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.ProjektNrSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på projektnavn.
		/// </summary>
		public Boolean ProjektNavnSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.ProjektNavnSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige verdier i felt 1.
		/// </summary>
		public Boolean Pfelt1NrSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt1NrSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige navn i felt1.
		/// </summary>
		public Boolean Pfelt1NavnSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt1NavnSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige verdier i felt 2.
		/// </summary>
		public Boolean Pfelt2NrSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt2NrSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige navn i felt2.
		/// </summary>
		public Boolean Pfelt2NavnSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt2NavnSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige verdier i felt 3.
		/// </summary>
		public Boolean Pfelt3NrSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt3NrSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige navn i felt3.
		/// </summary>
		public Boolean Pfelt3NavnSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt3NavnSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige verdier i felt 4.
		/// </summary>
		public Boolean Pfelt4NrSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt4NrSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige navn i felt4.
		/// </summary>
		public Boolean Pfelt4NavnSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt4NavnSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige verdier i felt 5.
		/// </summary>
		public Boolean Pfelt5NrSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt5NrSok]]); }
		}

		/// <summary>
		/// Om en oppgitt projektmal skal søke på lovlige navn i felt5.
		/// </summary>
		public Boolean Pfelt5NavnSok
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.Pfelt5NavnSok]]); }
		}

		/// <summary>
		/// Angir brukeren som sist endret oppsettet.
		/// </summary>
		public String SistEndretAv
		{
			// A NULL editor becomes an empty string.
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.SistEndretAv]]); }
		}


		/// <summary>
		/// Whether user can create project templates
		/// </summary>
		public Boolean AllowedToGenerateProjects
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.AllowedToGenerateProjects]]); }
		}

		/// <summary>
		/// Whether or not personal fields marked as inactive should be hidden
		/// </summary>
		public Boolean HideInactivePfields
		{
			// This reads the column hide_inactive_pfields, whose enum member keeps the column's
			// lower-case spelling.
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.hide_inactive_pfields]]); }
		}

		/// <summary>
		/// What personal fields to include when constructing a project name
		/// </summary>
		public string ProjectNameConstruction
		{
			// A NULL construction rule becomes an empty string, so callers must treat empty as no
			// rule set.
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProsjektOppsettReaderEnum.ProjectNameConstruction]]); }
		}
	}
}
