/*
 * Moves a job's data from one job number to another in the database. Copy methods add, for every
 * row of a table that carries the old job number, a duplicate row carrying the new number. Update
 * methods rewrite job-number columns in other tables in place, and three of them also set five
 * pfelt columns from a MoveJobResultCargo. Two queries report whether correction rows reference a
 * given job number. Every data method builds parameterised SQL, runs it in the caller's
 * transaction (or without one when that argument is null) and closes the reader in a finally
 * block; nothing is shared between calls except the static logger.
 */
using System.Data;
using System.Collections.Generic;
using Calmeria.Cargo.Jobb;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Jobb
{
  /// <summary>
  /// Declares no instance fields, so one instance can serve any number of calls. The copy methods
  /// leave the rows under the old job number in place, and nothing in this class enforces an order
  /// between the copy, update and query calls.
  /// </summary>
  public class MoveJobResultSqlDB : AbstractDataAccess
  {
    /// <summary>
    /// One logger for all instances; every method traces its arguments on entry, and the two
    /// queries also trace the returned list on exit.
    /// </summary>
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(MoveJobResultSqlDB));

    /// <summary>
    /// Does nothing beyond tracing entry and exit.
    /// </summary>
    public MoveJobResultSqlDB()
    {
      Log.TraceEntry();
      Log.TraceExit();
    }

    /// <summary>
    /// Copies each jobb_ansatt row of oldJobNr as a new row whose job number is newJobNr, keeping
    /// ansatt_nr and meldt_status. For example, with oldJobNr 10 and newJobNr 20, a row (10, 7, s)
    /// gains a companion row (20, 7, s) and the original stays. With no matching rows nothing is
    /// inserted and no error is raised here; with newJobNr equal to oldJobNr each row is inserted a
    /// second time.
    /// </summary>
    public void ChangeJobNrCopyJobbAnsatt(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      // A data helper is fetched on every call rather than stored in the instance.
      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      // An INSERT without a column list fills the target columns by position, so the SELECT list
      // must stay in the table's column order with the new job number where jobb_nr sits (first
      // here); a column added to the table makes this statement fail until the list is changed to
      // match.
      string sql = 
        "INSERT INTO jobb_ansatt " +
        "SELECT " + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + ",ansatt_nr,meldt_status " +
        "FROM jobb_ansatt " +
        "WHERE jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      // If GetParameter or ExecuteReader throws, reader is still null, the finally block skips
      // Close and the exception reaches the caller.
      try
      {
        // Both values are bound under the same names that GetParameterName placed in the SQL text,
        // so a renamed placeholder needs the matching rename here.
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        // A null transaction selects the overload without one; otherwise the statement runs in the
        // caller's transaction, so several ChangeJobNr calls given the same transaction can be
        // committed or rolled back together.
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        // The reader returned for the INSERT is never read; it is closed here so it is released on
        // both normal and exceptional exit.
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Copies resultat_korreksjon rows of oldJobNr under newJobNr. The job number is the third
    /// selected value, between dato and kategori_nr. Every other value, including bruker_id and
    /// resultat_korreksjon_opprettet, is carried over from the source row rather than set anew.
    /// </summary>
    public void ChangeJobNrCopyResultatKorreksjon(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      // Nine values are selected; they must line up by position with the columns of
      // resultat_korreksjon.
      string sql = 
        "INSERT INTO resultat_korreksjon " +
        "SELECT ansatt_nr,dato," + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + ",kategori_nr,bruker_id,resultat_korreksjon_verdi,resultat_korreksjon_opprettet,korreksjon_type_nr,resultat_korreksjon_grunn " +
        "FROM resultat_korreksjon " +
        "WHERE jobb_nr =" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");
     
      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Copies ansatt_dato_jobb rows of oldJobNr to newJobNr, keeping ansatt_nr and dato. The
    /// avsluttet, godkjent and kommer_fra values are copied unchanged, so each copy carries the
    /// same three values as its source row.
    /// </summary>
    public void ChangeJobNrCopyAnsattDatoJobb(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "INSERT INTO ansatt_dato_jobb " +
        "SELECT ansatt_nr,dato," + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + ",ansatt_dato_jobb_avsluttet,ansatt_dato_jobb_godkjent,ansatt_dato_jobb_kommer_fra " +
        "FROM ansatt_dato_jobb " +
        "WHERE jobb_Nr=" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");
        
      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Copies deler_uttak rows of oldJobNr under newJobNr. Of the fifteen selected values only the
    /// third is replaced, so del_nr, FraDato, TilDato, country_code_id and the rest stay as they
    /// are in the source rows.
    /// </summary>
    public void ChangeJobNrCopyDelerUttak(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "INSERT INTO deler_uttak " +
        "SELECT ansatt_nr,dato," + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + ",del_nr,deler_registrert,deler_uttak_antall,deler_merk,deler_uttak_bruker_id,deler_uttak_tasmed,deler_uttak_belastes,deler_uttak_monstr,FraDato,TilDato,Generelt,country_code_id " +
        "FROM deler_uttak " +
        "WHERE jobb_nr =" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Copies daglig_resultat rows of oldJobNr under newJobNr with their 24 selected values, the
    /// third being the new number. is_locked, is_ok, ok_date and ok_by are copied as they are, so
    /// the copies carry the same values in those columns as the source rows.
    /// </summary>
    public void ChangeJobNrCopyDagligResultat(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      // The SELECT list is the longest positional mapping in this class; inserting or reordering a
      // column here shifts every value after it into the wrong target column.
      string sql = 
        "INSERT INTO daglig_resultat " +
        "SELECT ansatt_nr,dato," + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + ",kategori_nr,daglig_resultat_inn,daglig_resultat_resultat,daglig_resultat_korreksjon,daglig_resultat_ut,daglig_resultat_resultat_min,daglig_resultat_dager,daglig_resultat_godkjent,daglig_resultat_overfort,korrigert_resultat,korrigert_resultat_min,korrigert_resultat_dager,daglig_resultat_inn_dager,daglig_resultat_ut_dager,korr_type_nr,daglig_resultat_kommer_fra, FakturaTekst, is_locked, is_ok, ok_date, ok_by " +
        "FROM daglig_resultat " +
        "WHERE jobb_nr =" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Copies stemp_par rows of oldJobNr to newJobNr. The new number takes the third position, and
    /// the in and out times, their version columns, the start and end day columns, stemp_par_antall
    /// and stemp_par_vrak are copied unchanged.
    /// </summary>
    public void ChangeJobNrCopyStempPar(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "INSERT INTO stemp_par " +
        "SELECT ansatt_nr,dato," + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + ",stemp_par_inntid,stemp_par_inn_versjon,stemp_par_uttid,stemp_par_ut_versjon,stemp_par_start_dag,stemp_par_slutt_dag,stemp_par_antall,stemp_par_vrak " +
        "FROM stemp_par " +
        "WHERE jobb_Nr=" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Follows the same pattern for stemp_par_resultater: each row of oldJobNr gains a twin under
    /// newJobNr, with the other eleven selected columns, kategori_nr among them, unchanged.
    /// </summary>
    public void ChangeJobNrCopyStempParResultater(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "INSERT INTO stemp_par_resultater " +
        "SELECT ansatt_nr,dato," + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + ",kategori_nr,stemp_par_inntid,stemp_par_res_resultat,stemp_par_res_godkjent,stemp_par_res_overfort,stemp_par_start_dag,stemp_par_res_resultat_min,stemp_par_res_antall,stemp_par_res_vrak " +
        "FROM stemp_par_resultater " +
        "WHERE jobb_Nr=" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Copies ansatt_jobb rows of oldJobNr under newJobNr. Here the job number is the second
    /// column, after ansatt_nr, and the jobb_fradato and jobb_tildato pair is copied unchanged.
    /// </summary>
    public void ChangeJobNrCopyAnsattJob(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "INSERT INTO ansatt_jobb " +
        "SELECT ansatt_nr," + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + ",jobb_fradato,jobb_tildato " +
        "FROM ansatt_jobb " +
        "WHERE jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Copies AnsattFordelingsvalgJobb rows of oldJobNr under newJobNr. Unlike the other copies,
    /// this INSERT names its four target columns, so the SELECT order only has to match that list.
    /// It also keeps working if the table gains columns that allow null or have defaults.
    /// </summary>
    public void ChangeJobNrCopyAnsattFordelingsvalgJob(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "INSERT INTO AnsattFordelingsvalgJobb (ansatt_nr, jobb_nr, DefaultProject, SystemTray) " +
        "SELECT ansatt_nr," + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + ",DefaultProject,SystemTray " +
        "FROM AnsattFordelingsvalgJobb " +
        "WHERE jobb_nr= " + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Rewrites rather than copies: every ansatt_dato row whose ansatt_dato_siste_jobb_nr is
    /// oldJobNr points at newJobNr afterwards (10 becomes 20, for example), and no row keeps the
    /// old number. Rows pointing elsewhere are untouched; with no match nothing changes.
    /// </summary>
    public void ChangeJobNrUpdateAnsattDato(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "UPDATE ansatt_dato " +
        "SET ansatt_dato_siste_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + " " +
        "WHERE ansatt_dato_siste_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        // The reader for the UPDATE is not read, so the number of changed rows is not reported to
        // the caller.
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Moves fravaer rows from oldJobNr to newJobNr by updating frav_jobb_nr in place. After a
    /// successful call no fravaer row matches oldJobNr, so a second call with the same arguments
    /// changes nothing.
    /// </summary>
    public void ChangeJobNrUpdateFravaer(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "UPDATE fravaer " +
        "SET frav_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + " " +
        "WHERE frav_jobb_nr =" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Rewrites mps_jobb_nr in MPS from oldJobNr to newJobNr in place; if newJobNr equals oldJobNr,
    /// the matching rows are rewritten with their current value.
    /// </summary>
    public void ChangeJobNrUpdateMPS(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "UPDATE MPS " +
        "SET mps_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + " " +
        "WHERE mps_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");
        
      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Updates registration_jobs from oldJobNr to newJobNr. This table keeps the number in job_nr
    /// rather than the jobb_nr style of the other tables, so a column rename must be handled
    /// separately here.
    /// </summary>
    public void ChangeJobNrUpdateRegistrationJobs(long newJobNr, long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(newJobNr, oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "UPDATE registration_jobs " +
        "SET job_nr = " + SupportLibrary.Data.DataHelper.GetParameterName("newJobNr") + " " +
        "WHERE job_nr = " + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");
        
      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("newJobNr", newJobNr), SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Moves every stemplinger row from cargo.FromJobNr to cargo.ToJobNr. In the same statement it
    /// overwrites all five stemp_pfelt columns with ToPfelt1 to ToPfelt5, so earlier pfelt values
    /// on those rows are replaced even where the cargo value is empty. A null cargo throws
    /// NullReferenceException at the first property access in the trace call.
    /// </summary>
    public void ChangeJobNrUpdateStemplinger(MoveJobResultCargo cargo, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(cargo.ToJobNr, cargo.FromJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      // Seven placeholders: ToJobNr and ToPfelt1 to ToPfelt5 in SET, FromJobNr in WHERE. The
      // parameter array below must supply each of these names.
      string sql = 
        "UPDATE stemplinger " +
        "SET stemp_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("ToJobNr") + ",stemp_pfelt1=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt1") + ",stemp_pfelt2=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt2") + ",stemp_pfelt3=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt3") + ",stemp_pfelt4=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt4") + ",stemp_pfelt5=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt5") + " " +
        "WHERE stemp_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("FromJobNr");

      try
      {
        // Each pfelt value passes through EmptyString2Null before binding, so the column receives
        // that helper's result rather than the raw cargo string.
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("ToJobNr", cargo.ToJobNr),SupportLibrary.Data.DataHelper.GetParameter("FromJobNr", cargo.FromJobNr),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt1", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt1)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt2", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt2)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt3", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt3)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt4", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt4)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt5", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt5))
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Returns the distinct gm_stemp_jobb_nr values in stempling_korreksjon that equal oldJobNr.
    /// Because the WHERE fixes the column to oldJobNr, the list is either empty or holds oldJobNr
    /// once; for oldJobNr 10 with three matching rows, the result is [10]. A non-empty list
    /// therefore shows that ChangeJobNrUpdateStemplingerKorreksjonGM has rows to move.
    /// </summary>
    public List<long> GetGMJobNrFromStemplingerKorreksjon(long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      List<long> list = new List<long>();
      // The alias renames the column to stemp_jobb_nr, the same name the NY query returns, so both
      // queries read their rows with the same reader type.
      string sql = 
        "SELECT DISTINCT gm_stemp_jobb_nr stemp_jobb_nr " +
        "FROM stempling_korreksjon " +
        "WHERE gm_stemp_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

        // The wrapper is built on the open reader before iteration, and StempJobbNr is read once
        // per row after each successful Read.
        MoveJobResultReader moveJobResultReader = new MoveJobResultReader(reader);

        while (reader.Read())
        {
          list.Add(moveJobResultReader.StempJobbNr);
        }
      }
      finally
      {
        // Runs after the loop or on any exception, including one thrown while reading rows; in
        // that case the partly filled list is lost because the exception propagates.
        if (reader != null) reader.Close();
      }

      Log.TraceExit(list);
      return list;
    }

    /// <summary>
    /// Mirrors the GM query on ny_stemp_jobb_nr: it likewise returns either an empty list or a
    /// single entry equal to oldJobNr, and pairs with ChangeJobNrUpdateStemplingerKorreksjonNY.
    /// </summary>
    public List<long> GetNYJobNrFromStemplingerKorreksjon(long oldJobNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(oldJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      List<long> list = new List<long>();
      string sql = 
        "SELECT DISTINCT ny_stemp_jobb_nr stemp_jobb_nr " +
        "FROM stempling_korreksjon " +
        "WHERE ny_stemp_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("oldJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("oldJobNr", oldJobNr)
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

        MoveJobResultReader moveJobResultReader = new MoveJobResultReader(reader);

        while (reader.Read())
        {
          list.Add(moveJobResultReader.StempJobbNr);
        }
      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit(list);
      return list;
    }

    /// <summary>
    /// Moves stempling_korreksjon rows whose gm_stemp_jobb_nr is cargo.FromJobNr to cargo.ToJobNr
    /// and overwrites their five gm_stemp_pfelt columns from cargo. The ny_ columns of the same
    /// rows are not touched, so a row that references FromJobNr in both columns needs this call and
    /// the NY call.
    /// </summary>
    public void ChangeJobNrUpdateStemplingerKorreksjonGM(MoveJobResultCargo cargo, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(cargo.ToJobNr, cargo.FromJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "UPDATE stempling_korreksjon " +
        "SET gm_stemp_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("ToJobNr") + ",gm_stemp_pfelt1=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt1") + ",gm_stemp_pfelt2=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt2") + ",gm_stemp_pfelt3=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt3") + ",gm_stemp_pfelt4=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt4") + ",gm_stemp_pfelt5=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt5") + " " +
        "WHERE gm_stemp_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("FromJobNr");

      try
      {
        // Parameters are bound exactly as in ChangeJobNrUpdateStemplinger, so one cargo object
        // drives the stemplinger update and both correction updates with identical values.
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("ToJobNr", cargo.ToJobNr),SupportLibrary.Data.DataHelper.GetParameter("FromJobNr", cargo.FromJobNr),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt1", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt1)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt2", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt2)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt3", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt3)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt4", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt4)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt5", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt5))
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Counterpart of the GM update, working on ny_stemp_jobb_nr and the ny_stemp_pfelt columns.
    /// Since each statement filters and writes only its own columns, running the GM and NY updates
    /// in either order gives the same result.
    /// </summary>
    public void ChangeJobNrUpdateStemplingerKorreksjonNY(MoveJobResultCargo cargo, SupportLibrary.Data.ITransactionHelper transaction)
    {
      Log.TraceEntry(cargo.ToJobNr, cargo.FromJobNr, transaction);

      SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

      IDataReader reader = null;
      string sql = 
        "UPDATE stempling_korreksjon " +
        "SET ny_stemp_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("ToJobNr") + ",ny_stemp_pfelt1=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt1") + ",ny_stemp_pfelt2=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt2") + ",ny_stemp_pfelt3=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt3") + ",ny_stemp_pfelt4=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt4") + ",ny_stemp_pfelt5=" + SupportLibrary.Data.DataHelper.GetParameterName("ToPfelt5") + " " +
        "WHERE ny_stemp_jobb_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("FromJobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[]
        {
          SupportLibrary.Data.DataHelper.GetParameter("ToJobNr", cargo.ToJobNr),SupportLibrary.Data.DataHelper.GetParameter("FromJobNr", cargo.FromJobNr),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt1", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt1)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt2", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt2)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt3", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt3)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt4", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt4)),SupportLibrary.Data.DataHelper.GetParameter("ToPfelt5", SupportLibrary.Data.DataHelper.EmptyString2Null(cargo.ToPfelt5))
        };
        if (transaction == null)
          reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
        else
          reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

      }
      finally
      {
        // Closed whether the update succeeds or throws; the reader itself carries no rows and is
        // not read.
        if (reader != null) reader.Close();
      }

      Log.TraceExit();
    }
  }

}
