/*
 * Exposes the columns of a user row from an IDataReader as typed properties: identity and
 * description, password rules, audit dates, approval and deletion rights, a set of setup ids,
 * delegation and e-mail. Like the other readers, it hands its column enum to DataReaderWrapper.
 * Every getter maps an enum member through indexArray to a reader position, then converts the raw
 * value with DataHelper. Values are read on each access, so the reader must already be positioned
 * on a row, and properties reflect the row it is on at that time.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
   public class BrukerReader : DataReaderWrapper
   {
      #region Enum declarations
      /// <summary>
      /// Each property casts its member to int to index indexArray, so inserting or moving a member
      /// changes the slot read by every property after it; dummy_1 and dummy_2 hold their places in
      /// that sequence and are exposed as Dummy1 and Dummy2.
      /// </summary>
      private enum BrukerReaderEnum
      {
         bruker_id,
         bruker_navn,
         meny_nr,
         tilgangskode,
         bruker_beskrivelse,
         pass_skal_endres,
         pass_kan_ikke_endres,
         pass_evig,
         vedlikehold,
         opprettet_dato,
         opprettet_tid,
         sist_endret_dato,
         sist_endret_tid,
         dummy_1,
         dummy_2,
         antall_ansatte,
         bruker_kan_godkjenne,
         auto_avd_tildeling,
         bruker_ansatt_nr,
         spraak_kode,
         kanslettes,
         rettighetpersonaldata,
         godkjenn_ksted,
         godkjenn_prosjekt,
         avgodkjenn_overfoerte,
         oppfolgingsoppsettid,
         godkjenningsoppsettid,
         applikasjonsoppsettid,
         fullmaktbrukerid,
         fullmaktaktiv,
         fullmaktfradato,
         kandefinereoppsett,
         epostadresse,
         DagligOppfoelgingsOppsettId,
         SkiftOppsettId,
         TeamOppsettId,
         ProsessOppsettId,
         full_access_to_self,
         OverrideActivityAllocation,
         can_see_employee_in_reports
      }
      #endregion end enum declrations


      #region Constructors
      /// <summary>
      /// This class holds no state of its own; all reads go through the base's dataReader and
      /// indexArray.
      /// </summary>
      public BrukerReader (IDataReader reader) : base (reader, typeof (BrukerReaderEnum))  // map reader to enumerator values
      {
      }
      #endregion end constructors


      #region Public Properties

      /// <summary>
      /// The user id is read as a string, unlike the numeric employee link in BrukerEmployeeId.
      /// </summary>
      public string	BrukerId                {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerReaderEnum.bruker_id]]);}}
      public string	Navn                    {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerReaderEnum.bruker_navn]]);}}
      public int		MenyNr                  {get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.meny_nr]]);}}
      public string	TilgangsKode		  	   {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerReaderEnum.tilgangskode]]);}}
      public string	Beskrivelse	   		  	{get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerReaderEnum.bruker_beskrivelse]]);}}
      /// <summary>
      /// Flag columns become bool through DataHelper.Int2bool; the three password rules are
      /// separate columns and are not checked against each other here.
      /// </summary>
      public bool		PassSkalEndres			{get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.pass_skal_endres]]);}}
      public bool		PassKanIkkeEndres		{get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.pass_kan_ikke_endres]]);}}
      public bool    PassEvig                {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.pass_evig]]);}}
      public int     Vedlikehold             {get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.vedlikehold]]);}}
      /// <summary>
      /// Creation and last-change dates and times come from four separate columns, each converted
      /// on its own into a DateTime; combining a date with its time is left to the caller.
      /// </summary>
      public DateTime OpprettetDato          {get{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BrukerReaderEnum.opprettet_dato]]);}}
      public DateTime OpprettetTid           {get{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BrukerReaderEnum.opprettet_tid]]);}}
      public DateTime SistEndretDato         {get{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BrukerReaderEnum.sist_endret_dato]]);}}
      public DateTime SistEndretTid					{get{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BrukerReaderEnum.sist_endret_tid]]);}}
      public string	Dummy1							{get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerReaderEnum.dummy_1]]);}}
      public string	Dummy2							{get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerReaderEnum.dummy_2]]);}}
      public int		AntallAnsatte				{get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.antall_ansatte]]);}}
      public bool    BrukerKanGodkjenne      {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.bruker_kan_godkjenne]]);}}
      public bool    AutoAvdTildeling        {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.auto_avd_tildeling]]);}}
      /// <summary>
      /// Named for the employee but read from the bruker_ansatt_nr column as an int.
      /// </summary>
      public int     BrukerEmployeeId        {get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.bruker_ansatt_nr]]);}}
      public string	SpraakKode	   		  	{get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerReaderEnum.spraak_kode]]);}}
      public bool    KanSlettes              {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.kanslettes]]);}}
      public bool    RettighetPersonalData   {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.rettighetpersonaldata]]);}}
      public bool    GodkjennKsted           {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.godkjenn_ksted]]);}}
      public bool    GodkjennProsjekt        {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.godkjenn_prosjekt]]);}}
      public bool    AvgodkjennOverfoerte    {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.avgodkjenn_overfoerte]]);}}
      /// <summary>
      /// These setup ids and the four block-style ones below all use the same Null2IntMin
      /// conversion, so a missing id reaches the caller in whatever form that helper returns, not
      /// as a nullable.
      /// </summary>
      public int     OppfolgingsOppsettId    {get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.oppfolgingsoppsettid]]);}}
      public int     GodkjenningsOppsettId   {get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.godkjenningsoppsettid]]);}} 
      public int     ApplikasjonsOppsettId   {get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.applikasjonsoppsettid]]);}}
      /// <summary>
      /// Delegation is spread over three columns: the delegate's user id, an active flag and a
      /// start date. This reader returns them separately and does not relate them to each other.
      /// </summary>
      public string  FullmaktBrukerId        {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerReaderEnum.fullmaktbrukerid]]);}}
      public bool    FullmaktAktiv           {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.fullmaktaktiv]]);}}
      public DateTime FullmaktFraDato        {get{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BrukerReaderEnum.fullmaktfradato]]);}} 
      public bool    KanDefinereOppsett      {get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.kandefinereoppsett]]);}} 
      public string  EpostAdresse            {get{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BrukerReaderEnum.epostadresse]]);}}

	   
      /// <summary>
      /// The properties from here on use block layout but work exactly like the one-line getters
      /// above, each tied to its own enum member.
      /// </summary>
      public int DagligOppfoelgingsOppsettId
      {
         get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.DagligOppfoelgingsOppsettId]]);}
      }

      public int SkiftOppsettId
      {
         get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.SkiftOppsettId]]);}
      }

      public int TeamOppsettId
      {
         get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.TeamOppsettId]]);}
      }

      public int ProsessOppsettId
      {
         get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)BrukerReaderEnum.ProsessOppsettId]]);}
      }

      /// <summary>
      /// Three permission flags follow, each converted with Int2bool from its own column.
      /// </summary>
      public bool FullAccessToSelf
      {
         get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.full_access_to_self]]);}
      }

      public bool OverrideActivityAllocation
      {
         get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.OverrideActivityAllocation]]);}
      }
      
      /// <summary>
      /// Reads the last enum member; a new column needs its member appended after it so that
      /// earlier slots stay unchanged.
      /// </summary>
      public bool CanSeeEmployeeInReports
      {
         get{return DataHelper.Int2bool(dataReader[indexArray[(int)BrukerReaderEnum.can_see_employee_in_reports]]);}
      }
      #endregion end properties
   }
}
