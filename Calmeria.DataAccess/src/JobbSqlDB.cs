/*
 * Reads and writes job rows, the five levels of pfield tables that jobs point to, and the rows in
 * registration and result tables that refer to a job. Nearly every method gets a helper object
 * from DataHelper, builds SQL text with named placeholders and matching parameters, and runs it
 * inside the caller's transaction when one is given or without a transaction when it is null. Rows
 * are mapped through a small reader class, and the data reader is closed in a finally block. The
 * search methods build their WHERE clauses piece by piece from pfield filters, wildcard terms and
 * status limits, turning '*' into the SQL '%' wildcard. A job's references can be tested with the
 * CheckIfJobIn methods and cleared with the DeleteJobsFrom methods, which cover largely the same
 * tables, while DeleteJobb removes only the jobb row. The only state shared between calls is the
 * static trace logger.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Registrering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Dapper;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Jobb;
using Calmeria.DataAccess.Shared;
using DbHelper = SupportLibrary.Data;
using System.Runtime.CompilerServices;
namespace Calmeria.DataAccess
{
  /// <summary>
  /// Handles the communication with the database for Jobb
  /// </summary>
  public class JobbSqlDB : AbstractDataAccess
  {
    /// <summary>
    /// Static trace logger shared by all instances. Most methods pass their arguments to TraceEntry
    /// and their result to TraceExit, while methods marked with the Log attribute make no explicit
    /// trace calls of their own.
    /// </summary>
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(JobbSqlDB));

    /// <summary>
    /// The constructor holds no state and only writes entry and exit trace records, so any instance
    /// behaves like any other.
    /// </summary>
    public JobbSqlDB()
    {
      Log.TraceEntry();
      Log.TraceExit();
    }

    /// <summary>
    /// Henter ut en liste med alle jobb tilhørende angitt filtrering
    /// </summary>
    /// <param name="friTekstList">filtrering på pfelter</param>
    /// <param name="transaction"></param>
    /// <returns>LongIdOgStrengListe med alle jobber som passer filtreringen</returns>
    public LongIdOgStrengListe HentJobbListe(StringIdOgStringListe friTekstList, ITransactionHelper transaction, bool excludeFinished = false)
    {
      // Selects job number and name for jobs above 0. It adds one bracketed OR group for each
      // pfield level named in friTekstList, plus an optional status limit, and reads the rows into
      // a LongIdOgStrengListe. Any failure, including one from SQL, reaches the caller as
      // CouldNotFetchDataException with the original kept as the inner exception.
      Log.TraceEntry(friTekstList, transaction, excludeFinished);
      LongIdOgStrengListe jobbList = new LongIdOgStrengListe();
      StringBuilder sql = new StringBuilder();//empty string
      IDataReader dataReader = null;

      // A new helper object is requested on each call, and its ExecuteReader overloads choose
      // between transactional and non-transactional execution.
      IDataHelper dataHelper = DbHelper.DataHelper.GetDataHelperObject();
      // Collects one parameter for each id across all levels. Names follow pfield_{level
      // index}_{id index}, so ids from two levels never share a name.
      List<IDataParameter> fritekstParams = new List<IDataParameter>();
      try
      {
        // First make an sql expression for JobNo
        sql.Append("SELECT jobb_nr,jobb_navn FROM jobb WHERE jobb_nr > 0");

        // The AND before the first level's group is written here, because the loop below writes
        // AND only before the second and later groups. Keys in friTekstList are expected to be
        // PfeltTypeEnum names, since only those names produce a group.
        if (friTekstList.Count > 0)
        {
          sql.Append(" AND ");
        }

        bool appendAnd = false;
        // Each enum name also serves as a column prefix, so a name L filters the column L_nr. The
        // index i is the name's position in the enum and is used only in parameter names.
        string[] pfeltLevels = Enum.GetNames(typeof(PfeltTypeEnum));
        for (int i = 0; i < pfeltLevels.Length; i++)
        {
          string pfeltLevel = pfeltLevels[i];
          // A level missing from the filter leaves its column unconstrained.
          if (!friTekstList.ContainsKey(pfeltLevel)) continue;
          if (appendAnd) sql.Append(" AND ");
          sql.Append(" ( ");
          // The filter value is a comma-separated list of ids, and each id becomes one OR branch.
          // Ids are not trimmed, so a space after a comma stays part of the next id.
          string[] idList = friTekstList[pfeltLevel].Split(',');

          // special case, should list all jobs that do not have a pfield of this type
          bool isFirst = false;
          // orFirst puts OR between branches once the first branch exists. isFirst makes the IS
          // NULL branch appear exactly once, right after the first id.
          bool orFirst = false;
          for (int k = 0; k < idList.Length; k++)
          {
            string id = idList[k];
            if (orFirst) sql.Append(" OR ");
            // An id containing '*' becomes a LIKE pattern with '*' mapped to '%', so '12*' matches
            // 12, 120 and 12A. Any other id must match exactly.
            if (id.Contains("*"))
            {
              sql.Append(pfeltLevel + "_nr LIKE " + DbHelper.DataHelper.GetParameterName($"pfield_{i}_{k}"));
              fritekstParams.Add(DbHelper.DataHelper.GetParameter($"pfield_{i}_{k}", id.Replace('*', '%')));
            }
            else
            {
              sql.Append(pfeltLevel + "_nr = " + DbHelper.DataHelper.GetParameterName($"pfield_{i}_{k}"));
              fritekstParams.Add(DbHelper.DataHelper.GetParameter($"pfield_{i}_{k}", id));
            }
            orFirst = true;
            if (isFirst) continue;
            // Example for the value '10,2*' at level L: ( L_nr = (param) OR L_nr IS NULL OR L_nr
            // LIKE (param) ). Jobs with no value at a filtered level therefore always pass that
            // level's filter.
            sql.Append(" OR " + pfeltLevel + "_nr IS NULL");
            isFirst = true;
          }

          sql.Append(" ) ");
          // Set after the first group is written, so every later group is preceded by AND.
          appendAnd = true;
        }

        // Finished jobs are those with status at or above Ferdig, so only statuses below it are
        // kept.
        if (excludeFinished)
          sql.Append(" and jobb_status < " + ((int)JobbStatusEnum.Ferdig).ToString());

        string localSql = sql.ToString();
        // A null transaction runs the query through the helper without a transaction, while a
        // non-null one makes the command join the caller's transaction. The same choice recurs in
        // almost every method below.
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                            localSql, fritekstParams.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, localSql,
                             fritekstParams.ToArray());

        // The reader helper wraps the data reader and exposes the current row's number and name.
        // Its values are read only after Read has returned true.
        JobbListeReader readerHelper = new JobbListeReader(dataReader);

        while (dataReader.Read())
        {
          // Each row adds one id and name pair, in the order the database returns the rows; the
          // query has no ORDER BY.
          jobbList.Add(readerHelper.JobbNr, readerHelper.JobbNavn);
        }
      }
      catch (Exception ex)
      {
        throw new CouldNotFetchDataException("Feil oppsto under henting av jobbliste", ex);
      }
      finally
      {
        // Closing in finally releases the reader even when reading throws. It is still null only
        // if the query itself failed.
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit(jobbList);
      return jobbList;
    }

    public List<JobNrAndNameWithPfields> ListAllJobNumbersAndNamesWithPfieldsThatMatchGivenPfields(
        List<List<string>> pfields, ITransactionHelper transaction)
    {
      // Filters jobs by up to five lists of allowed pfield numbers, one list per level. For each
      // match it returns the job's number, name and all five pfield values.
      Log.TraceEntry(pfields, transaction);
      var jobList = new List<JobNrAndNameWithPfields>();
      IDataReader dataReader = null;
      IDataHelper dataHelper = DbHelper.DataHelper.GetDataHelperObject();

      var parameters = new List<IDataParameter>();

      string pfield1Query;
      string pfield2Query;
      string pfield3Query;
      string pfield4Query;
      string pfield5Query;

      // A null argument, or lists that are all empty, means no pfield filtering at all. Once any
      // list has entries, every level gets its own clause, and an empty list at a level then
      // limits that level to jobs with no value.
      if (pfields == null || pfields.TrueForAll(level => !level.Any()))
      {
        pfield5Query = pfield4Query = pfield3Query = pfield2Query = pfield1Query = string.Empty;
      }
      else
      {
        // This branch reads pfields[0] to pfields[4], so a non-empty filter must hold at least
        // five lists. Each call returns a clause and its parameters, and the parameter names carry
        // the level, which keeps them unique when gathered into one command.
        var result = GetPfieldFilterClause(pfields[0], 1);

        pfield1Query = result.Query;
        parameters.AddRange(result.Parameters);

        result = GetPfieldFilterClause(pfields[1], 2);

        pfield2Query = result.Query;
        parameters.AddRange(result.Parameters);

        result = GetPfieldFilterClause(pfields[2], 3);

        pfield3Query = result.Query;
        parameters.AddRange(result.Parameters);

        result = GetPfieldFilterClause(pfields[3], 4);

        pfield4Query = result.Query;
        parameters.AddRange(result.Parameters);

        result = GetPfieldFilterClause(pfields[4], 5);

        pfield5Query = result.Query;
        parameters.AddRange(result.Parameters);
      }

      // The parameter array is built once and used by either ExecuteReader overload.
      var queryParameters = parameters.ToArray();

      //Start of sql statement
      string sql = "SELECT jobb_nr, jobb_navn, pfelt1_nr, pfelt2_nr, pfelt3_nr, pfelt4_nr, pfelt5_nr FROM jobb WHERE jobb_nr > 0 {0} {1} {2} {3} {4}";
      try
      {
        // The slots {0} to {4} take the level clauses in order, and an unused level leaves only a
        // space. Example: level 1 ['A','B'] with '*' at the other levels gives WHERE jobb_nr > 0
        // AND (pfelt1_nr IN ((param), (param)) OR pfelt1_nr IS NULL).
        string localSql = string.Format(sql,
        pfield1Query,
        pfield2Query,
        pfield3Query,
        pfield4Query,
        pfield5Query);

        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                            localSql, queryParameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, localSql,
                             queryParameters);

        // This reader helper exposes number, name and the five pfield columns that the SELECT
        // lists.
        var readerHelper = new JobNrAndNameWithPfieldsReader(dataReader);

        while (dataReader.Read())
        {
          // One JobNrAndNameWithPfields per row, with the pfields passed in level order 1 to 5.
          jobList.Add(new JobNrAndNameWithPfields(readerHelper.Nr, readerHelper.Navn, readerHelper.Pfelt1, readerHelper.Pfelt2, readerHelper.Pfelt3, readerHelper.Pfelt4, readerHelper.Pfelt5));
        }
      }
      catch (DbException ex)
      {
        // Only database errors are logged before being rethrown unchanged. Other exceptions pass
        // through without the log entry.
        Log.TraceCatch("Failed to list job numbers and names with pfields", ex);
        throw;
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }

      Log.TraceExit(jobList);
      return jobList;
    }

    private QueryWithParameters GetPfieldFilterClause(List<string> pfields, int level)
    {
      // The doubled braces leave a literal {0} in whereClause, which
      // ExpandInClauseAndParameterList fills with one placeholder for each value.
      var whereClause = $"pfelt{level}_nr IN ({{0}})";
      var nullClause = $"pfelt{level}_nr IS NULL";
      // The default result is an empty query with no parameters. It is returned when the list
      // starts with '*', which means no restriction on this level.
      var output = new QueryWithParameters(string.Empty, new List<IDataParameter>());

      if (pfields.Any())
      {
        // Only the first entry is checked for '*'. A '*' later in the list is treated as an
        // ordinary value in the IN list.
        if(pfields[0] != "*")
        {
          // Parameter names are prefixed pfieldLevel{level}, so clauses from different levels can
          // share one command.
          output = Felles.SQLHelper.ExpandInClauseAndParameterList(whereClause, pfields, $"pfieldLevel{level}");
          // Example for level 3 and ['7','9']: ' AND (pfelt3_nr IN ((param), (param)) OR pfelt3_nr
          // IS NULL)'. Jobs with no level 3 value are kept as well.
          output.Query = $" AND ({output.Query} OR {nullClause})";
        }
      }
      else
      {
        // An empty list keeps only jobs with no value at this level. The clause has no leading
        // space; the caller's format string supplies one before each slot.
        output.Query = "AND " + nullClause;
      }

      return output;
    }

    /// <summary>
    /// Lister alle jobber (bortsett fra den som transmittere har Nr = 0)
    /// der alle data er tilstede.
    /// Blir brukt til sjekk av om alle jobber er oversatt eller avsluttet.
    /// <br/>
    /// Legger til alle jobber i en <see cref="RelationCargoList{JobbCargo}"/>
    /// </summary>
    /// <returns>RelationCargoList med JobbCargo.</returns>
    public RelationCargoList<JobbCargo> ListAllJobs(long jobbNr, ITransactionHelper transaction)
    {
      // Returns every job whose number is greater than jobbNr, with all stored job columns. With
      // 0, jobs numbered 0 or below are left out.
      Log.TraceEntry(jobbNr, transaction);

      IDataHelper dataHelper = DbHelper.DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;

      // Rows are collected into a plain list first and wrapped into a RelationCargoList after the
      // reader is closed.
      List<JobbCargo> jobList = new List<JobbCargo>();
      //Velger bort den raden som inneholder summer for jobben

      string sql = "SELECT jobb_nr,pfelt1_nr,pfelt2_nr,pfelt3_nr,pfelt4_nr,pfelt5_nr,jobb_navn,jobb_startet,jobb_sluttet,jobb_kort_utskrevet,avsluttet,godkjent,overfort,jobb_budsjett,jobb_ferdig,jobb_plan_start,jobb_plan_slutt,responsible_employee_id,jobb_status,jobb_prod_antall,jobb_antall FROM jobb WHERE jobb_nr>" + DbHelper.DataHelper.GetParameterName("jobbNr");
      try
      {
        // The lower bound is bound as a parameter rather than written into the SQL text.
        var parameters = new IDataParameter[]
                         {
                           DbHelper.DataHelper.GetParameter("jobbNr", jobbNr),
                         };

        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

        // JobbReader supplies the row values for the JobbCargo constructor, whose twenty-one
        // arguments must stay in the order written below.
        JobbReader readerHelper = new JobbReader(dataReader);

        while (dataReader.Read())
        {
          var job = new JobbCargo(readerHelper.Nr, readerHelper.Navn, readerHelper.Pfelt1, readerHelper.Pfelt2, readerHelper.Pfelt3, readerHelper.Pfelt4,
                                  readerHelper.Pfelt5,
                                  readerHelper.Startet, readerHelper.Sluttet, readerHelper.KortUtskrevet, readerHelper.Avsluttet, readerHelper.Godkjent, readerHelper.Overfort,
                                  readerHelper.Budsjett, readerHelper.Ferdig, readerHelper.PlanStart, readerHelper.PlanSlutt, readerHelper.ResponsibleEmployeeId,
                                  readerHelper.Status, readerHelper.ProdAntall, readerHelper.Antall);

          jobList.Add(job);
        }
      }
      catch (DbException e)
      {
        // The DbException message is copied into the new exception's text, but the DbException
        // itself is not kept as the inner exception.
        throw new CouldNotFetchDataException("Klarte ikke liste jobber. Feilmelding:" + e.Message);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      var list = new RelationCargoList<JobbCargo>(jobList);
      Log.TraceExit(list);
      return list;
    }

    /// <summary>
    /// Lister de 100 øverste jobbene (bortsett fra den som transmittere har Nr = 0).
    /// </summary>
    /// <returns>RelationCargoList med JobbCargo.</returns>
    public RelationCargoList<JobbCargo> ListTop100Jobs(long jobbNr, ITransactionHelper transaction)
    {
      // Same columns and lower bound as ListAllJobs, but only the first 100 rows in job number
      // order.
      Log.TraceEntry(jobbNr, transaction);

      IDataHelper dataHelper = DbHelper.DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;

      var jobList = new List<JobbCargo>();

      // TOP 100 is applied after ordering by jobb_nr, so the result holds the lowest 100
      // qualifying job numbers.
      string sql = "SELECT top 100 jobb_nr,pfelt1_nr,pfelt2_nr,pfelt3_nr,pfelt4_nr,pfelt5_nr,jobb_navn,jobb_startet,jobb_sluttet,jobb_kort_utskrevet,avsluttet,godkjent,overfort,jobb_budsjett,jobb_ferdig,jobb_plan_start,jobb_plan_slutt,responsible_employee_id,jobb_status,jobb_prod_antall,jobb_antall FROM jobb WHERE jobb_nr>" + DbHelper.DataHelper.GetParameterName("jobbNr") + " ORDER BY jobb_nr";
      try
      {
        var parameters = new IDataParameter[]
                         {
                           DbHelper.DataHelper.GetParameter("jobbNr", jobbNr),
                         };

        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

        JobbReader readerHelper = new JobbReader(dataReader);

        while (dataReader.Read())
        {
          var job = new JobbCargo(readerHelper.Nr, readerHelper.Navn, readerHelper.Pfelt1, readerHelper.Pfelt2, readerHelper.Pfelt3, readerHelper.Pfelt4,
                                  readerHelper.Pfelt5,
                                  readerHelper.Startet, readerHelper.Sluttet, readerHelper.KortUtskrevet, readerHelper.Avsluttet, readerHelper.Godkjent, readerHelper.Overfort,
                                  readerHelper.Budsjett, readerHelper.Ferdig, readerHelper.PlanStart, readerHelper.PlanSlutt, readerHelper.ResponsibleEmployeeId,
                                  readerHelper.Status, readerHelper.ProdAntall, readerHelper.Antall);
          jobList.Add(job);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Klarte ikke liste jobber. Feilmelding:" + e.Message);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      RelationCargoList<JobbCargo> list = new RelationCargoList<JobbCargo>(jobList);
      Log.TraceExit(list);
      return list;
    }
    /// <summary>
    /// Henter alle jobber etter der man er i lista
    /// Arguments:  start - hvor man er i dbtabellen i jobb tabellen, jobb_nr
    ///             count - antall poster
    /// </summary>
    /// <returns>RelationCargoList med JobbCargo.</returns>
    public RelationCargoList<JobbCargo> GetNextJobs(int start, int count, string orderBy, bool reverse, string[] search, ITransactionHelper transaction)
    {
      // Public entry for paged job lists; GetNextJobsMSS does all the work. start is a row offset
      // into the sorted, filtered result, not a job number.
      return GetNextJobsMSS(start, count, orderBy, reverse, search, transaction);
    }

    private IEnumerable<string> ListUsableJobSearches(string[] searchArr)
    {
      // Drops null, blank and star-only terms and trims the rest. Example: [' ab ', '**', '',
      // null] yields ['ab']. The filter is lazy, so the caller's ToList fixes the result.
      return searchArr
        // ignore empty
        .Where(x => {
          if (String.IsNullOrWhiteSpace(x)) return false;
          // Stars are removed only for this test, so 'a*' is kept while ' * ' is dropped.
          if (String.IsNullOrWhiteSpace(x.Trim().Replace("*", "")))
            return false; // ignore lone ** and * searches
          return true;
        })
        .Select(x => x.Trim());
    }

    /// <summary>
    /// Adds one ' AND (...)' group for each usable term, so every term must match. Inside a group,
    /// the name test and, for numeric terms, the number test are joined by OR. Parameters go into
    /// parameterList, which the caller also uses for its paging parameters.
    /// </summary>
    private string GetNextJobsSearchPart(string[] search, ref List<IDataParameter> parameterList)
    {
      // search could be empty, must return ""
      if (search == null || search.Length == 0)
        return "";

      StringBuilder query = new StringBuilder();
      // The index i counts the filtered list, so names navn_0, navn_1 stay consecutive even when
      // blank terms were dropped.
      List<string> usableSearch = ListUsableJobSearches(search).ToList();

      for (int i = 0; i < usableSearch.Count; i++)
      {
        string searchValue = usableSearch[i];
        var conditions = new List<string>();
        // Upper-casing the term pairs with UPPER(jobb_navn) in the condition, so the name match
        // ignores case.
        var searchValueUpper = searchValue.ToUpper().Trim();
        query.Append(" AND (");

        // One pattern serves both the name and the number test. Example: 'ab*c*' becomes 'AB%C%',
        // names that start with AB and contain a later C.
        var sub = GetParamValueForString(searchValueUpper);
        parameterList.Add(DbHelper.DataHelper.GetParameter(String.Format("navn_{0}", i), sub));
        conditions.Add(String.Format(" UPPER(jobb_navn) LIKE {0} ", DataHelper.GetParameterName(
          String.Format("navn_{0}", i))));

        // A term made only of digits and stars is also matched against the job number with the
        // same pattern. Example: '12*' gives '12%', which finds jobs 12, 120 and 1234. A term such
        // as 'ab' searches the name only.
        if (searchValueUpper.Replace("*", "").All(x => char.IsDigit(x)))
        {
          parameterList.Add(DbHelper.DataHelper.GetParameter(String.Format("nr_{0}", i), sub));
          conditions.Add(String.Format(" jobb_nr LIKE {0} ", DataHelper.GetParameterName(
            String.Format("nr_{0}", i))));
        }

        // Joining with a bare 'OR' works because each condition carries its own surrounding
        // spaces.
        query.Append(String.Join("OR", conditions));
        query.Append(")");
      }

      return query.ToString();
    }

    /// <summary>
    /// Hvis her fått inn searchval som ender med '*' så må vi strippe bort den siste og konvertere alle 
    /// '*' til '%', og legge til en ekstra '%' for å styrke filter.
    /// </summary>
    private string GetParamValueForString(string searchVal)
    {
      // Only trailing stars are removed before mapping, and then one '%' is appended. So 'abc*'
      // and 'abc' both give 'abc%', and 'a*b' gives 'a%b%'. The result is always a prefix pattern.
      if (searchVal.EndsWith("*"))
      {
        searchVal = searchVal.TrimEnd("*".ToCharArray());
      }

      // Inner stars become '%'. Example: '**x**' trims to '**x' and gives '%%x%', which matches
      // any value containing x.
      var result = searchVal.Replace("*", "%") + "%";

      return result;
    }

    private RelationCargoList<JobbCargo> GetNextJobsMSS(int start, int count, string orderBy, bool reverse, string[] search, ITransactionHelper transaction)
    {
      // Builds one page of jobs: the base SELECT, the jobb_nr > 0 filter, the AND groups from the
      // search terms, and then ORDER BY with OFFSET and FETCH.
      Log.TraceEntry(start, count, orderBy, reverse, search, transaction);

      IDataHelper dataHelper = DbHelper.DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;

      // Rows are added in the page's sort order.
      var jobList = new List<JobbCargo>();

      //Velger bort den raden som inneholder summer for jobben

      string sql = @"SELECT jobb_nr,pfelt1_nr,pfelt2_nr,pfelt3_nr,pfelt4_nr,pfelt5_nr,jobb_navn,jobb_startet,jobb_sluttet,jobb_kort_utskrevet,avsluttet,godkjent,overfort,jobb_budsjett,jobb_ferdig,jobb_plan_start,jobb_plan_slutt,responsible_employee_id,jobb_status,jobb_prod_antall,jobb_antall FROM jobb";

      //when using OFFSET {x} ROWS FETCH NEXT {y} ROWS ONLY, must also use ORDER BY
      string prefixSql = "WHERE jobb_nr > 0";

      try
      {
        // Search parameters are added first and the paging parameters after them. Every name is
        // distinct, so the order does not affect the placeholders.
        List<IDataParameter> parameterList = new List<IDataParameter>();

        // search part of the query
        string searchPart = GetNextJobsSearchPart(search, ref parameterList);

        parameterList.Add(DbHelper.DataHelper.GetParameter("start", start));
        parameterList.Add(DbHelper.DataHelper.GetParameter("count", count));

        // orderBy 'Nr' sorts by number, and any other value, null included, sorts by name.
        // Example: start 40, count 20, reverse false gives rows 41 to 60 of the name-sorted
        // result.
        string orderAndPagination =
          "ORDER BY " + (orderBy == "Nr" ? "jobb_nr" : "jobb_navn") + " " + (reverse ? "DESC" : "ASC") + " " +
          "OFFSET " + DataHelper.GetParameterName("start") + " ROWS " +
          "FETCH NEXT " + DataHelper.GetParameterName("count") + " ROWS ONLY";

        // The parts are joined with spaces. An empty search part leaves only a double space, which
        // SQL ignores.
        string fullSql = sql + " " + prefixSql + " " + searchPart + " " + orderAndPagination;
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    fullSql, parameterList.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, fullSql, parameterList.ToArray());

        // The same column set as ListAllJobs, so the same JobbReader mapping applies.
        JobbReader readerHelper = new JobbReader(dataReader);

        while (dataReader.Read())
        {
          var job = new JobbCargo(readerHelper.Nr, readerHelper.Navn, readerHelper.Pfelt1, readerHelper.Pfelt2, readerHelper.Pfelt3, readerHelper.Pfelt4,
                                  readerHelper.Pfelt5,
                                  readerHelper.Startet, readerHelper.Sluttet, readerHelper.KortUtskrevet, readerHelper.Avsluttet, readerHelper.Godkjent, readerHelper.Overfort,
                                  readerHelper.Budsjett, readerHelper.Ferdig, readerHelper.PlanStart, readerHelper.PlanSlutt, readerHelper.ResponsibleEmployeeId,
                                  readerHelper.Status, readerHelper.ProdAntall, readerHelper.Antall);
          jobList.Add(job);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Klarte ikke liste jobber. Feilmelding:" + e.Message);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      RelationCargoList<JobbCargo> list = new RelationCargoList<JobbCargo>(jobList);
      Log.TraceExit(list);
      return list;
    }

    /// <summary>
    /// Henter alle jobber der navn matcher søk eller en av pfeltene matcher.
    /// Søk sjekker om navnet til jobben inneholder tekst søkt på.
    /// </summary>
    /// <param name="searchString">søkestreng</param>
    /// <param name="jobNavnSearch">Søk i jobbens navn?</param>
    /// <param name="jobNrSearch">Søk i jobbens nr?</param>
    /// <param name="pfelt1NavnSearch">Søk i pfelt1's navn?</param>
    /// <param name="pfelt1NrSearch">Søk i pfelt1's nr?</param>
    /// <param name="pfelt2NavnSearch">Søk i pfelt2's navn?</param>
    /// <param name="pfelt2NrSearch">Søk i pfelt2's nr?</param>
    /// <param name="pfelt3NavnSearch">Søk i pfelt3's navn?</param>
    /// <param name="pfelt3NrSearch">Søk i pfelt3's nr?</param>
    /// <param name="pfelt4NavnSearch">Søk i pfelt4's navn?</param>
    /// <param name="pfelt4NrSearch">Søk i pfelt4's nr?</param>
    /// <param name="pfelt5NavnSearch">Søk i pfelt5's navn?</param>
    /// <param name="pfelt5NrSearch">Søk i pfelt5's nr?</param>
    /// <param name="excludeFinished">Vise jobber som er ferdig?</param>
    /// <param name="friTekstList">Filtrering på pfeltnumre, kommaseparert per pfelttype.</param>
    /// <param name="hideInactivePfields">Skal inaktive pfelter vises?</param>
    /// <param name="transaction">Transaksjon</param>
    /// <param name="fullTextSearchEnabled">Søk med fulltext-index</param>
    [Log]
    public List<JobbCargo> GetFilteredJobsList(string[] searchString, bool jobNavnSearch, bool jobNrSearch,
      bool pfelt1NavnSearch, bool pfelt1NrSearch, bool pfelt2NavnSearch, bool pfelt2NrSearch, bool pfelt3NavnSearch, bool pfelt3NrSearch,
      bool pfelt4NavnSearch, bool pfelt4NrSearch, bool pfelt5NavnSearch, bool pfelt5NrSearch, bool excludeFinished,
      StringIdOgStringListe friTekstList, bool hideInactivePfields,
      ITransactionHelper transaction, bool fullTextSearchEnabled = false)
    {
      // Returns at most 30 jobs that match every search term in the chosen fields, pass the pfield
      // filters in friTekstList and the finished-status limit, and, when asked, have no inactive
      // pfields. The template holds three markers: {0} for the FROM source, {jobsExclusionQuery}
      // for CROSS APPLY rows and {1} for extra WHERE conditions.
      IDataHelper dataHelper = DbHelper.DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;

      // Filled from the reader and copied into a fresh list on return.
      var jobbCargoList = new List<JobbCargo>();

      //Velger bort den raden som inneholder summer for jobben
      #region SQLSTRING

      string sql = @"SELECT TOP 30 jobb_nr,jobb.pfelt1_nr,jobb.pfelt2_nr,jobb.pfelt3_nr,jobb.pfelt4_nr,jobb.pfelt5_nr,jobb_navn,
                                jobb_startet,jobb_sluttet,jobb_kort_utskrevet,jobb.avsluttet,jobb.godkjent,jobb.overfort,jobb_budsjett,
                                jobb_ferdig,jobb_plan_start,jobb_plan_slutt,responsible_employee_id,jobb_status,jobb_prod_antall,jobb_antall
                                FROM {0}
                                {jobsExclusionQuery}
                                WHERE jobb.jobb_nr>0 {1}";

      try
      {
        // Markers are filled by StringBuilder.Replace, not string.Format, so braces matter only to
        // those Replace calls. Search text always goes into parameters and never into this text.
        StringBuilder selectJobsSql = new StringBuilder(sql);

        // firstFromPartOfSql holds either the full-text UNION source or the LEFT OUTER JOINs.
        // secondFromPartOfSql holds the WHERE additions for {1}.
        StringBuilder firstFromPartOfSql = new StringBuilder();
        StringBuilder secondFromPartOfSql = new StringBuilder();

        WtSystemCargo[] pfieldLevels;
        WtSystemCargo rotPfield;

        // Configuration for the pfield levels is read through a new GrunndataSqlDb in the same
        // transaction.
        Calmeria.DataAccess.Grunndata.GrunndataSqlDb grunndataDB = new Calmeria.DataAccess.Grunndata.GrunndataSqlDb();

        // The union branches must select exactly these columns, in the order the outer SELECT and
        // JobbReader expect.
        string columnNames = "jobb_nr,jobb.pfelt1_nr,jobb.pfelt2_nr,jobb.pfelt3_nr,jobb.pfelt4_nr,jobb.pfelt5_nr,jobb_navn,jobb_startet,jobb_sluttet,jobb_kort_utskrevet,jobb.avsluttet,jobb.godkjent,jobb.overfort,jobb_budsjett,jobb_ferdig,jobb_plan_start,jobb_plan_slutt,responsible_employee_id,jobb_status,jobb_prod_antall,jobb_antall";

        // One configuration entry for each pfield level, read in order 1 to 5. An entry that is
        // null or has an empty Value is skipped by the join, union and exclusion steps. Key is
        // later used as that level's column prefix.
        pfieldLevels = new WtSystemCargo[] { grunndataDB.GetWtSystemValue(wtSystemNokkelEnum.pfelt1, transaction), grunndataDB.GetWtSystemValue(wtSystemNokkelEnum.pfelt2, transaction), grunndataDB.GetWtSystemValue(wtSystemNokkelEnum.pfelt3, transaction), grunndataDB.GetWtSystemValue(wtSystemNokkelEnum.pfelt4, transaction), grunndataDB.GetWtSystemValue(wtSystemNokkelEnum.pfelt5, transaction) };
        // nameArr and nummberArr line up with pfieldLevels by index, so entry 0 belongs to level
        // 1.
        bool[] nameArr = new bool[] { pfelt1NavnSearch, pfelt2NavnSearch, pfelt3NavnSearch, pfelt4NavnSearch, pfelt5NavnSearch };
        bool[] nummberArr = new bool[] { pfelt1NrSearch, pfelt2NrSearch, pfelt3NrSearch, pfelt4NrSearch, pfelt5NrSearch };

        var parameters = new List<IDataParameter>();

        // Tracks whether the UNION has begun: the first branch starts with SELECT and later
        // branches with UNION SELECT.
        bool firstJob = true;
        if (fullTextSearchEnabled)
        {
          // Full-text mode: the source becomes a derived table aliased jobb, built from a UNION of
          // SELECTs, so every later jobb reference points at the union result. Each term only adds
          // branches, so terms combine as OR, and UNION drops duplicate rows.
          selectJobsSql.Replace("{0}", "({0}) jobb");

          for (int i = 0; i < searchString.Length; i++)
          {
            var innerString = searchString[i].ToUpper();

            if (jobNavnSearch)
            {
              var select = firstJob ? "SELECT" : "UNION SELECT";
              // The term is wrapped in double quotes, so CONTAINS treats it as a single phrase.
              // Each term gets its own parameter, sUpper_i.
              parameters.Add(DataHelper.GetParameter(String.Format("sUpper_{0}", i), "\"" + innerString + "\""));
              firstFromPartOfSql.Append(select + " " + columnNames +
                " FROM trc.jobb WHERE CONTAINS(jobb_navn, " +
                DataHelper.GetParameterName(String.Format("sUpper_{0}", i)) + ")");
              firstJob = false;
            }

            if (jobNrSearch)
            {
              // Only an all-digit term is tried against the job number. A term containing '*'
              // fails this test, so the pattern used here holds no wildcard.
              if (innerString.All(Char.IsDigit))
              {
                var select = firstJob ? "SELECT" : "UNION SELECT";
                parameters.Add(DataHelper.GetParameter(String.Format("jobNr_{0}", i), innerString.Replace('*', '%') ?? ""));
                firstFromPartOfSql.Append(" " + select + " " + columnNames + " FROM trc.jobb " +
                  "WHERE jobb_nr LIKE " + DataHelper.GetParameterName(String.Format("jobNr_{0}", i)));
                firstJob = false;
              }
            }

            for (int j = 0; j < pfieldLevels.Length; j++)
            {
              rotPfield = pfieldLevels[j];
              // Levels without configuration are skipped. For the others, name and number branches
              // are added when their flags are set, with parameters named navn_i_j and nr_i_j so
              // that terms and levels never collide.
              if (rotPfield != null && !(String.IsNullOrEmpty(rotPfield.Value)))
              {
                if (nameArr[j] && pfieldLevels[j] != null)
                {
                  parameters.Add(DataHelper.GetParameter(String.Format("navn_{0}_{1}", i, j), "\"" + innerString + "\""));
                  // The level passed on is j + 1, because table and column names count levels from
                  // 1.
                  firstFromPartOfSql.Append(GetUnionTextForFilteringJobs(j + 1, "navn", String.Format("navn_{0}_{1}", i, j), columnNames, firstJob));
                  firstJob = false;
                }

                if (nummberArr[j] && pfieldLevels[j] != null)
                {
                  parameters.Add(DataHelper.GetParameter(String.Format("nr_{0}_{1}", i, j), "\"" + innerString + "\""));
                  firstFromPartOfSql.Append(GetUnionTextForFilteringJobs(j + 1, "nr", String.Format("nr_{0}_{1}", i, j), columnNames, firstJob));
                  firstJob = false;
                }
              }
            }
          }
          // No enabled search fits any term: the union is then empty and matches no job.
          if (firstJob)
            firstFromPartOfSql.Append("SELECT " + columnNames + " FROM trc.jobb WHERE 1=0");
          // The outer {0} is replaced once the union text is complete; the earlier Replace put a
          // fresh {0} inside the parentheses for this step.
          selectJobsSql.Replace("{0}", firstFromPartOfSql.ToString());
        }
        else
        {
          // LIKE mode: the source is the jobb table followed by any joins. {0} is reinserted right
          // after 'jobb' so the join text lands there.
          selectJobsSql.Replace("{0}", "jobb{0}");
          for (int i = 0; i < pfieldLevels.Length; i++)
          {
            rotPfield = pfieldLevels[i];
            // A pfield table is joined only when its level is configured and its names are
            // searched, because only name conditions read pfeltN_navn.
            if (rotPfield != null && !(String.IsNullOrEmpty(rotPfield.Value)) && nameArr[i])
            {
              // only do outer joins if necessary...
              firstFromPartOfSql.Append($" LEFT OUTER JOIN pfelt{i + 1} ON pfelt{i + 1}.pfelt{i + 1}_nr = jobb.pfelt{i + 1}_nr");
            }
          }

          // With no joins, the marker disappears and the source is just jobb.
          selectJobsSql.Replace("{0}", firstFromPartOfSql.ToString());

          // Each term adds an ' AND (...)' group, so every term must match. Inside a group, the
          // enabled field tests are joined by OR.
          for (int i = 0; i < searchString.Length; i++)
          {
            var searchValue = searchString[i];
            var conditions = new List<string>();
            var searchValueUpper = searchValue.ToUpper();
            secondFromPartOfSql.Append(" AND (");

            if (jobNavnSearch)
            {
              // The pattern is upper-cased, stars become '%' and a '%' is appended. So 'ab*1'
              // becomes 'AB%1%', which matches names that start with AB and contain a later 1.
              parameters.Add(DataHelper.GetParameter(String.Format("jobb_navn_{0}", i), (searchValueUpper.Replace('*', '%') + "%")));
              conditions.Add(" UPPER(jobb_navn) LIKE " + DataHelper.GetParameterName(String.Format("jobb_navn_{0}", i)) + " ");
            }

            if (jobNrSearch)
            {
                        // The job number is tested only for terms made of digits and stars.
                        // Example: '12*' becomes '12%'.
                        if (searchValueUpper.All(c => Char.IsDigit(c) || c == '*'))
              {
                parameters.Add(DataHelper.GetParameter(String.Format("jobb_nr1_{0}", i), (searchValueUpper.Replace('*', '%') + "%")));
                conditions.Add(" jobb_nr LIKE " + DataHelper.GetParameterName(String.Format("jobb_nr1_{0}", i)) + " ");
              }
            }

            for (int j = 0; j < nameArr.Length; j++)
            {
              // Name conditions read pfeltN_navn from the tables joined above.
              if (nameArr[j] && pfieldLevels[j] != null)
              {
                parameters.Add(DataHelper.GetParameter(String.Format("pfelt_{0}_{1}_navn", i, j + 1), (searchValueUpper.Replace('*', '%') + "%")));
                conditions.Add($" UPPER(pfelt{j + 1}_navn) LIKE {DataHelper.GetParameterName(String.Format("pfelt_{0}_{1}_navn", i, j + 1))} ");
              }
            }

            for (int j = 0; j < nummberArr.Length; j++)
            {
              if (nummberArr[j] && pfieldLevels[j] != null)
              {
                parameters.Add(DataHelper.GetParameter(String.Format("pfelt_{0}_{1}_nr", i, j + 1), (searchValueUpper.Replace('*', '%') + "%")));
                // Pfield numbers are matched on the jobb column itself, so number searches need no
                // join.
                conditions.Add($" UPPER(jobb.pfelt{j + 1}_nr) LIKE {DataHelper.GetParameterName(String.Format("pfelt_{0}_{1}_nr", i, j + 1))} ");
              }
            }

            // A term with no enabled condition gives ' AND ( 1=0 )', and the whole query then
            // returns no rows.
            secondFromPartOfSql.Append(conditions.Count > 0 ? String.Join("OR", conditions) : " 1=0 ");
            secondFromPartOfSql.Append(")");
          }
        }

        // lastOneAnd is false only when the text ends in AND, which none of the code above
        // produces, so the first pfield filter gets its own AND.
        bool lastOneAnd = !(secondFromPartOfSql.ToString().ToUpper().EndsWith("AND"));

        // The bound is the number of non-null level entries. pfieldLevels, nummberArr and the
        // filter key are all read at the same position i.
        for (int i = 0; i < pfieldLevels.Where(x => x != null).ToList().Count; i++)
        {
          string key = pfieldLevels[i].Key;
          bool pfieldSearch = friTekstList.ContainsKey(key);

          // Levels with neither a number search nor a filter entry are skipped. A number search
          // alone adds nothing here either, because the block below needs a filter entry.
          if (!nummberArr[i] && !pfieldSearch)
            continue;

          //friTektListen kan h'ndtere flere id'er med komma separert
          if (friTekstList.ContainsKey(key) && !friTekstList[key].Equals("*"))
          {
            if (lastOneAnd)
              secondFromPartOfSql.Append(" AND ");
            // The group always admits jobs with no value at this level and then ORs one test for
            // each id. Example for key K and '5,6*': (jobb.K_nr IS NULL OR jobb.K_nr = (param) OR
            // jobb.K_nr LIKE (param) ), with '6*' sent as '6%'. A value of exactly '*' skips the
            // filter.
            secondFromPartOfSql.Append($" (jobb.{key}_nr IS NULL OR ");
            string[] idList = friTekstList[key].Split(',');
            bool orRequired = false;
            for (var j = 0; j < idList.Length; j++)
            {
              string id = idList[j];
              if (orRequired)
                secondFromPartOfSql.Append(" OR ");
              if (id.Contains("*"))
              {
                // Parameter names combine key, level index and id index, so they cannot repeat
                // across levels or ids.
                parameters.Add(DataHelper.GetParameter($"{key}_nr_{i}_{j}", id.Replace('*', '%')));
                secondFromPartOfSql.Append("jobb."+key + "_nr LIKE " + DataHelper.GetParameterName($"{key}_nr_{i}_{j}"));
              }
              else
              {
                parameters.Add(DataHelper.GetParameter($"{key}_nr_{i}_{j}", id));
                secondFromPartOfSql.Append("jobb."+key + "_nr = " + DataHelper.GetParameterName($"{key}_nr_{i}_{j}") + " ");
              }
              orRequired = true;
            }

            secondFromPartOfSql.Append(" ) ");
            // Every later filter group is preceded by AND.
            lastOneAnd = true;
            continue;
          }
        }

        // The Ferdig value is written into the SQL as a number, so only jobs with a status below
        // it remain.
        if (excludeFinished)
          secondFromPartOfSql.Append(" AND jobb_status < " + ((int)JobbStatusEnum.Ferdig).ToString());

        // {1} is filled before the exclusion marker. Each marker must still be in the text when
        // its Replace runs.
        selectJobsSql.Replace("{1}", secondFromPartOfSql.ToString());

        // Only filled when hideInactivePfields is set. The applies then keep jobs whose
        // configured pfields are marked active or empty.
        var jobsExclusionQuery = GetExclusionQueryForJobsContainingInactivePfields(hideInactivePfields, pfieldLevels);
        // An empty string here simply removes the marker.
        selectJobsSql.Replace("{jobsExclusionQuery}", jobsExclusionQuery);

        var localSql = selectJobsSql.ToString();

        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    localSql, parameters.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, localSql,
                     parameters.ToArray());

        // Same column set as the other JobbCargo queries, so the same reader mapping applies.
        JobbReader readerHelper = new JobbReader(dataReader);

        while (dataReader.Read())
        {
          var job = new JobbCargo(readerHelper.Nr, readerHelper.Navn, readerHelper.Pfelt1, readerHelper.Pfelt2, readerHelper.Pfelt3, readerHelper.Pfelt4,
                                  readerHelper.Pfelt5,
                                  readerHelper.Startet, readerHelper.Sluttet, readerHelper.KortUtskrevet, readerHelper.Avsluttet, readerHelper.Godkjent, readerHelper.Overfort,
                                  readerHelper.Budsjett, readerHelper.Ferdig, readerHelper.PlanStart, readerHelper.PlanSlutt, readerHelper.ResponsibleEmployeeId,
                                  readerHelper.Status, readerHelper.ProdAntall, readerHelper.Antall);

          jobbCargoList.Add(job);
        }
      }
      catch
      {
        // The bare rethrow passes every exception to the caller unchanged, after finally has
        // closed the reader.
        throw;
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      // A new list is built from the collected rows and handed to the caller.
      return new List<JobbCargo>(jobbCargoList);
      #endregion
    }

    /// <summary>
    /// <para>Henter ut eksklusjonsspørringen som trengs for å filtrere vekk jobber som har inaktive pfelter</para>
    /// </summary>
    /// <param name="hideInactivePfields">Skal inaktive datafelt vises i søkeresultatet?</param>
    /// <param name="pfieldLevels">Nødvendig informasjon om datafeltene for å plukke ut de som trengs i inkluderingsspørringen</param>
    /// <returns>Eksklusjonsspørring som en string</returns>
    private string GetExclusionQueryForJobsContainingInactivePfields(bool hideInactivePfields, WtSystemCargo[] pfieldLevels)
    {
      // Returns no text when inactive pfields may be shown, so the marker in the main query just
      // disappears.
      if (!hideInactivePfields)
        return "";

      var exclusionQuery = new StringBuilder();
      for (int i = 0; i < pfieldLevels.Length; i++)
      {
        // Levels whose entry is null or has an empty Value get no APPLY, so jobs are not checked
        // at those levels.
        WtSystemCargo rotPfield = pfieldLevels[i];
        if (rotPfield != null && !(String.IsNullOrEmpty(rotPfield.Value)))
        {
          var level = i + 1;
          // The alias level_N keeps each APPLY distinct when several levels are added.
          var pfeltAlias = $"level_{level}";
          // One row per job, so a job without a value at the level is kept once and not once per
          // pfelt row.
          var joinExpression = $"CROSS APPLY (SELECT 1 AS kept WHERE jobb.pfelt{level}_nr IS NULL OR EXISTS (SELECT 1 FROM pfelt{level} p{level} " +
                               $"WHERE p{level}.pfelt{level}_nr = jobb.pfelt{level}_nr AND p{level}.aktivt = 1)) {pfeltAlias}";

          // Example for level 2: CROSS APPLY (SELECT 1 AS kept WHERE jobb.pfelt2_nr IS NULL OR
          // EXISTS (... p2.aktivt = 1)) level_2. When the inner SELECT yields no row, the job
          // drops out, so a job whose level 2 pfield is inactive or missing from pfelt2 is
          // excluded.
          exclusionQuery.AppendLine(joinExpression);
        }
      }

      return exclusionQuery.ToString();
    }

    /// <summary>
    /// <para>
    /// Bygger opp en union-spørring som henter de riktige jobbene basert på hvilke(t) datafelt man søker på.
    /// </para>
    /// <para>Søkejobb.1</para>
    /// <para>Søker i jobbnavnet i alle datafelt, så lenge søkeordet man skriver passer med datafelttypen det søkes på.
    /// Bruker fulltekst-indeksen som er satt opp på MSSQL</para>
    /// <para>Jobbens jobbNr kan også brukes som datafelt i søket.</para>
    /// </summary>
    /// <param name="level">Datafeltets orinterern</param>
    /// <param name="columnToCheck">kolonnen det søkes i</param>
    /// <param name="paramName"></param>
    /// <param name="columnNames"></param>
    /// <param name="isFirstSelectStatement">Om det er unionen er den første delen av spørringen</param>
    /// <returns></returns>
    private string GetUnionTextForFilteringJobs(int level, string columnToCheck, string paramName, string columnNames, bool isFirstSelectStatement)
    {
      string unionText = isFirstSelectStatement ? "SELECT" : "UNION SELECT";
      // Number searches run CONTAINS on the jobb table's pfeltN_nr column, and name searches on
      // the pfeltN table's pfeltN_navn. Either way, the inner SELECT returns the matching pfield
      // numbers.
      string innerColumnName = columnToCheck.Equals("nr") ? "jobb" : "pfelt" + level;
      string whereCondition = string.Format($"CONTAINS(pfelt{level}_{columnToCheck}, {DataHelper.GetParameterName(paramName)})");
      // Example for level 2, 'navn', when it is not the first branch: ' UNION SELECT <columns>
      // FROM trc.jobb WHERE pfelt2_nr IN (SELECT pfelt2_nr FROM trc.pfelt2 WHERE
      // CONTAINS(pfelt2_navn, (param)))'.
      string fromClause = $" {unionText} {columnNames} FROM trc.jobb " +
        $"WHERE pfelt{level}_nr IN (SELECT pfelt{level}_nr FROM trc.{innerColumnName} WHERE {whereCondition})";
      return fromClause;
    }

    /// <summary>
    /// Lister alle jobbenes og deres Nr og navn
    /// </summary>
    /// <returns>Liste med alle jobbenes Nr og navn</returns>
    public List<JobNrAndName> ListAllJobNumbersAndNames(ITransactionHelper transaction)
    {
      // Unlike the other list methods, this one applies no jobb_nr > 0 filter, so every row in
      // jobb is returned, including any numbered 0.
      Log.TraceEntry(transaction);

      var jobList = new List<JobNrAndName>();
      IDataReader dataReader = null;
      IDataHelper dataHelper = DbHelper.DataHelper.GetDataHelperObject();

      //Start of SQL statement
      string sql = @"SELECT jobb_nr, jobb_navn FROM jobb";

      try
      {
        string localSql = sql;

        // The query takes no parameters, so the overloads without a parameter array are used.
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, localSql) : dataHelper.ExecuteReader(transaction, CommandType.Text, localSql);

        JobbListeReader readerHelper = new JobbListeReader(dataReader);

        while (dataReader.Read())
        {
          // Each row becomes one JobNrAndName in the order the database returns it.
          jobList.Add(new JobNrAndName(readerHelper.JobbNr, readerHelper.JobbNavn));
        }
      }
      catch (DbException ex)
      {
        // Only DbException is logged before the rethrow; other exceptions propagate without the
        // log entry.
        Log.TraceCatch("Failed to list all job numbers and names", ex);
        throw;
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }

      Log.TraceExit(jobList);
      return jobList;
    }

    /// <summary>
    /// Henter en liste av alle jobber
    /// </summary>
    /// <returns></returns>
    public LongIdOgStrengListe ListJobber(ITransactionHelper transaction, bool excludeFinished = false)
    {
      // Returns number and name for every job above 0, optionally leaving out jobs at or above the
      // Ferdig status.
      Log.TraceEntry(transaction, excludeFinished);
      LongIdOgStrengListe jobbList = new LongIdOgStrengListe();
      IDataReader dataReader = null;
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      try
      {
        //Start of SQL statement
        string sql = "SELECT jobb_nr,jobb_navn FROM jobb WHERE jobb_nr > 0";

        if (excludeFinished)
          sql += " AND jobb_status < " + ((int)JobbStatusEnum.Ferdig).ToString();

        if (transaction == null)
        {
          dataReader = dataHelper.ExecuteReader(CommandType.Text,
                    sql);
        }
        else
        {
          dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
        }


        // Rows are added as id and name pairs with no defined order.
        JobbListeReader readerHelper = new JobbListeReader(dataReader);
        while (dataReader.Read())
        {
          jobbList.Add(readerHelper.JobbNr, readerHelper.JobbNavn);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Klarte ikke liste jobber. Feilmelding:" + e.Message);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit(jobbList);
      return jobbList;
    }

    /// <summary>
    /// Henter alle jobber med angitt status
    /// </summary>
    /// <param name="status">jobs status</param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public LongIdOgStrengListe ListJobberPrStatus(JobbStatusEnum status, ITransactionHelper transaction)
    {
      // Lists jobs above 0 whose status equals the given enum value, which is bound as its
      // integer.
      Log.TraceEntry(status, transaction);
      LongIdOgStrengListe jobbList = new LongIdOgStrengListe();
      IDataReader dataReader = null;
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      string sql = "SELECT jobb_nr,jobb_navn " +
        "FROM jobb WHERE jobb_nr > 0 AND jobb_status = " + DataHelper.GetParameterName("status");

      try
      {
        // The enum is cast to int before binding, matching the integer jobb_status column.
        IDataParameter[] parameters = new IDataParameter[] {
        DataHelper.GetParameter("status", (int)status),
        };

        if (transaction == null)
        {
          dataReader = dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters);
        }
        else
        {
          dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
        }

        JobbListeReader readerHelper = new JobbListeReader(dataReader);
        while (dataReader.Read())
        {
          jobbList.Add(readerHelper.JobbNr, readerHelper.JobbNavn);
        }
      }
      catch (DbException e)
      {
        // A database error becomes CouldNotFetchDataException with only its message copied. Any
        // other failure becomes SupportLibrary's SystemException with the cause kept. C# requires
        // the more specific DbException clause to come first.
        throw new CouldNotFetchDataException("Klarte ikke liste jobber med gitt status:" + status.ToString() + ". Feilmelding:" + e.Message);
      }
      catch (Exception e)
      {
        throw new SupportLibrary.Exceptions.SystemException("Klarte ikke liste jobber med gitt status:" + status.ToString(), e);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit(jobbList);
      return jobbList;
    }

    /// <summary>
    /// Henter alle jobber med status større enn eller lik angitt status
    /// </summary>
    /// <param name="status">jobs status</param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public LongIdOgStrengListe ListJobberStorreEllerLik(JobbStatusEnum status, ITransactionHelper transaction)
    {
      // Same as ListJobberPrStatus but uses >=, so a status returns jobs at that status and at
      // every higher one.
      Log.TraceEntry(status, transaction);
      LongIdOgStrengListe jobbList = new LongIdOgStrengListe();
      IDataReader dataReader = null;
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      //Start of SQL statement
      string sql = "SELECT jobb_nr,jobb_navn " +
        "FROM jobb WHERE jobb_nr > 0 AND jobb_status >= " + DataHelper.GetParameterName("status");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
        DataHelper.GetParameter("status", (int)status),
        };

        if (transaction == null)
        {
          dataReader = dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters);
        }
        else
        {
          dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
        }

        JobbListeReader readerHelper = new JobbListeReader(dataReader);
        while (dataReader.Read())
        {
          jobbList.Add(readerHelper.JobbNr, readerHelper.JobbNavn);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Klarte ikke liste jobber med gitt status: større enn" + status.ToString() + ". Feilmelding:" + e.Message);
      }
      catch (Exception e)
      {
        throw new SupportLibrary.Exceptions.SystemException("Klarte ikke liste jobber med gitt status større enn:" + status.ToString(), e);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit(jobbList);
      return jobbList;
    }

    // Sjekking av om jobb er tilknyttet i andre tabeller
    /**********************************/

    /// <summary>
    /// Sjekker om jobben er i StempParResultater (registreringsresultater)
    /// og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobsbnr</param>
    /// <param name="transaction"></param>
    /// <returns>jobbNr i StempParResultater</returns>
    public bool CheckIfJobInStempParResultater(long jobNo, ITransactionHelper transaction)
    {
      // Counts rows in stemp_par_resultater that refer to the job and returns true for any count
      // above 0. Each CheckIfJobIn method below follows this count-and-compare pattern for its own
      // table.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nrOfJobb;
      // The job number is bound as a parameter under the same name that GetParameterName puts into
      // the SQL.
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM stemp_par_resultater WHERE jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        // Convert.ToInt32 turns the COUNT scalar, whatever numeric type the helper returns, into
        // an int.
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nrOfJobb != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben er i StempPar (registreringer)
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobbnr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobbNr i StempPar</returns>
    public bool CheckIfJobInStempPar(long jobNo, ITransactionHelper transaction)
    {

      // Checks stemp_par for rows with this jobb_nr.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nrOfJobb;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM stemp_par WHERE jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nrOfJobb != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben er i DagligeResultater (registreringer)
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobbnr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobbNr i daglig_resultat</returns> 
    public bool CheckIfJobInDagligResultat(long jobNo, ITransactionHelper transaction)
    {
      // Checks daglig_resultat for rows with this jobb_nr.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nrOfJobb;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM daglig_resultat WHERE jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nrOfJobb != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben er i DelerUttak (registreringer)
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobb nr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobNo i deler_uttak</returns>
    public bool CheckIfJobInDelerUttak(long jobNo, ITransactionHelper transaction)
    {
      // Checks deler_uttak for rows with this jobb_nr.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nrOfJobb;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM deler_uttak WHERE jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nrOfJobb != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben er i resultatKorrigering (registreringer)
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobb nr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobNo i resultat_korreksjon</returns>
    public bool CheckIfJobInResultatKorreksjon(long jobNo, ITransactionHelper transaction)
    {
      // Checks resultat_korreksjon for rows with this jobb_nr.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nrOfJobb;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM resultat_korreksjon WHERE jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nrOfJobb != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben er i JobbAnsatt
    ///  og returnerer i så fall true
    /// Returnerer true hvis jobb er i JobbAnsatt
    /// </summary>
    /// <param name="jobNo">jobbeNummer</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobbNr i jobb_ansatt</returns>
    public bool CheckIfJobInJobbAnsatt(long jobNo, ITransactionHelper transaction)
    {
      // Checks jobb_ansatt for any row with this jobb_nr, whatever its meldt_status.
      // GetNrOfEmployeesNotFinishedOnJob counts the same table with a status filter.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nrOfJobb;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM jobb_ansatt WHERE jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nrOfJobb != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben er i AnsattDatoJobb
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobb nr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobbNr i ansatt_dato_jobb</returns>
    public bool CheckIfJobInAnsattDatoJobb(long jobNo, ITransactionHelper transaction)
    {
      // Checks ansatt_dato_jobb for rows with this jobb_nr; GetLastJobbNrForAnsatt reads the same
      // table.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nrOfJobb;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM ansatt_dato_jobb WHERE jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nrOfJobb != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Counts the number of employees on the specified job that have not been finalized.
    /// </summary>
    /// <param name="jobNo">the job number</param>
    /// <param name="transaction">the transaction</param>
    /// <returns>The number of unfinalized employees</returns>
    public int GetNrOfEmployeesNotFinishedOnJob(long jobNo, ITransactionHelper transaction)
    {
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nrOfJobb;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Only jobb_ansatt rows with meldt_status 0 are counted, and the count itself is returned
      // rather than a flag.
      string sql = "SELECT COUNT(*) FROM jobb_ansatt WHERE jobb_nr = " + DataHelper.GetParameterName("jobNo") + " AND meldt_status = 0";

      if (transaction == null)
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nrOfJobb = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      Log.TraceExit(nrOfJobb);
      return nrOfJobb;
    }

    /// <summary>
    /// Henter siste registerte jobb per ansatt fra table ansatt_dato_jobb
    /// </summary>
    /// <param name="ansattNr">ansatt nr</param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public long GetLastJobbNrForAnsatt(long ansattNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(ansattNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      long result;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("ansattNr", ansattNr),
      };

      // The subquery finds the employee's latest date with a job above 0, and the outer query
      // takes the job on that date. Example: rows (day 1, job 5), (day 3, job 0) and (day 2, job
      // 7) give day 2 and job 7.
      string sql = @"SELECT jobb_nr FROM ansatt_dato_jobb as adj
                                WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + @" and
                                dato = (SELECT MAX(dato) from ansatt_dato_jobb where ansatt_nr = adj.ansatt_nr and jobb_nr > 0)
                                and jobb_nr > 0";

      if (transaction == null)
      {
        // As a scalar query it yields a single value even if several jobs share the latest date.
        // If no row matches and the helper returns null, Convert.ToInt64 yields 0.
        result = Convert.ToInt64(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        result = Convert.ToInt64(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben fins i Stemplinger
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobbnr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobbNr i stemplinger</returns>
    public bool CheckIfJobInStemplinger(long jobNo, ITransactionHelper transaction)
    {
      // stemplinger stores the job in stemp_jobb_nr, not jobb_nr.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nr;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM stemplinger WHERE stemp_jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nr != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben fins i Mps
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobbNr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobbNr i mps</returns>
    public bool CheckIfJobInMps(long jobNo, ITransactionHelper transaction)
    {
      // mps stores the job in mps_jobb_nr.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nr;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM mps WHERE mps_jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nr != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben fins i Fravaer
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobbNr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobbNr i fravaer</returns>
    public bool CheckIfJobInFravaer(long jobNo, ITransactionHelper transaction)
    {
      // fravaer stores the job in frav_jobb_nr.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nr;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM fravaer WHERE frav_jobb_nr = " + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nr != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben fins i StemplingerKorreksjon
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobbNr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobbNr i stempling_korreksjon</returns>
    public bool CheckIfJobInStemplingKorreksjon(long jobNo, ITransactionHelper transaction)
    {
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nr;
      // The job number is bound twice under two names because it appears in two places. A match in
      // either gm_stemp_jobb_nr or ny_stemp_jobb_nr makes the result true.
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
          DataHelper.GetParameter("jobNo1", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM stempling_korreksjon WHERE gm_stemp_jobb_nr = " + DataHelper.GetParameterName("jobNo") + " OR ny_stemp_jobb_nr = " + DataHelper.GetParameterName("jobNo1");

      if (transaction == null)
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nr != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om jobben fins i AnsattFordelingsvalgJobb
    /// og returnerer i så fall true
    /// </summary>
    /// <param name="jobNo">jobbNr</param>
    /// <param name="transaction"></param>
    /// <returns>true hvis jobbNr i AnsattFordelingsvalgJobb</returns>
    public bool CheckIfJobInAnsattfordelingsvalgjobb(long jobNo, ITransactionHelper transaction)
    {
      // Checks ansattfordelingsvalgjobb for rows with this jobb_nr.
      Log.TraceEntry(jobNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nr;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("jobNo", jobNo),
      };

      // Using a SQL statement to check if the object is refferenced in some related table
      string sql = "SELECT Count(*) FROM ansattfordelingsvalgjobb WHERE jobb_nr = " + DataHelper.GetParameterName("jobNo") + " ";

      if (transaction == null)
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nr != 0;
      Log.TraceExit(result);
      return result;
    }

    [Log]
    public bool CheckIfJobInShiftTypes(long jobNo, ITransactionHelper transaction)
    {
      // Uses Dapper through DapperHelper. The anonymous object's property jobNo names the
      // parameter, which must match the placeholder from GetParameterName.
      var query = "SELECT COUNT(*) FROM shift_type WHERE job_id=" + DataHelper.GetParameterName("jobNo");
      var parameters = new DynamicParameters(new {jobNo});
      // QuerySingle expects exactly one row, which a COUNT without GROUP BY always returns.
      var count = DapperHelper.QuerySingle<int>(query, parameters, transaction);
      return count != 0;
    }

    public bool CheckIfPfieldNameExist(PfeltTypeEnum type, string pfieldNo, string pfieldName, ITransactionHelper transaction)
    {
      // Checks whether another pfield of the same level already uses the name. The row numbered
      // pfieldNo is excluded, so a pfield keeping its own name does not count as a clash.
      Log.TraceEntry(pfieldNo, pfieldName, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int n;
      // The level table is chosen by string.Format from the enum's integer value, so a value of 2
      // gives pfelt2 with the columns pfelt2_navn and pfelt2_nr.
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("pfieldName", pfieldName),
          DataHelper.GetParameter("pfieldNo", pfieldNo)
      };

      // Using a SQL statement to check if the object already exists
      string sql = string.Format("SELECT Count(*) FROM pfelt{0} WHERE pfelt{0}_navn =" + DataHelper.GetParameterName("pfieldName") + " and pfelt{0}_nr<>" + DataHelper.GetParameterName("pfieldNo"), (int)type);

      if (transaction == null)
      {
        n = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        n = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = n != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Check om et navn finnes i jobb
    /// </summary>
    /// <param name="jobNo">jobbnr</param>
    /// <param name="name">navn på jobben</param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public bool CheckIfJobNameExist(long jobNo, string name, ITransactionHelper transaction)
    {
      // Returns true when a job other than jobNo already has exactly this name. The job's own row
      // is excluded, so saving an unchanged name does not count as a clash.
      Log.TraceEntry(jobNo, name, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nr;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("name", name),
          DataHelper.GetParameter("jobNo", jobNo)
      };

      // Using a SQL statement to check if the object already exists
      string sql = "SELECT Count(*) FROM jobb WHERE jobb_navn =" + DataHelper.GetParameterName("name") + " and jobb_nr<>" + DataHelper.GetParameterName("jobNo");

      if (transaction == null)
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nr != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// sjekke om en pfield er brukt i en jobb
    /// </summary>
    /// <param name="type"></param>
    /// <param name="pfieldNo"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public bool CheckIfPfieldInJob(PfeltTypeEnum type, string pfieldNo, ITransactionHelper transaction)
    {
      // Returns true if any job references the pfield number at the given level. A type value of
      // 4, for example, tests jobb.pfelt4_nr.
      Log.TraceEntry(type, pfieldNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nr;
      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("pfieldNo", pfieldNo)
      };

      // Using a SQL statement to check if the object already exists
      string sql = string.Format("SELECT Count(*) FROM jobb WHERE pfelt{0}_nr=" + DataHelper.GetParameterName("pfieldNo"), (int)type);

      if (transaction == null)
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
      }
      else
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
      }
      bool result = nr != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Sjekker om en annen jobb med samme pfelter finnes
    ///  og returnerer i så fall true
    /// </summary>
    /// <param name="jobNr">Nr på jobben</param>
    /// <returns></returns>
    public bool JobWithSamePFieldsExists(long jobNr, string pfield1, string pfield2, string pfield3, string pfield4, string pfield5, ITransactionHelper transaction)
    {
      // Looks for a different job with the same five pfield values, where an empty value must
      // match a missing one.
      Log.TraceEntry(jobNr, pfield1, pfield2, pfield3, pfield4, pfield5, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int nr;
      var parameters = new List<IDataParameter>
      {
        DataHelper.GetParameter("jobNr", jobNr),
      };

      // Using a SQL statement to check if the object already exists
      string sql = "SELECT Count(*) FROM jobb WHERE jobb_nr <> " + DataHelper.GetParameterName("jobNr");

      var pfieldArray = new string[] { pfield1, pfield2, pfield3, pfield4, pfield5 };
      for (int i = 0; i < pfieldArray.Length; i++)
      {
        string pfield = pfieldArray[i];
        // Example: pfield1 'A' with the rest empty gives jobb_nr <> (param) AND pfelt1_nr =
        // (param) AND pfelt2_nr IS NULL ... AND pfelt5_nr IS NULL. IS NULL is needed because =
        // never matches NULL in SQL.
        if (!string.IsNullOrEmpty(pfield))
        {
          // Parameter names carry the array index, so each level's value has its own placeholder.
          sql += string.Format(" AND pfelt{0}_nr = {1}", i + 1, DataHelper.GetParameterName($"pfieldValue_{i}"));
          parameters.Add(DataHelper.GetParameter($"pfieldValue_{i}", pfield));
        }
        else
        {
          sql += string.Format(" AND pfelt{0}_nr IS NULL", i + 1);
        }
      }

      if (transaction == null)
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters.ToArray()));
      }
      else
      {
        nr = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters.ToArray()));
      }
      bool result = nr != 0;
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Check om datafeltet eksisterer
    /// </summary>
    /// <param name="pFieldNr">datafeltNr</param>
    /// <param name="pFieldType">datafelttypen</param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public bool PFieldExists(string pFieldNr, PfeltTypeEnum pFieldType, ITransactionHelper transaction)
    {
      // Returns true when the level's table holds a row with this number.
      Log.TraceEntry(pFieldNr, pFieldType, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      bool returnValue;

      // The table and column come from the enum's integer, and the number itself is a parameter.
      string sql = string.Format("SELECT COUNT(*) FROM pfelt{0} WHERE pfelt{0}_nr = " + DataHelper.GetParameterName("pFieldNr"), (int)pFieldType);

      IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("pFieldNr", pFieldNr)
      };

      int numberOfPFields = Convert.ToInt32(
        transaction == null
          ? dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, parameters)
          : dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, parameters)
      );

      returnValue = numberOfPFields > 0;

      Log.TraceExit(returnValue);
      return returnValue;
    }

    /// <summary>
    /// Check if pfield automatic creation is allowed
    /// </summary>
    /// <param name="pFieldType">datafelttypen</param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public bool PFieldAutoCreationAllowed(PfeltTypeEnum pFieldType, ITransactionHelper transaction)
    {
      Log.TraceEntry(pFieldType, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      bool returnValue;

      // The parameter value is the setting key itself, 'opprette_pfeltN' with N the level's
      // integer. The query counts wt_system rows with that key whose value is 1.
      IList<IDataParameter> parameters = new List<IDataParameter>
      {
        DataHelper.GetParameter($"opprette_pfelt{(int)pFieldType}", $"opprette_pfelt{(int)pFieldType}")
      };
      string sql = $@"SELECT COUNT(*) FROM wt_system where wt_system_nokkel = {DataHelper.GetParameterName($"opprette_pfelt{(int)pFieldType}")} AND wt_system_verdi=1";

      int autoCreatePFields = Convert.ToInt32(
        transaction == null
          ? dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, parameters.ToArray())
          : dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, parameters.ToArray())
      );

      returnValue = autoCreatePFields > 0;

      Log.TraceExit(returnValue);
      return returnValue;
    }

    /// <summary>
    /// Oppdater jobben
    /// </summary>
    /// <param name="cargo">jobben som skal oppdateres</param>
    public void UpdateJob(JobbCargo cargo, ITransactionHelper transaction)
    {
      // Overwrites every stored column of the job identified by cargo.Nr with the cargo's values.
      Log.TraceEntry(cargo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      int n;
      string sql = "UPDATE jobb SET " +
                   "jobb_navn= " + DataHelper.GetParameterName("Navn") + ", " +
                   "pfelt1_nr=" + DataHelper.GetParameterName("Pfelt1Nr") + ", " +
                   "pfelt2_nr=" + DataHelper.GetParameterName("Pfelt2Nr") + ", " +
                   "pfelt3_nr=" + DataHelper.GetParameterName("Pfelt3Nr") + ", " +
                   "pfelt4_nr=" + DataHelper.GetParameterName("Pfelt4Nr") + "," +
                   "pfelt5_nr=" + DataHelper.GetParameterName("Pfelt5Nr") + ", " +
                   "jobb_startet=" + DataHelper.GetParameterName("Startet") + ", " +
                   "jobb_sluttet=" + DataHelper.GetParameterName("Sluttet") + ", " +
                   "jobb_kort_utskrevet=" + DataHelper.GetParameterName("KortUtskrevet") + ", " +
                   "avsluttet=" + DataHelper.GetParameterName("Avsluttet") + "," +
                   "godkjent=" + DataHelper.GetParameterName("Godkjent") + ", " +
                   "overfort=" + DataHelper.GetParameterName("Overfort") + ", " +
                   "jobb_budsjett=" + DataHelper.GetParameterName("Budsjett") + ", " +
                   "jobb_ferdig=" + DataHelper.GetParameterName("Ferdig") + "," +
                   "jobb_plan_start=" + DataHelper.GetParameterName("PlanStart") + "," +
                   "jobb_plan_slutt=" + DataHelper.GetParameterName("PlanSlutt") + ", " +
                   "responsible_employee_id=" + DataHelper.GetParameterName("ResponsibleEmployeeId") + ", " +
                   "jobb_status=" + DataHelper.GetParameterName("Status") + ", " +
                   "jobb_prod_antall=" + DataHelper.GetParameterName("ProdAntall") + "," +
                   "jobb_antall=" + DataHelper.GetParameterName("Antall") +
                   " WHERE jobb_nr=" + DataHelper.GetParameterName("Nr");

      try
      {
        // Each value passes through the DataHelper converter for its type before binding. Nr is
        // bound last and is used only in the WHERE clause.
        IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(cargo.Navn)),
          DataHelper.GetParameter("Pfelt1Nr", DataHelper.EmptyString2Null(cargo.Pfelt1Nr)),
          DataHelper.GetParameter("Pfelt2Nr", DataHelper.EmptyString2Null(cargo.Pfelt2Nr)),
          DataHelper.GetParameter("Pfelt3Nr", DataHelper.EmptyString2Null(cargo.Pfelt3Nr)),
          DataHelper.GetParameter("Pfelt4Nr", DataHelper.EmptyString2Null(cargo.Pfelt4Nr)),
          DataHelper.GetParameter("Pfelt5Nr", DataHelper.EmptyString2Null(cargo.Pfelt5Nr)),
          DataHelper.GetParameter("Startet", DataHelper.EmptyDateTime2Null(cargo.Startet)),
          DataHelper.GetParameter("Sluttet", DataHelper.EmptyDateTime2Null(cargo.Sluttet)),
          DataHelper.GetParameter("KortUtskrevet", DataHelper.Bool2Int(cargo.KortUtskrevet)),
          DataHelper.GetParameter("Avsluttet", DataHelper.Bool2Int(cargo.Avsluttet)),
          DataHelper.GetParameter("Godkjent", DataHelper.Bool2Int(cargo.Godkjent)),
          DataHelper.GetParameter("Overfort", DataHelper.Bool2Int(cargo.Overfort)),
          DataHelper.GetParameter("Budsjett", DataHelper.DoubleMinToDBNull(cargo.Budsjett)),
          DataHelper.GetParameter("Ferdig", DataHelper.DoubleMinToDBNull(cargo.Ferdig)),
          DataHelper.GetParameter("PlanStart", DataHelper.EmptyDateTime2Null(cargo.PlanStart)),
          DataHelper.GetParameter("PlanSlutt", DataHelper.EmptyDateTime2Null(cargo.PlanSlutt)),
          DataHelper.GetParameter("ResponsibleEmployeeId", DataHelper.NullableInt2Null(cargo.ResponsibleEmployeeId)),
          DataHelper.GetParameter("Status", DataHelper.IntMin2inull(cargo.Status)),
          DataHelper.GetParameter("ProdAntall", DataHelper.IntMin2inull(cargo.ProdAntall)),
          DataHelper.GetParameter("Antall", DataHelper.DoubleMinToDBNull(cargo.Antall)),
          DataHelper.GetParameter("Nr",DataHelper.DecimalMin2dcnull(cargo.Nr)),
        };

        if (transaction == null)
        {
          n = dataHelper.ExecuteNonQuery(CommandType.Text,
                            sql, parameters);
        }
        else
        {
          n = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql,
                           parameters);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotSaveDataException("Klarte ikke å lagre ny jobb.", e);
      }

      // No affected row means no job has this number. That case also raises
      // CouldNotSaveDataException, in this case with no inner exception.
      if (n == 0)
      {
        throw new CouldNotSaveDataException("Klarte ikke å lagre ny jobb.");
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Lagrer angitt jobbliste
    /// </summary>
    /// <param name="jobList">Jobbliste</param>
    /// <returns></returns>
    public void SaveJobList(List<JobbCargo> jobList, ITransactionHelper transaction)
    {
      // Inserts all jobs with one INSERT ... SELECT FROM (VALUES ...) statement. Each job adds 21
      // parameters named after the column and the row index.
      Log.TraceEntry(new { jobList, transaction });
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;

      var valueString = new StringBuilder();
      var parameters = new List<IDataParameter>();
      var prefix = "";
      var rowCounter = 0;
      jobList.ForEach(job =>
      {
        // rowCounter is captured by the lambda and post-incremented, so rows get indices 0, 1, 2
        // in list order.
        var rowNo = rowCounter++;
        // The row's tuple text is the format string, and {0} is the separator slot. The first row
        // gets an empty prefix and each later row a comma, giving (..._0),(..._1).
        valueString.AppendFormat(@"{0}(" +
          DataHelper.GetParameterName($"Nr_{rowNo}") + "," +
          DataHelper.GetParameterName($"Navn_{rowNo}") + "," +
          DataHelper.GetParameterName($"Pfelt1Nr_{rowNo}") + "," +
          DataHelper.GetParameterName($"Pfelt2Nr_{rowNo}") + "," +
          DataHelper.GetParameterName($"Pfelt3Nr_{rowNo}") + "," +
          DataHelper.GetParameterName($"Pfelt4Nr_{rowNo}") + "," +
          DataHelper.GetParameterName($"Pfelt5Nr_{rowNo}") + "," +
          DataHelper.GetParameterName($"Startet_{rowNo}") + "," +
          DataHelper.GetParameterName($"Sluttet_{rowNo}") + "," +
          DataHelper.GetParameterName($"KortUtskrevet_{rowNo}") + "," +
          DataHelper.GetParameterName($"Avsluttet_{rowNo}") + "," +
          DataHelper.GetParameterName($"Godkjent_{rowNo}") + "," +
          DataHelper.GetParameterName($"Overfort_{rowNo}") + "," +
          DataHelper.GetParameterName($"Budsjett_{rowNo}") + "," +
          DataHelper.GetParameterName($"Ferdig_{rowNo}") + "," +
          DataHelper.GetParameterName($"PlanStart_{rowNo}") + "," +
          DataHelper.GetParameterName($"PlanSlutt_{rowNo}") + "," +
          DataHelper.GetParameterName($"ResponsibleEmployeeId_{rowNo}") + "," +
          DataHelper.GetParameterName($"Status_{rowNo}") + "," +
          DataHelper.GetParameterName($"ProdAntall_{rowNo}") + "," +
          DataHelper.GetParameterName($"Antall_{rowNo}") + ")",
            prefix);
        prefix = ",";
        // The parameters for each row use the same names as its placeholders and the same
        // converters as UpdateJob.
        parameters.Add(DataHelper.GetParameter($"Nr_{rowNo}", DataHelper.DecimalMin2dcnull(job.Nr)));
        parameters.Add(DataHelper.GetParameter($"Navn_{rowNo}", DataHelper.EmptyString2Null(job.Navn)));
        parameters.Add(DataHelper.GetParameter($"Pfelt1Nr_{rowNo}", DataHelper.EmptyString2Null(job.Pfelt1Nr)));
        parameters.Add(DataHelper.GetParameter($"Pfelt2Nr_{rowNo}", DataHelper.EmptyString2Null(job.Pfelt2Nr)));
        parameters.Add(DataHelper.GetParameter($"Pfelt3Nr_{rowNo}", DataHelper.EmptyString2Null(job.Pfelt3Nr)));
        parameters.Add(DataHelper.GetParameter($"Pfelt4Nr_{rowNo}", DataHelper.EmptyString2Null(job.Pfelt4Nr)));
        parameters.Add(DataHelper.GetParameter($"Pfelt5Nr_{rowNo}", DataHelper.EmptyString2Null(job.Pfelt5Nr)));
        parameters.Add(DataHelper.GetParameter($"Startet_{rowNo}", DataHelper.EmptyDateTime2Null(job.Startet)));
        parameters.Add(DataHelper.GetParameter($"Sluttet_{rowNo}", DataHelper.EmptyDateTime2Null(job.Sluttet)));
        parameters.Add(DataHelper.GetParameter($"KortUtskrevet_{rowNo}", DataHelper.Bool2Int(job.KortUtskrevet)));
        parameters.Add(DataHelper.GetParameter($"Avsluttet_{rowNo}", DataHelper.Bool2Int(job.Avsluttet)));
        parameters.Add(DataHelper.GetParameter($"Godkjent_{rowNo}", DataHelper.Bool2Int(job.Godkjent)));
        parameters.Add(DataHelper.GetParameter($"Overfort_{rowNo}", DataHelper.Bool2Int(job.Overfort)));
        parameters.Add(DataHelper.GetParameter($"Budsjett_{rowNo}", DataHelper.DoubleMinToDBNull(job.Budsjett)));
        parameters.Add(DataHelper.GetParameter($"Ferdig_{rowNo}", DataHelper.DoubleMinToDBNull(job.Ferdig)));
        parameters.Add(DataHelper.GetParameter($"PlanStart_{rowNo}", DataHelper.EmptyDateTime2Null(job.PlanStart)));
        parameters.Add(DataHelper.GetParameter($"PlanSlutt_{rowNo}", DataHelper.EmptyDateTime2Null(job.PlanSlutt)));
        parameters.Add(DataHelper.GetParameter($"ResponsibleEmployeeId_{rowNo}", DataHelper.NullableInt2Null(job.ResponsibleEmployeeId)));
        parameters.Add(DataHelper.GetParameter($"Status_{rowNo}", DataHelper.IntMin2inull(job.Status)));
        parameters.Add(DataHelper.GetParameter($"ProdAntall_{rowNo}", DataHelper.IntMin2inull(job.ProdAntall)));
        parameters.Add(DataHelper.GetParameter($"Antall_{rowNo}", DataHelper.DoubleMinToDBNull(job.Antall)));
      });

      // The derived table SUB names its columns like the target, and INSERT maps them by position
      // onto the column list.
      string sql = string.Format("INSERT INTO jobb (jobb_nr, jobb_navn, pfelt1_nr, pfelt2_nr, pfelt3_nr, pfelt4_nr, pfelt5_nr, jobb_startet, jobb_sluttet, jobb_kort_utskrevet, avsluttet, godkjent, overfort, jobb_budsjett, jobb_ferdig, jobb_plan_start, jobb_plan_slutt, responsible_employee_id, jobb_status, jobb_prod_antall, jobb_antall) " +
                                 "SELECT * FROM (VALUES {0}) SUB (jobb_nr, jobb_navn, pfelt1_nr, pfelt2_nr, pfelt3_nr, pfelt4_nr, pfelt5_nr, jobb_startet, jobb_sluttet, jobb_kort_utskrevet, avsluttet, godkjent, overfort, jobb_budsjett, jobb_ferdig, jobb_plan_start, jobb_plan_slutt, responsible_employee_id, jobb_status, jobb_prod_antall, jobb_antall)", valueString);
      try
      {
        // The insert runs through ExecuteReader; no rows are read and the reader is only closed.
        // Errors are not wrapped.
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql,
                    parameters.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }


    #region "  "

    /// <summary>
    /// Henter alle jobber som matcher alle parameterene
    /// </summary>
    /// <param name="navn">Navn på jobben</param>
    /// <param name="pfelt1Navn">Navn på pfelt1</param>
    /// <param name="pfelt2Navn">Navn på pfelt2</param>
    /// <param name="pfelt3Navn">Navn på pfelt3</param>
    /// <param name="pfelt4Navn">Navn på pfelt4</param>
    /// <param name="pfelt5Navn">Navn på pfelt5</param>
    /// <param name="pFieldNrList">Liste med alle angitte pfield-nr</param>
    /// <param name="transaction"></param>
    /// <returns>Liste med alle jobber som matcher alle parameterene</returns>
    public LongIdOgStrengListe ListJobberMedNavnOgPfelter(string navn, string pfelt1Navn, string pfelt2Navn, string pfelt3Navn, string pfelt4Navn, string pfelt5Navn, StringIdOgStringListe pFieldNrList, bool excludeFinished, ITransactionHelper transaction)
    {
      // Lists jobs whose name matches navn and, for each non-empty pfield name argument, whose
      // pfield at that level has a matching name. Optional pfield number filters and a status
      // limit can be added, and the result is sorted by job name.
      Log.TraceEntry(pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, transaction);
      LongIdOgStrengListe jobbList = new LongIdOgStrengListe();
      StringBuilder sql = new StringBuilder("SELECT jobb_nr, jobb_navn FROM jobb");
      IDataReader dataReader = null;
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      List<IDataParameter> parameters = new List<IDataParameter>();

      // The three arrays run in parallel by level: table name, number column and name column.
      string[] pfelt = new string[] { "pfelt1", "pfelt2", "pfelt3", "pfelt4", "pfelt5" };
      string[] pfeltNr = new string[] { "pfelt1_Nr", "pfelt2_Nr", "pfelt3_Nr", "pfelt4_Nr", "pfelt5_Nr" };
      string[] pfeltName = new string[] { "pfelt1_Navn", "pfelt2_Navn", "pfelt3_Navn", "pfelt4_Navn", "pfelt5_Navn" };
      // navn and all five pfield name arguments must be non-null, because ToLower and Replace are
      // called on them. An empty string switches that level off.
      string[] pfeltString = new string[] { pfelt1Navn.ToLower(), pfelt2Navn.ToLower(), pfelt3Navn.ToLower(), pfelt4Navn.ToLower(), pfelt5Navn.ToLower() };

      for (int i = 0; i < pfeltString.Length; i++)
      {
        if (pfeltString[i].Length > 0)
        {
          // Each level in use adds its table to the FROM list as an implicit join, for example
          // 'FROM jobb, pfelt2'. The join condition is added to WHERE further down.
          sql.Append(", " + pfelt[i]);
        }
      }

      sql.Append(" WHERE jobb_nr > 0 AND jobb_navn like " + DataHelper.GetParameterName("jobb_navn"));
      // Stars become '%' but nothing is appended, so 'abc' must match the whole name while 'abc*'
      // matches names that start with abc.
      parameters.Add(DataHelper.GetParameter("jobb_navn", navn.Replace("*", "%")));

      for (int i = 0; i < pfeltString.Length; i++)
      {
        if (pfeltString[i].Length > 0)
        {
          sql.Append(" AND " + pfeltName[i] + " like " + DataHelper.GetParameterName(string.Format("pfeltNavn_{0}", i)));
          // The pfield name pattern is lower-cased and its stars become '%' before binding.
          parameters.Add(DataHelper.GetParameter(string.Format("pfeltNavn_{0}", i), pfeltString[i].Replace("*", "%")));
        }
      }

      for (int i = 0; i < pfeltString.Length; i++)
      {
        if (pfeltString[i].Length > 0)
        {
          // Links jobb to each joined pfield table on that level's number column, for example AND
          // jobb.pfelt2_Nr = pfelt2.pfelt2_Nr.
          sql.Append(" AND jobb." + pfeltNr[i] + " = " + pfelt[i] + "." + pfeltNr[i]);
        }
      }

      if (pFieldNrList != null)
      {
        StringBuilder addPFieldSql = new StringBuilder();
        for (int i = 0; i < pFieldNrList.Count; i++)
        {
          // Entries are read by position with ElementAt. Keys that are not PfeltTypeEnum names are
          // skipped, so only level names reach the SQL text as column prefixes.
          KeyValuePair<string, string> pField = pFieldNrList.ElementAt<KeyValuePair<string, string>>(i);
          string key = pField.Key;
          string val = pField.Value;
          if (!Enum.GetNames(typeof(PfeltTypeEnum)).Contains<string>(pField.Key))
            continue;
          // Any of the comma seperated numbers are okay
          string[] numbers = val.Split(',');
          var numberConditions = new List<string>();
          for (var j = 0; j < numbers.Length; j++)
          {
            var number = numbers[j];
            string placeholder;
            // A lone '*' becomes the literal pattern '%', which matches any non-null value. Any
            // other number is bound as given and compared with LIKE.
            if (number == "*")
            {
              placeholder = "'%'";
            }
            else
            {
              placeholder = DataHelper.GetParameterName($"pfVal_{i}_{j}");
              parameters.Add(DataHelper.GetParameter($"pfVal_{i}_{j}", number));
            }
            numberConditions.Add($"jobb.{key}_nr LIKE {placeholder}");
          }
          // Example for key K and '3,*': AND (jobb.K_nr LIKE (param) OR jobb.K_nr LIKE '%').
          addPFieldSql.Append($" AND ({string.Join(" OR ", numberConditions)})");
        }
        sql.Append(addPFieldSql);
      }

      if (excludeFinished)
        sql.Append(" AND jobb_status < " + ((int)JobbStatusEnum.Ferdig).ToString());

      // Sorting is applied after every filter, on the job name.
      sql.Append(" order by jobb_navn");

      try
      {
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql.ToString(), parameters.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text,
                     sql.ToString(), parameters.ToArray());

        JobbListeReader readerHelper = new JobbListeReader(dataReader);
        while (dataReader.Read())
        {
          jobbList.Add(readerHelper.JobbNr, readerHelper.JobbNavn);
        }
      }
      catch (DbException e)
      {
        // A database error carries all search arguments in its message, and any other error
        // becomes a plain Exception with the same text; both keep the cause.
        throw new CouldNotFetchDataException("Klarte ikke å hente jobber. Navn:" + navn + " Pfelt1:" + pfelt1Navn + " Pfelt2:" + pfelt2Navn + " pfelt3:" + pfelt3Navn + " pfelt4:" + pfelt4Navn + " pfelt5:" + pfelt5Navn, e);
      }
      catch (Exception e)
      {
        throw new Exception("Klarte ikke å hente jobber. Navn:" + navn + " Pfelt1:" + pfelt1Navn + " Pfelt2:" + pfelt2Navn + " pfelt3:" + pfelt3Navn + " pfelt4:" + pfelt4Navn + " pfelt5:" + pfelt5Navn, e);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }

      Log.TraceExit(jobbList);
      return jobbList;
    }

    /// <summary>
    /// Henter alle jobber som matcher pfieldnr eller null etter hva som sendes inn
    /// </summary>
    /// <param name="pfelt1Nr">Nr på pfelt1</param>
    /// <param name="pfelt2Nr">Nr på pfelt2</param>
    /// <param name="pfelt3Nr">Nr på pfelt3</param>
    /// <param name="pfelt4Nr">Nr på pfelt4</param>
    /// <param name="pfelt5Nr">Nr på pfelt5</param>
    /// <param name="checkOnNull">sjekk på null</param>
    /// <param name="transaction"></param>
    /// <returns>Liste med alle jobber matcher mot input</returns>
    public LongIdOgStrengListe ListJobberMedPfelter(string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, string pfelt4Nr, string pfelt5Nr, bool checkOnNull, ITransactionHelper transaction)
    {
      // Lists jobs above 0 whose pfields equal the non-empty arguments. checkOnNull decides
      // whether an empty argument means 'must be empty' or 'any value'.
      Log.TraceEntry(pfelt1Nr, pfelt2Nr, pfelt3Nr, pfelt4Nr, pfelt5Nr, checkOnNull, transaction);
      LongIdOgStrengListe jobbList = new LongIdOgStrengListe();
      StringBuilder sql = new StringBuilder("SELECT jobb_nr, jobb_navn FROM jobb WHERE jobb_nr > 0");
      IDataReader dataReader = null;
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      List<IDataParameter> parameters = new List<IDataParameter>();

      var pfieldNrDict = new List<(string pfieldColumn, string pfieldValue)> {
          ("pfelt1_nr", pfelt1Nr),
          ("pfelt2_nr", pfelt2Nr),
          ("pfelt3_nr", pfelt3Nr),
          ("pfelt4_nr", pfelt4Nr),
          ("pfelt5_nr", pfelt5Nr),
        };

      foreach (var (pfieldColumn, pfieldValue) in pfieldNrDict)
      {
        if (!string.IsNullOrEmpty(pfieldValue))
        {
          // The column name doubles as the parameter name, because each column appears at most
          // once.
          sql.Append(" AND " + pfieldColumn + " = " + DataHelper.GetParameterName(pfieldColumn));
          parameters.Add(DataHelper.GetParameter(pfieldColumn, pfieldValue));
        }
        else
        {
          // Example: pfelt1Nr 'A' with the rest empty and checkOnNull true returns only jobs with
          // pfelt1_nr = 'A' and levels 2 to 5 unset. With checkOnNull false, levels 2 to 5 are
          // ignored.
          if (checkOnNull)
            sql.Append(" AND " + pfieldColumn + " IS NULL");
        }
      }

      string localSql = sql.ToString();

      try
      {
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    localSql, parameters.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text,
                     localSql, parameters.ToArray());
        JobbListeReader readerHelper = new JobbListeReader(dataReader);
        while (dataReader.Read())
        {
          jobbList.Add(readerHelper.JobbNr, readerHelper.JobbNavn);
        }
      }
      catch (Exception)
      {
        // Every failure is replaced by CouldNotFetchDataException naming the five values, without
        // the original exception attached.
        throw new CouldNotFetchDataException($"Failed to get job with following pfield combination: PField1: {pfelt1Nr} PField2: {pfelt2Nr} PField3: {pfelt3Nr} PField4: {pfelt4Nr} PField5: {pfelt5Nr}");
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }

      Log.TraceExit(jobbList);
      return jobbList;
    }

    /// <summary>
    /// Henter angitt jobb
    /// </summary>
    /// <param name="jobbNr">jobbens Nr</param>
    /// <param name="transaction"></param>
    /// <returns>JobbCargo. Mottak kan ikke være null.</returns>
    public JobbCargo HentJobb(long jobbNr, ITransactionHelper transaction)
    {
      // Reads one job by number. A missing job raises DataNotFoundException built from a resource
      // text and the number, so the method does not return null.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      JobbCargo cargo;
      string selectStatement = "select jobb_nr, jobb_navn, pfelt1_nr, pfelt2_nr, pfelt3_nr, pfelt4_nr, pfelt5_nr, jobb_startet, jobb_sluttet,jobb_kort_utskrevet, avsluttet, godkjent, overfort, jobb_budsjett, jobb_ferdig, jobb_plan_start, jobb_plan_slutt, responsible_employee_id, jobb_status, jobb_prod_antall, jobb_antall from jobb where jobb_nr = " + DataHelper.GetParameterName("jobbNr");

      try
      {
        // The number passes through DecimalMin2dcnull before binding, as it does in UpdateJob.
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",DataHelper.DecimalMin2dcnull(jobbNr)),
        };
        if (transaction == null)
        {
          dataReader = dataHelper.ExecuteReader(CommandType.Text,
                    selectStatement, parameters);
        }
        else
        {
          dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, selectStatement, parameters);
        }

        JobbReader readerHelper = new JobbReader(dataReader);
        // Only the first row is read.
        if (dataReader.Read())
        {
          cargo = new JobbCargo(readerHelper.Nr, readerHelper.Navn, readerHelper.Pfelt1, readerHelper.Pfelt2, readerHelper.Pfelt3, readerHelper.Pfelt4,
                                  readerHelper.Pfelt5,
                                  readerHelper.Startet, readerHelper.Sluttet, readerHelper.KortUtskrevet, readerHelper.Avsluttet, readerHelper.Godkjent, readerHelper.Overfort,
                                  readerHelper.Budsjett, readerHelper.Ferdig, readerHelper.PlanStart, readerHelper.PlanSlutt, readerHelper.ResponsibleEmployeeId,
                                  readerHelper.Status, readerHelper.ProdAntall, readerHelper.Antall);
        }
        else
        {
          throw new DataNotFoundException(string.Format("{0} {1}", Resources.WinTid.JobNrNotFound, jobbNr));
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Klarte ikke liste jobber Feilmelding:" + e.Message);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit(cargo);
      return cargo;
    }

    /// <summary>
    /// adds a new pfield
    /// </summary>
    /// <param name="pfield">pfield to add</param>
    /// <param name="transaction"></param>
    public void NewPField(PfeltCargo pfield, ITransactionHelper transaction)
    {
      // Inserts one pfield into its level's table, chosen by the enum's integer, so level 3 gives
      // pfelt3.
      Log.TraceEntry(pfield, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      string sq1 = string.Format("INSERT INTO pfelt{0} (pfelt{0}_nr, pfelt{0}_navn, Aktivt, AktivtFraDato, AktivtTilDato) VALUES (" +
        DataHelper.GetParameterName("Nr") + "," +
        DataHelper.GetParameterName("Navn") + "," +
        DataHelper.GetParameterName("Aktivt") + "," +
        DataHelper.GetParameterName("AktivtFraDato") + "," +
        DataHelper.GetParameterName("AktivtTilDato") + ")", (int)pfield.Type);
      try
      {
        // Aktivt is stored as 1 or 0, and the two date bounds pass through a converter before
        // binding.
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("Nr", pfield.Nr),
                                DataHelper.GetParameter("Navn", pfield.Navn),
                                DataHelper.GetParameter("Aktivt", pfield.Aktivt ? 1 : 0),
                                DataHelper.GetParameter("AktivtFraDato", DataHelper.EmptyNullableDateTime2DbNull(pfield.AktivtFraDato)),
                                DataHelper.GetParameter("AktivtTilDato", DataHelper.EmptyNullableDateTime2DbNull(pfield.AktivtTilDato)),
                              };

        if (transaction == null)
        {
          dataHelper.ExecuteNonQuery(CommandType.Text,
                            sq1, parameters);
        }
        else
        {
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sq1, parameters);
        }
      }
      catch (DbException e)
      {
        // Both database errors and any other errors are wrapped in CouldNotFetchDataException with
        // the cause attached.
        throw new CouldNotFetchDataException("Insert PField Failed ", e);
      }
      catch (Exception e)
      {
        throw new CouldNotFetchDataException("Error while inserting PField record ", e);
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Add a predefined list of pfields to the database
    /// </summary>
    /// <param name="pfieldList">The list of pfields - limited up to 1000 rows to be inserted at the same time</param>
    /// <param name="transaction">The external transaction in progress or null if none</param>
    /// <exception cref="WinTidApplicationException">Passing in more than 1000 entries in the pfieldList will lead
    /// to a failure since we are not allowed to send that many parameters to the database</exception>
    public void AddPfieldList(PfeltTypeEnum pfieldType, List<PfeltCargo> pfieldList, ITransactionHelper transaction)
    {
      // Inserts up to 1000 pfields of one level with one multi-row statement. A longer list is
      // refused before any SQL is built.
      Log.TraceEntry(new { pfieldList, transaction });
      // Each row binds eight parameters, so 1000 rows bind 8000. The message names ChunkBy as a
      // way to split a longer list.
      if (pfieldList.Count > 1000)
      {
        throw new WinTidApplicationException(
          $"AddPfieldList is limited to a maximum of 1000 entries in a single call. Consider using pfieldList.ChunkBy(1000). Number of entries received: {pfieldList.Count}");
      }

      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;

      var valueString = new StringBuilder();
      var parameters = new List<IDataParameter>();
      var prefix = "";
      var rowCounter = 0;
      pfieldList.ForEach(pfield =>
      {
        // Row indices come from a counter captured by the lambda, so parameter names run Nr_0,
        // Nr_1 and so on, with a comma before every row after the first.
        var rowNo = rowCounter++;
        valueString.AppendFormat(@"{0}("
          + DataHelper.GetParameterName($"Nr_{rowNo}") + ", "
          + DataHelper.GetParameterName($"Navn_{rowNo}") + ", "
          + DataHelper.GetParameterName($"Avsluttet_{rowNo}") + ", "
          + DataHelper.GetParameterName($"Godkjent_{rowNo}") + ", "
          + DataHelper.GetParameterName($"Overfort_{rowNo}") + ", "
          + DataHelper.GetParameterName($"Aktivt_{rowNo}") + ", "
          + DataHelper.GetParameterName($"AktivtFraDato_{rowNo}") + ", "
          + DataHelper.GetParameterName($"AktivtTilDato_{rowNo}") + ")",
            prefix);
        prefix = ",";
        parameters.Add(DataHelper.GetParameter($"Nr_{rowNo}", pfield.Nr));
        parameters.Add(DataHelper.GetParameter($"Navn_{rowNo}", pfield.Navn));
        // Avsluttet, Godkjent and Overfort are bound as the cargo holds them, while Aktivt goes
        // through Bool2Int.
        parameters.Add(DataHelper.GetParameter($"Avsluttet_{rowNo}", pfield.Avsluttet));
        parameters.Add(DataHelper.GetParameter($"Godkjent_{rowNo}", pfield.Godkjent));
        parameters.Add(DataHelper.GetParameter($"Overfort_{rowNo}", pfield.Overfort));
        parameters.Add(DataHelper.GetParameter($"Aktivt_{rowNo}", DataHelper.Bool2Int(pfield.Aktivt)));
        parameters.Add(DataHelper.GetParameter($"AktivtFraDato_{rowNo}", DataHelper.EmptyNullableDateTime2DbNull(pfield.AktivtFraDato)));
        parameters.Add(DataHelper.GetParameter($"AktivtTilDato_{rowNo}", DataHelper.EmptyNullableDateTime2DbNull(pfield.AktivtTilDato)));
      });

      // Here the table and column prefix come from the enum's name, not its integer. The derived
      // table's column names are only aliases; INSERT maps values to the target columns by
      // position.
      string sql = $"INSERT INTO {pfieldType.ToString()} ({pfieldType.ToString()}_nr, {pfieldType.ToString()}_navn, avsluttet, godkjent, overfort, aktivt, AktivtFraDato, AktivtTilDato) " +
                   $"SELECT * FROM (VALUES {valueString}) SUB(pfelt1_nr, pfelt1_navn, avsluttet, godkjent, overfort, aktivt, AktivtFraDato, AktivtTilDato)";

      try
      {
        // Errors are not wrapped, and the reader is closed in finally.
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql,
                    parameters.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Update pfield in database
    /// </summary>
    /// <param name="pfield">the pfield to update</param>
    /// <param name="transaction"></param>
    public void UpdatePField(PfeltCargo pfield, ITransactionHelper transaction)
    {
      // Updates the name, active flag and active date range of the pfield with this number in its
      // level's table. The number itself is never changed.
      Log.TraceEntry(pfield, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      string sq1 = string.Format("UPDATE pfelt{0} SET pfelt{0}_navn = " + DataHelper.GetParameterName("Navn") + ", " +
        "Aktivt = " + DataHelper.GetParameterName("Aktivt") + ", " +
        "AktivtFraDato = " + DataHelper.GetParameterName("AktivtFraDato") + ", " +
        "AktivtTilDato = " + DataHelper.GetParameterName("AktivtTilDato") + " WHERE pfelt{0}_nr = " + DataHelper.GetParameterName("Nr"), (int)pfield.Type);
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                              DataHelper.GetParameter("Navn",pfield.Navn),
                              DataHelper.GetParameter("Aktivt",pfield.Aktivt ? 1 : 0),
                              DataHelper.GetParameter("AktivtFraDato", DataHelper.EmptyNullableDateTime2DbNull(pfield.AktivtFraDato)),
                              DataHelper.GetParameter("AktivtTilDato", DataHelper.EmptyNullableDateTime2DbNull(pfield.AktivtTilDato)),
                              DataHelper.GetParameter("Nr",pfield.Nr)
                            };

        if (transaction == null)
        {
          dataHelper.ExecuteNonQuery(CommandType.Text,
                            sq1, parameters);
        }
        else
        {
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text,
                           sq1, parameters);
        }
      }
      catch (Exception e)
      {
        // Any failure is wrapped, and the pfield is added to the message through its ToString.
        throw new CouldNotFetchDataException("Error while updating PField record: " + pfield, e);
      }
      Log.TraceExit();
    }


    /// <summary>
    /// Oppdaterer jobben til å være avsluttet
    /// </summary>
    /// <param name="jobNr">job nr</param>
    /// <param name="status">jobs status</param>
    /// <param name="transaction"></param>
    public void UpdateJobSetJobEnded(long jobNr, int status, ITransactionHelper transaction)
    {
      // Only jobb_status is written, with the raw int given. Unlike FinishJob, no end date and no
      // avsluttet flag are set.
      Log.TraceEntry(jobNr, status, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      string sql = "UPDATE jobb SET jobb_status = " + DataHelper.GetParameterName("status") + " WHERE jobb_nr = " + DataHelper.GetParameterName("jobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("status", status),
                                DataHelper.GetParameter("jobNr", jobNr),
        };
        if (transaction == null)
        {
          dataHelper.ExecuteNonQuery(CommandType.Text,
                            sql, parameters);
        }
        else
        {
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text,
                           sql, parameters);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Update Jobb failed" + e.Message);
      }
      catch (Exception e)
      {
        throw new CouldNotFetchDataException("Error while updating job record: ", e);
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Oppdaterer jobben startdatoen
    /// </summary>
    /// <param name="jobNr">jobnr</param>
    /// <param name="jobStatus">jobb_status</param>
    /// <param name="dateTime">deatoen</param>
    /// <param name="transaction"></param>
    public void UpdateJobStartDateAndJobStatus(long jobNr, int jobStatus, DateTime dateTime, ITransactionHelper transaction)
    {
      Log.TraceEntry(jobNr, jobStatus, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      // Status and start date are written in one UPDATE, with the date passed through
      // DateTime2dbDateTimeFormat.
      string sql = "UPDATE jobb SET jobb_status = " + DataHelper.GetParameterName("jobStatus") + " , " +
                   "jobb_startet = " + DataHelper.GetParameterName("dateTime") + " " +
                   "WHERE jobb_nr = " + DataHelper.GetParameterName("jobNr");

      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                              DataHelper.GetParameter("jobStatus", jobStatus),
                              DataHelper.GetParameter("dateTime", DataHelper.DateTime2dbDateTimeFormat(dateTime)),
                              DataHelper.GetParameter("jobNr", jobNr),
        };

        if (transaction == null)
        {
          dataHelper.ExecuteNonQuery(CommandType.Text,
                            sql, parameters);
        }
        else
        {
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text,
                           sql, parameters);
        }
      }
      catch (Exception e)
      {
        // Any failure, database or not, is wrapped with the job number in the message.
        throw new CouldNotFetchDataException("Error while updating job number = " + jobNr + " record: ", e);
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Avslutter en jobb
    /// </summary>
    /// <param name="jobNr">jobbnr</param>
    /// <param name="jobStatus">statusen til jobben</param>
    /// <param name="dateTime">sluttdato</param>
    /// <param name="transaction"></param>
    public void FinishJob(long jobNr, JobbStatusEnum jobStatus, DateTime dateTime, ITransactionHelper transaction)
    {
      // Marks the job as ended in one UPDATE: avsluttet becomes 1, and the status and end date
      // take the given values.
      Log.TraceEntry(jobNr, jobStatus, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      string sql = "UPDATE jobb SET avsluttet = " + DataHelper.GetParameterName("true") + " , " +
                   "jobb_status = " + DataHelper.GetParameterName("jobStatus") + " , " +
                   "jobb_sluttet = " + DataHelper.GetParameterName("dateTime") + " " +
                   "WHERE jobb_nr = " + DataHelper.GetParameterName("jobNr");

      try
      {
        // The parameter named 'true' carries Bool2Int(true); the name is only a label.
        IDataParameter[] parameters = new IDataParameter[] {
        DataHelper.GetParameter("true", DataHelper.Bool2Int(true)),
        DataHelper.GetParameter("jobStatus", (int)jobStatus),
        DataHelper.GetParameter("dateTime", DataHelper.DateTime2dbDateTimeFormat(dateTime)),
        DataHelper.GetParameter("jobNr", jobNr),
      };

        if (transaction == null)
        {
          dataHelper.ExecuteNonQuery(CommandType.Text,
            sql, parameters);
        }
        else
        {
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text,
            sql, parameters);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Update Jobb failed" + e.Message);
      }
      catch (Exception e)
      {
        throw new CouldNotFetchDataException("Error while updating job record: ", e);
      }
      Log.TraceExit();
    }

    /// <summary>
    /// <para>Henter ut antall og antall vrak for en jobb.</para>
    /// </summary>
    /// <param name="jobNumber">jobbens nr</param>
    /// <param name="transaction"></param>
    /// <returns>Første double er antall og andre double er antall vrak</returns>
    public Pair<double, double> GetCountAndDisabledShipForJob(long jobNumber, ITransactionHelper transaction)
    {
      // Sums stemp_par_res_antall and stemp_par_res_vrak over the job's result rows and returns
      // them as a pair.
      Log.TraceEntry(jobNumber, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      // The default pair is returned only if no row is read.
      Pair<double, double> returnValue = new Pair<double, double>();
      string sql = "SELECT Sum(stemp_par_res_antall)As antall, Sum(stemp_par_res_vrak)As vrak FROM trc.stemp_par_resultater WHERE jobb_nr =" +
        DataHelper.GetParameterName("jobNumber");
      try
      {
        IDataParameter[] dataParameters = new IDataParameter[] { DataHelper.GetParameter("jobNumber", jobNumber) };
        if (transaction == null)
        {
          dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);

        }
        else
        {
          dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
        }

        // An aggregate without GROUP BY returns one row even when nothing matches, with NULL sums.
        // Null2doubleMin and the MinValue checks turn those into 0, so a job with no result rows
        // gives (0, 0).
        while (dataReader.Read())
        {
          double antall = DataHelper.Null2doubleMin(dataReader[0]);
          double vrak = DataHelper.Null2doubleMin(dataReader[1]);
          var currentAntall = antall == double.MinValue ? 0 : antall;
          var currentVrak = vrak == double.MinValue ? 0 : vrak;
          returnValue = new Pair<double, double>(currentAntall, currentVrak);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Update Jobb failed" + e.Message);
      }
      catch (Exception e)
      {
        throw new CouldNotFetchDataException("Error while updating job record: ", e);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
      return returnValue;
    }

    /// <summary>
    /// Sletter jobben med angitt jobNr
    /// </summary>
    /// <param name="jobbNr">jobbens Nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobb(long jobbNr, ITransactionHelper transaction)
    {
      // Deletes only the jobb row; rows elsewhere that refer to the job are handled by the
      // DeleteJobsFrom methods.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      string sql = "Delete FROM jobb where jobb_nr = " + DataHelper.GetParameterName("jobbNr") + " ";

      try
      {
        IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("jobbNr", jobbNr) };
        if (transaction == null)
        {
          dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
        }
        else
        {
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }
      }
      catch (DbException e)
      {
        // A database error becomes SupportLibrary's SystemException naming the job number.
        throw new SupportLibrary.Exceptions.SystemException("Failed to delete the jobb with the Id " + jobbNr.ToString(), e);
      }
      Log.TraceExit();
    }


    /// <summary>
    /// Sletter pfield med angitt pfieldType og pfieldNo
    /// </summary>
    /// <param name="type">Type av pfieldType som skal slettes</param>
    /// <param name="pfieldNo">Nr på pfieldType som skal slettes</param>
    /// <param name="transaction"></param>
    public void DeletePField(PfeltTypeEnum type, string pfieldNo, ITransactionHelper transaction)
    {
      Log.TraceEntry(type, pfieldNo, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      string sql = "Delete FROM pfelt{0} where pfelt{0}_nr=" + DataHelper.GetParameterName("pfieldNo");

      try
      {
        IDataParameter[] para = new IDataParameter[] {
            DataHelper.GetParameter("pfieldNo",pfieldNo)
            };
        // The placeholder name is joined into the text before string.Format fills {0} with the
        // level's integer. Level 5 gives DELETE FROM pfelt5 WHERE pfelt5_nr=(param).
        string localSql = string.Format(sql, (int)type);
        if (transaction == null)
        {
          dataHelper.ExecuteNonQuery(CommandType.Text, localSql, para);
        }
        else
        {
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text, localSql, para);
        }
      }
      catch (DbException e)
      {
        throw new SupportLibrary.Exceptions.SystemException("Failed to delete the pfield" + ((int)type).ToString() + " with the Id " + pfieldNo, e);
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter gamle jobber som er avsluttet eller overført
    /// </summary>
    /// <param name="jobStarted">Slett alle jobber som startet før denne datoen</param>
    /// <param name="jobStatus">Slett alle jobber med jobStatus større enn denne</param>
    /// <param name="transaction"></param>
    public void DeleteOldEndedJobs(DateTime jobStarted, int jobStatus, ITransactionHelper transaction)
    {
      // Deletes jobs started before jobStarted whose status is strictly greater than jobStatus.
      // With jobStatus 2, statuses 3 and up go. A job with no start date fails the comparison and
      // stays.
      Log.TraceEntry(jobStarted, jobStatus, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      string sql = "delete from jobb where jobb_startet < " + DataHelper.GetParameterName("jobStarted") + " and jobb_status > " + DataHelper.GetParameterName("jobStatus") + "";

      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobStarted", jobStarted),
                                DataHelper.GetParameter("jobStatus", jobStatus)
        };

        if (transaction == null)
        {
          dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
        }
        else
        {
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }
      }

      catch (DbException e)
      {
        throw new SupportLibrary.Exceptions.SystemException("Failed to delete old jobs ", e);
      }
      Log.TraceExit();
    }


    #region DeleteJobsFromVariourTables

    /// <summary>
    /// Sletter angitt jobb fra StempParResultater
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromStempParResultater(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from stemp_par_resultater. The DELETE runs through ExecuteReader,
      // and the reader is closed in finally. There is no catch, so database errors reach the
      // caller unchanged. Each DeleteJobsFrom method below follows these steps for its own table.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from stemp_par_resultater where jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra StempPar
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromStempPar(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from stemp_par.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from stemp_par where jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra DagligResultat
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromDagligResultat(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from daglig_resultat.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from daglig_resultat where jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra DelerUttak
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromDelerUttak(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from deler_uttak.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from deler_uttak where jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra ResultatKorrigering
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromResultatKorreksjon(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from resultat_korreksjon.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from resultat_korreksjon where jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
          };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra AnsattDatoJobb
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromAnsattDatoJobb(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from ansatt_dato_jobb.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from ansatt_dato_jobb where jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra JobbAnsatt
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromJobbAnsatt(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from jobb_ansatt.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from jobb_ansatt  where jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra RegistrationJobs
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromRegistrationJobs(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from registration_jobs, whose key column is job_nr.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from registration_jobs where job_nr = " + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra Stemplinger
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromStemplinger(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from stemplinger, matched on stemp_jobb_nr.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from stemplinger where stemp_jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra AnsattJobb
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromAnsattJobb(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from ansatt_jobb.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from ansatt_jobb where jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra Mps
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromMps(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from mps, matched on mps_jobb_nr.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from mps where mps_jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Henter den siste jobben den ansatte var på før angitt dato
    /// </summary>
    /// <param name="employeeNo">ansatt nr</param>
    /// <param name="dato">dato</param>
    /// <param name="transaction"></param>
    /// <returns>Liste med den siste jobben</returns>
    public LongIdOgStrengListe GetAnsattDatoSisteJobb(long employeeNo, DateTime dato, ITransactionHelper transaction)
    {

      // Finds the employee's latest ansatt_dato row strictly before dato whose last job is neither
      // null nor 0, and returns that job's number and name.
      Log.TraceEntry(employeeNo, dato, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      LongIdOgStrengListe result = new LongIdOgStrengListe();
      // Example: rows on days 1 (job 4), 5 (job 0) and 9 (job 6) with dato set to day 9 give day 1
      // and job 4. Day 9 is not before dato, and day 5 has job 0.
      string sql = @"SELECT ansatt_dato.ansatt_dato_siste_jobb_nr AS Jobb_Nr,ansatt_dato.dato,jobb.jobb_navn AS Jobb_Navn FROM ansatt_dato,jobb WHERE ansatt_dato.ansatt_dato_siste_jobb_nr=jobb.jobb_nr AND ansatt_dato.ansatt_nr=" +
        DataHelper.GetParameterName("employeeNo") + @" AND ansatt_dato.dato=(SELECT Max(dato) FROM ansatt_dato WHERE ansatt_nr=" +
        DataHelper.GetParameterName("employeeNo1") + @" AND dato<" + DataHelper.GetParameterName("dato") + @" AND ansatt_dato_siste_jobb_nr IS NOT NULL AND ansatt_dato_siste_jobb_nr<>0)";
      try
      {
        // employeeNo is bound twice under two names, once for the outer query and once for the
        // subquery.
        IDataParameter[] dataParameters = new IDataParameter[] { DataHelper.GetParameter("employeeNo", employeeNo), DataHelper.GetParameter("employeeNo1", employeeNo), DataHelper.GetParameter("dato", dato) };
        if (transaction == null)
        {
          dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
        }
        else
        {
          dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
        }
        var jobReader = new JobbListeReader(dataReader);
        // An employee with no qualifying earlier row yields an empty list.
        while (dataReader.Read())
        {
          result.Add(jobReader.JobbNr, jobReader.JobbNavn);
        }
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Fjerner angitt jobb som siste jobb i AnsattDato
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromAnsattDato(long jobbNr, ITransactionHelper transaction)
    {
      // Deletes no rows. Every ansatt_dato row whose last job is this job gets that column set to
      // null.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Update ansatt_dato set ansatt_dato_siste_jobb_nr  = null where ansatt_dato_siste_jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra Fravaer
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromFravaer(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from fravaer, matched on frav_jobb_nr.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from fravaer where frav_jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra StemplingKorreksjon
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromStemplingKorreksjon(long jobbNr, ITransactionHelper transaction)
    {
      // Rows are matched on gm_stemp_jobb_nr only.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from stempling_korreksjon where gm_stemp_jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter angitt jobb fra AnsattFordelingsvalgJobb
    /// </summary>
    /// <param name="jobbNr">jobb's nr</param>
    /// <param name="transaction"></param>
    public void DeleteJobsFromAnsattFordelingsvalgJobb(long jobbNr, ITransactionHelper transaction)
    {
      // Removes the job's rows from AnsattFordelingsvalgJobb.
      Log.TraceEntry(jobbNr, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      string sql = "Delete from AnsattFordelingsvalgJobb where jobb_nr=" + DataHelper.GetParameterName("jobbNr");
      try
      {
        IDataParameter[] parameters = new IDataParameter[] {
                                DataHelper.GetParameter("jobbNr",jobbNr)
        };
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Fjerner angitt jobb fra vakttypene som peker på den
    /// </summary>
    /// <param name="jobNo">jobb's nr</param>
    /// <param name="transaction"></param>
    [Log]
    public void DeleteJobsFromShiftTypes(long jobNo, ITransactionHelper transaction)
    {
      // The shift types stay; only their job_id link to this job is set to null.
      var query = "UPDATE shift_type SET job_id=NULL WHERE job_id=" + DataHelper.GetParameterName("jobNo");
      DapperHelper.Execute(query, new DynamicParameters(new {jobNo}), transaction);
    }


    #endregion

    /// <summary>
    /// Henter angitt jobblistedetaljer jobb ordnet på nr
    /// </summary>
    /// <param name="jobbNrList">Liste med aktuelle jobbnumre</param>
    /// <param name="includedPfelts">Ta med pfelt1, pfelt2, pfelt3, pfelt4, pfelt5</param>
    /// <param name="transaction"></param>
    /// <returns> jobbDetaljene til jobbene med angitt id</returns>
    public List<JobCargoShort> ListJobbAndPFeltDetails(List<long> jobbNrList, List<bool> includedPfelts, ITransactionHelper transaction)
    {
      // Returns the number, name and five pfield numbers of the given jobs. Pfield names are
      // filled only for levels flagged in includedPfelts.
      Log.TraceEntry(jobbNrList, includedPfelts, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;

      // The job numbers are written into the IN list text itself, so the command below gets no
      // parameters.
      string idString = Felles.SQLHelper.ExpandInClause("jobb_nr IN ({0})", jobbNrList);

      // Select needed columns. If not needed pfield selected use null as columnname, return as empty string
      var stringBuilder = new StringBuilder();
      int i = 1;
      // includedPfelts is read by position, with entry 0 for level 1. It must hold at least five
      // entries, because indexes 0 to 4 are read below.
      foreach (bool selectPfield in includedPfelts)
      {
        if (selectPfield)
          stringBuilder.Append($"left join pfelt" + i + $" on jb.pfelt" + i + $"_nr = pfelt" + i + $".pfelt" + i + $"_nr ");
        i++;
      }

      // An unjoined level selects a literal null under the same column name, so the reader always
      // sees one fixed column set. Flags [true, false, false, false, false] join pfelt1 only and
      // select null as pfelt2_navn through pfelt5_navn.
      var pfelt1Column = includedPfelts[0] ? "pfelt1_navn" : "null as " + "pfelt1_navn";
      var pfelt2Column = includedPfelts[1] ? "pfelt2_navn" : "null as " + "pfelt2_navn";
      var pfelt3Column = includedPfelts[2] ? "pfelt3_navn" : "null as " + "pfelt3_navn";
      var pfelt4Column = includedPfelts[3] ? "pfelt4_navn" : "null as " + "pfelt4_navn";
      var pfelt5Column = includedPfelts[4] ? "pfelt5_navn" : "null as " + "pfelt5_navn";

      // Make sql string
      string sql = string.Format(@"select jobb_nr, jobb_navn, jb.pfelt1_nr, {0}, jb.pfelt2_nr, {1}, jb.pfelt3_nr, {2}, jb.pfelt4_nr, {3}, jb.pfelt5_nr, {4} from jobb jb {5} WHERE ({6})",
        pfelt1Column, pfelt2Column, pfelt3Column, pfelt4Column, pfelt5Column, stringBuilder, idString);

      // Insert data into cargo
      var jobbList = new List<JobCargoShort>();
      try
      {
        if (transaction == null)
        {
          dataReader = dataHelper.ExecuteReader(CommandType.Text, sql);
        }
        else
        {
          dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
        }

        var readerHelper = new JobbAndPFeltDetailReader(dataReader);
        while (dataReader.Read())
        {
          // A null name, from an unjoined level or a job with no pfield at that level, becomes an
          // empty string.
          jobbList.Add(new JobCargoShort(readerHelper.JobbNr, readerHelper.JobbNavn, readerHelper.PFelt1Nr, readerHelper.PFelt1Navn ?? string.Empty,
            readerHelper.PFelt2Nr, readerHelper.PFelt2Navn ?? string.Empty, readerHelper.PFelt3Nr, readerHelper.PFelt3Navn ?? string.Empty, readerHelper.PFelt4Nr, readerHelper.PFelt4Navn ?? string.Empty, readerHelper.PFelt5Nr, readerHelper.PFelt5Navn ?? string.Empty));
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Klarte ikke liste jobber. Feilmelding:" + e.Message);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit(jobbList);
      return jobbList;
    }

    /// <summary>
    /// Henter en liste med jobber som ikke finnes i daglig_resultat
    /// </summary>
    /// <param name="exceptPlanned">Hvis true ekskluderes jobb's med 'Planlagt' som aktuell jobb status</param>
    /// <param name="transaction"></param>
    /// <returns>Liste med JobbCargo</returns>
    public List<JobbCargo> ListJobsNotinDagligResultat(bool exceptPlanned, ITransactionHelper transaction)
    {
      // Lists jobs above 0 that have no row in daglig_resultat. exceptPlanned adds jobb_status >=
      // 0, which drops jobs with a negative status.
      Log.TraceEntry(exceptPlanned, transaction);
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();
      IDataReader dataReader = null;
      // The subquery's jobb_nr > 0 filter also keeps NULL out of the NOT IN list; a NULL there
      // would make every comparison unknown and return no jobs.
      var jobList = new List<JobbCargo>();
      //Velger bort den raden som inneholder summer for jobben
      string sql = @"
            SELECT jobb_nr,pfelt1_nr,pfelt2_nr,pfelt3_nr,pfelt4_nr,pfelt5_nr,
                    jobb_navn,jobb_startet,jobb_sluttet,jobb_kort_utskrevet,
                    avsluttet,godkjent,overfort,jobb_budsjett,jobb_ferdig,
                    jobb_plan_start,jobb_plan_slutt,responsible_employee_id,jobb_status,
                    jobb_prod_antall,jobb_antall
            FROM jobb WHERE jobb_nr > 0 AND jobb_nr NOT IN (
                SELECT DISTINCT jobb_nr FROM daglig_resultat WHERE jobb_nr > 0)";
      if (exceptPlanned)
      {
        sql += " AND jobb_status >= 0";
      }
      try
      {
        if (transaction == null)
        {
          dataReader = dataHelper.ExecuteReader(CommandType.Text, sql);
        }
        else
        {
          dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
        }

        JobbReader readerHelper = new JobbReader(dataReader);

        while (dataReader.Read())
        {
          var job = new JobbCargo(readerHelper.Nr, readerHelper.Navn, readerHelper.Pfelt1, readerHelper.Pfelt2, readerHelper.Pfelt3, readerHelper.Pfelt4,
                                  readerHelper.Pfelt5,
                                  readerHelper.Startet, readerHelper.Sluttet, readerHelper.KortUtskrevet, readerHelper.Avsluttet, readerHelper.Godkjent, readerHelper.Overfort,
                                  readerHelper.Budsjett, readerHelper.Ferdig, readerHelper.PlanStart, readerHelper.PlanSlutt, readerHelper.ResponsibleEmployeeId,
                                  readerHelper.Status, readerHelper.ProdAntall, readerHelper.Antall);

          jobList.Add(job);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Klarte ikke liste jobber. Feilmelding:" + e.Message);
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }
      Log.TraceExit(jobList);
      return jobList;
    }

    /// <summary>
    /// Henter en liste med alle pfelter av en type som matcher med søket
    /// </summary>
    /// <param name="type">Hvilken type datafelt søket skal gjøres på</param>
    /// <param name="searchStrings">søketekster</param>
    /// <param name="count">Antall datafelter som hentes ut</param>
    /// <param name="transaction">Transaksjon</param>
    /// <returns>En <see cref="PfeltListe"/> med matchende datafelter</returns>
    [Log]
    public PfeltListe ListPfields(PfeltTypeEnum type, string[] searchStrings, PfeltSearchOptionEnum searchType, int? count, string[] allowedPfieldIds, PfeltNrOgVerdiListe previousSelectedPfieldsList, ITransactionHelper transaction, int counter = -1, bool hideDisabledPfields = false)
    {
      // Builds a search on one pfield level from four optional parts: search terms, allowed ids,
      // earlier selections and the active flag, each ANDed to what came before. It then runs
      // either a TOP query or a page of up to 101 rows.
      IDataReader dataReader = null;
      IDataHelper dataHelper = DataHelper.GetDataHelperObject();

      var returnListe = new PfeltListe(type);

      // NO_SEARCH returns an empty list without touching the database.
      if (searchType == PfeltSearchOptionEnum.NO_SEARCH)
        return returnListe;


      var topString = "";
      if (count != null)
      {
        // count becomes a TOP clause, and paging is used only when count is null.
        topString = string.Format("TOP {0}", count.Value);
      }

      var parameters = new List<IDataParameter>();
      string where = "";
      // only do the for-loop if the searched strings are not empty... skip on the else, adding 1 = 1 instead
      for (var i = 0; i < searchStrings.Length; i++)
      {
        // searchStrings must not be null, but null entries in it are skipped. Each term becomes a
        // lower-cased prefix pattern, so 'Ab*c' gives 'ab%c%'.
        var searchValueRaw = searchStrings[i];
        if (searchValueRaw != null)
        {
          var searchValue = searchValueRaw.Replace("*", "%").ToLower() + "%";
        // Terms are joined by AND, so every term must match the number or the name.
        if (where != "")
          where += " AND ";
          where += "(";
        var orNeeded = false;
        // searchType is a flag set: nr, navn or both. With both, a term gives (PfeltN_nr like
        // (param) OR PfeltN_navn like (param)), with the same pattern bound under two names.
        if ((searchType & PfeltSearchOptionEnum.nr) != 0)
        {
          where += string.Format("Pfelt{0}_nr like {1}", (int)type, (DataHelper.GetParameterName(string.Format("search_nr_{0}", i))));
            parameters.Add(DataHelper.GetParameter(string.Format("search_nr_{0}", i), searchValue));
          orNeeded = true;
        }
        if ((searchType & PfeltSearchOptionEnum.navn) != 0)
        {
          if (orNeeded)
            where += " OR ";
          where += string.Format("Pfelt{0}_navn like {1}", (int)type, (DataHelper.GetParameterName(String.Format("search_navn_{0}", i))));
            parameters.Add(DataHelper.GetParameter(string.Format("search_navn_{0}", i), searchValue));
        }
        where += ")";
        }
      }

      // only for datafeltNr (for now) handle searching for ranges and "*" 
      if (allowedPfieldIds != null)
      {
        // A '*' entry anywhere in allowedPfieldIds removes the id restriction entirely.
        if (allowedPfieldIds.Any(x => x.Trim() == "*"))
          allowedPfieldIds = null;
      }

      if (allowedPfieldIds != null && allowedPfieldIds.Length != 0)
      {
        // Wrapping the search part in parentheses keeps its ORs apart from the AND that follows.
        if (where != "")
          where = "(" + where + ") AND ";        
        // Ids holding '*' become lower-cased LIKE patterns, so '10*' gives '10%'. The other ids go
        // into one IN list, and the two kinds are ORed, so a pfield passes if it matches any
        // entry.
        var wildcards = allowedPfieldIds.Where(x => x.Contains("*")).ToArray();
        allowedPfieldIds = allowedPfieldIds.Where(x => !x.Contains("*")).ToArray();
        var wildcardClause = "";
        if (wildcards.Length != 0)
        {
          var wildcardSelectClauses = new string[wildcards.Length];
          var j = 0;
          foreach (var wildcard in wildcards.Select(x => x.ToLower().Replace("*", "%")))
          {
            wildcardSelectClauses[j] = string.Format("Pfelt{0}_nr like {1}", (int)type, (DataHelper.GetParameterName($"wildcard_{j}")));
            parameters.Add(DataHelper.GetParameter(string.Format($"wildcard_{j}"), wildcard));
            j++;
          }
          wildcardClause = string.Join(" OR ", wildcardSelectClauses);
        }
        
        if (allowedPfieldIds.Length != 0)
        {
          if (wildcardClause != "")
            wildcardClause += " OR ";
          // The doubled braces leave {0} for ExpandInClauseAndParameterList, which adds one
          // placeholder and one parameter for each id.
          var queryAndParameters = Felles.SQLHelper.ExpandInClauseAndParameterList($"Pfelt{(int)type}_nr in ({{0}})", allowedPfieldIds);
          wildcardClause += queryAndParameters.Query;
          parameters.AddRange(queryAndParameters.Parameters);
        }

        where = where + " (" + wildcardClause + ") ";
      }

      // With earlier selections, only active pfields used by at least one job that also carries
      // all the earlier pfields are returned. Example: previous {pfelt1: 'A'} for level 2 keeps
      // pfelt2 rows that some job with pfelt1_nr 'A' points to.
      if (previousSelectedPfieldsList != null)
      {
        if (where != "")
          where = "(" + where + ") AND ";             
        var whereCondition = "";
        var j = 0;
        // Assumes same order as last time... size ISN'T being checked here
        foreach (var item in previousSelectedPfieldsList)
        {
          // Each earlier selection adds an equality on its own level column, with item.Key as the
          // column prefix.
          whereCondition += $" and jobb.{item.Key}_nr = {(DataHelper.GetParameterName($"previousPfield_{j}"))}";
          parameters.Add(DataHelper.GetParameter($"previousPfield_{j}", item.Value));
          j++;
        }
        where += $" exists (select * from jobb where jobb_nr > 0 and jobb.pfelt{(int)type}_nr = pfelt{(int)type}.pfelt{(int)type}_nr {whereCondition})";
        where += $" AND pfelt{(int)type}.aktivt = 1";
      }

      // With no condition at all, 1=1 keeps the WHERE clause valid and returns every row of the
      // level.
      if (string.IsNullOrWhiteSpace(where))
        where = "1=1";

      // The active filter is added after whatever conditions were built.
      if (hideDisabledPfields)
      { 
        where = where + " AND aktivt = 1";
        
      }

      // Template slots: {0} is the level integer, {1} the WHERE text and {2} the optional TOP
      // clause. Rows are sorted by pfield name.
      var sql = @"SELECT {2} pfelt{0}_nr as pfelt_nr, pfelt{0}_navn as pfelt_navn, avsluttet, godkjent, overfort, aktivt, AktivtFraDato, aktivtTilDato FROM Pfelt{0} WHERE {1} ORDER BY Pfelt{0}_Navn";

      if (counter >= 0 && count == null)
      {
        // Paging mode numbers the rows by name and keeps those after counter * 100, up to 101 of
        // them. Example: counter 2 returns rows 201 to 301 of the name order.
        sql = string.Format("SELECT TOP {0} * FROM(SELECT pfelt{1}_nr as pfelt_nr, pfelt{2}_navn as pfelt_navn,", 101, (int)type, (int)type) +
              string.Format(" ROW_NUMBER() OVER (order by Pfelt{0}_Navn) as RowNumber, avsluttet, ", (int)type) +
              string.Format("godkjent, overfort, aktivt, AktivtFraDato, aktivtTilDato FROM Pfelt{0} ", (int)type) +
              string.Format("WHERE {0}) A WHERE RowNumber > {1}", where, counter * 100);
      }
      else
      {
        // Without paging, the template is filled directly; topString is empty when count is null.
        sql = string.Format(sql, (int)type, where, topString);
      }

      try
      {
        dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text,
                    sql, parameters.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql,
                     parameters.ToArray());

        PfeltReader readerHelper = new PfeltReader(dataReader);

        int i = 0;
        while (dataReader.Read())
        {
          var pfltCargo = new PfeltCargo(type, readerHelper.Nr, readerHelper.Navn, readerHelper.Avsluttet, readerHelper.Godkjent, readerHelper.Overfort, readerHelper.Aktivt, readerHelper.AktivtFraDato, readerHelper.AktivtTilDato, false);
          // Keys are running positions 0, 1, 2 in the order the rows are read.
          returnListe.Add(i++, pfltCargo);
        }
      }
      finally
      {
        if (dataReader != null)
          dataReader.Close();
      }

      return returnListe;
    }

    /// <summary>
    /// Henter en liste med jobber med angitte Nr
    /// </summary>
    /// <param name="jobbNrListe">Liste med nr for jobbene som skal hentes opp</param>
    /// <param name="transaction"></param>
    /// <returns>Liste med jobber med angitte Nr</returns>
    public List<JobbCargo> ListJobsByJobNrs(IEnumerable<long> jobbNrListe, ITransactionHelper transaction)
    {
      // Fetches full job rows for the given numbers. An empty input returns an empty list without
      // running a query.
      Log.TraceEntry(jobbNrListe, transaction);
      var result = new List<JobbCargo>();
      var jobNrs = jobbNrListe.ToArray();

      // Don't query db if list is empty..
      if (jobNrs.Length == 0)
        return result;

      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;

      // ExpandInClause writes the numbers into the IN list text, so the command has no parameters.
      var sql = string.Format(@"SELECT jobb_nr,pfelt1_nr,pfelt2_nr,pfelt3_nr,pfelt4_nr,pfelt5_nr,jobb_navn,jobb_startet,jobb_sluttet,jobb_kort_utskrevet,avsluttet,godkjent,overfort,jobb_budsjett,jobb_ferdig,jobb_plan_start,jobb_plan_slutt,responsible_employee_id,jobb_status,jobb_prod_antall,jobb_antall FROM Jobb WHERE {0}", Felles.SQLHelper.ExpandInClause("jobb_nr in ({0})", jobNrs));
      try
      {
        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql);

        JobbReader reader = new JobbReader(dr);

        while (dr.Read())
        {
          var cargo = new JobbCargo(reader.Nr, reader.Navn, reader.Pfelt1, reader.Pfelt2, reader.Pfelt3, reader.Pfelt4,
                                  reader.Pfelt5,
                                  reader.Startet, reader.Sluttet, reader.KortUtskrevet, reader.Avsluttet, reader.Godkjent, reader.Overfort,
                                  reader.Budsjett, reader.Ferdig, reader.PlanStart, reader.PlanSlutt, reader.ResponsibleEmployeeId,
                                  reader.Status, reader.ProdAntall, reader.Antall);

          result.Add(cargo);
        }
      }
      catch (DbException e)
      {
        throw new CouldNotFetchDataException("Klarte ikke liste jobber. Feilmelding:" + e.Message);
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }

      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Henter ut en liste med pfelter som er på oppgitte pfeltNr
    /// </summary>
    /// <param name="pfeltListe">liste med pfeltNr og pfeltTyper som skal hentes</param>
    /// <param name="transaction"></param>
    /// <returns>Liste med pfelter hentet fra databasen</returns>
    public IEnumerable<PfeltCargo> HentPfeltListe(IEnumerable<PfeltCargo> pfeltListe, ITransactionHelper transaction)
    {
      // Fetches the given pfields grouped by level: one SELECT for each distinct level, joined by
      // UNION, so each level's table is queried once.
      Log.TraceEntry(pfeltListe, transaction);
      var result = new List<PfeltCargo>();
      var pfeltArr = pfeltListe.ToArray();

      // Hvis vi ikke har noen pfelter, er det bare å returnere...
      if (pfeltArr.Length == 0)
        return result;

      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;
      var parameters = new List<IDataParameter>();

      // Each SELECT returns the level integer as pfeltType, so rows from different tables can be
      // told apart after the UNION.
      var sql = @"SELECT {0} AS pfeltType, pfelt{0}_nr AS pfelt_nr, pfelt{0}_navn AS pfelt_navn, avsluttet, godkjent, overfort, aktivt, AktivtFraDato, AktivtTilDato FROM pfelt{0} WHERE ({1})";


      try
      {
        var localSql = new StringBuilder();
        foreach (var type in pfeltArr.Select(x => (int)x.Type).Distinct())
        {
          if (localSql.Length > 0)
            localSql.AppendLine("UNION");

          var type1 = type;
          string instance = string.Format(@" pfelt{0}_nr IN ({{0}})", type);
          // Parameter names are prefixed pfieldLevel_{type}_, so the same index in two levels
          // never clashes. Example: 1:'A', 1:'B' and 3:'C' give a SELECT on pfelt1 with two
          // placeholders and one on pfelt3 with one.
          var queryAndParameters = Felles.SQLHelper.ExpandInClauseAndParameterList(instance, pfeltArr.Where(x => (int)x.Type == type1).Select(y => y.Nr), $"pfieldLevel_{type}_");
          parameters.AddRange(queryAndParameters.Parameters);

          localSql.AppendLine(string.Format(sql, type, queryAndParameters.Query));
        }

        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, localSql.ToString(), parameters.ToArray()) : dh.ExecuteReader(transaction, CommandType.Text, localSql.ToString(), parameters.ToArray());

        PfeltWithTypeReader reader = new PfeltWithTypeReader(dr);

        while (dr.Read())
        {
          // UNION also removes duplicate rows, so a pfield requested twice comes back once.
          result.Add(new PfeltCargo(reader.Type, reader.Nr, reader.Navn, reader.Avsluttet, reader.Godkjent, reader.Overfort, reader.Aktivt, reader.AktivtFraDato, reader.AktivtTilDato,false));
        }
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }

      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Henter ut angitt pfelt
    /// </summary>
    /// <param name="type">typen til datafeltet</param>
    /// <param name="pfeltNr">id'en til datafeltet i databasen</param>
    /// <param name="transaction"></param>
    /// <returns>Returnerer null hvis det ikke finnes et datafelt med det spesifikke pfeltNr'et og pfeltTypen</returns>
    public PfeltCargo HentPfelt(PfeltTypeEnum type, string pfeltNr, ITransactionHelper transaction)
    {
      // Reads one pfield by level and number and returns null when none exists.
      Log.TraceEntry(type, pfeltNr, transaction);
      PfeltCargo result = null;
      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;
      var parameters = new[] { DataHelper.GetParameter("pfeltNr", pfeltNr) };

      var sql = @"SELECT {0} AS pfeltType, pfelt{0}_nr AS pfelt_nr, pfelt{0}_navn AS pfelt_navn, avsluttet, godkjent, overfort, aktivt, AktivtFraDato, AktivtTilDato FROM pfelt{0} WHERE pfelt{0}_nr = " + DataHelper.GetParameterName("pfeltNr");
      try
      {
        string localSql = string.Format(sql, (int)type);
        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, localSql, parameters) : dh.ExecuteReader(transaction, CommandType.Text, localSql, parameters);

        PfeltWithTypeReader reader = new PfeltWithTypeReader(dr);

        // Only the first matching row is read.
        if (dr.Read())
        {
          result = new PfeltCargo(reader.Type, reader.Nr, reader.Navn, reader.Avsluttet, reader.Godkjent, reader.Overfort, reader.Aktivt, reader.AktivtFraDato, reader.AktivtTilDato,false);
        }
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }

      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Henter antall jobber som ansatt er knyttet opp til etter filtrering
    /// </summary>
    /// <param name="excludeFinished">Hvis ja ekskluderes jobb med status >= 2</param>
    /// <param name="friTekstList"> liste med filtrerings id</param>
    /// <param name="t"></param>
    /// <returns>Antall jobber som ansatt er knyttet opp til etter filtrering</returns>
    public long NrOfJobsAssignedToEmployee(bool excludeFinished, StringIdOgStringListe friTekstList, ITransactionHelper t)
    {
      // Counts jobs that pass the pfield filters in friTekstList and, optionally, the
      // finished-status limit. No jobb_nr filter is applied, so a job numbered 0 is counted too.
      Log.TraceEntry(excludeFinished, friTekstList, t);
      var dh = DataHelper.GetDataHelperObject();

      // WHERE 1=1 lets each filter group begin with AND.
      var sql = new StringBuilder("SELECT Count(*) FROM jobb WHERE 1=1 ");
      var para = new List<IDataParameter>();

      // The text ends in '1=1 ', so appendAnd starts true and every group gets an AND.
      bool appendAnd = !(sql.ToString().ToLower().EndsWith("and"));

      foreach (string pfeltLevel in Enum.GetNames(typeof(PfeltTypeEnum)))
      {
        if (!friTekstList.ContainsKey(pfeltLevel))
          continue;

        if (appendAnd)
          sql.Append(" AND ");

        sql.Append(" ( ");
        // Example for key L and '4,5*': AND ( jobb.L_nr = (param) OR jobb.L_nr LIKE (param) ),
        // with '5*' sent as '5%'. Unlike the job-list filters, jobs with no value at this level do
        // not pass.
        var idList = friTekstList[pfeltLevel].Split(',');
        var idOrAdded = false;
        foreach (var id in idList)
        {
          if (idOrAdded)
            sql.Append(" OR ");

          // Parameter names use the running parameter count, so L_nr_0, L_nr_1 and so on stay
          // unique across all levels.
          var paramName = $"{pfeltLevel}_nr_{para.Count}";
          if (id.Contains("*"))
          {
            sql.Append("jobb." + pfeltLevel + "_nr LIKE " + DataHelper.GetParameterName(paramName));
            para.Add(DataHelper.GetParameter(paramName, id.Replace('*','%')));
          }
          else
          {
            sql.Append("jobb." + pfeltLevel + "_nr = " + DataHelper.GetParameterName(paramName));
            para.Add(DataHelper.GetParameter(paramName, id));
          }

          idOrAdded = true;
        }
        sql.Append(" ) ");

        appendAnd = true;
      }

      if (excludeFinished)
        sql.Append(" and jobb_status < " + ((int)JobbStatusEnum.Ferdig).ToString());

      // Convert.ToInt32 reads the COUNT scalar, which the method then returns widened to long.
      int nr = t == null ? Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql.ToString(), para.ToArray())) : Convert.ToInt32(dh.ExecuteScalar(t, CommandType.Text, sql.ToString(), para.ToArray()));

      Log.TraceExit(nr);
      return nr;
    }

    /// <summary>
    /// Henter en liste med alle datafelt
    /// </summary>
    /// <param name="type">Typen på datafeltene</param>
    /// <param name="transaction">Transaksjon</param>
    /// <returns>En liste med alle datafelt av angitt type</returns>
    [Log]
    public List<PfeltCargo> ListPfields(PfeltTypeEnum type, ITransactionHelper transaction)
    {
      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;

      var result = new List<PfeltCargo>();

      // Reads every pfield of the level with no filter and no order. string.Format receives the
      // level integer three times, but only {0} is used.
      var sql = string.Format(@"SELECT pfelt{0}_nr as pfelt_nr, pfelt{0}_navn as pfelt_navn, avsluttet, godkjent, overfort, aktivt, AktivtFradato, AktivtTilDato from Pfelt{0}", (int)type, (int)type, (int)type);

      try
      {
        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql);

        PfeltReader reader = new PfeltReader(dr);

        while (dr.Read())
        {
          var pfltCargo = new PfeltCargo(type, reader.Nr, reader.Navn, reader.Avsluttet, reader.Godkjent, reader.Overfort, reader.Aktivt, reader.AktivtFraDato, reader.AktivtTilDato,false);
          result.Add(pfltCargo);
        }
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }
      return result;
    }

    [Log]
    public List<JobNrAndName> ListJobsUserIsResponsibleFor(int employeeId, ITransactionHelper t)
    {
      // Uses Dapper on the transaction's connection, so t must not be null. The aliases Nr and
      // Name let Dapper fill JobNrAndName by property name.
      var query = @"SELECT jobb_nr AS Nr, jobb_navn AS Name FROM jobb WHERE jobb_nr > 0 AND responsible_employee_id = @employeeId";
      return t.Connection.Query<JobNrAndName>(query, new {employeeId}, t.Transaction).AsList();
    }

    [Log]
    public List<JobNrAndName> ListJobsUserIsResponsibleForThatHaveResultsInPeriod(int employeeIdResponsible, DateTime startDate, DateTime endDate, ITransactionHelper t)
    {
      // Returns each job the employee is responsible for that has a daglig_resultat row from the
      // ResultatFraProsjektFordelingEllerTillegg source between startDate and endDate inclusive.
      // The row must also be on a date whose ansatt_dato row has ansatt_dato_fordelt_ferdig 1, for
      // a position not marked deleted. DISTINCT collapses the many result rows per job.
      var sql = $@"SELECT DISTINCT jobb.jobb_nr AS Nr, jobb.jobb_navn AS Name
                FROM daglig_resultat dr
                INNER JOIN employee_position p ON position_id = dr.ansatt_nr
                INNER JOIN ansatt_dato ad ON ad.dato = dr.dato AND ad.ansatt_nr = dr.ansatt_nr
                INNER JOIN jobb ON dr.jobb_nr=jobb.jobb_nr
                WHERE
                jobb.jobb_nr > 0 AND responsible_employee_id = @employeeIdResponsible
                AND dr.daglig_resultat_kommer_fra = {(int)ResultatRegistreringKommerFraEnum.ResultatFraProsjektFordelingEllerTillegg}
                AND dr.dato >= @startDate AND dr.dato <= @endDate AND ad.ansatt_dato_fordelt_ferdig = 1
                AND p.deleted = 0";
      // The source enum is written into the text as its integer, while the employee id and dates
      // are Dapper parameters. t must not be null.
      return t.Connection.Query<JobNrAndName>(sql, new {employeeIdResponsible, startDate, endDate }, t.Transaction).AsList();
    }

    [Log]
    public List<JobNrAndName> ListJobsUserIsResponsibleForThatHaveResults(int employeeId, ITransactionHelper transaction)
    {
      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;

      var result = new List<JobNrAndName>();

      // Filters by responsible_employee_id and jobb_nr > 0 only, the same rows as
      // ListJobsUserIsResponsibleFor. It goes through the data helper, so a null transaction is
      // allowed here.
      var sql = @"SELECT jobb_nr, jobb_navn FROM jobb WHERE jobb_nr > 0 AND responsible_employee_id = " + DataHelper.GetParameterName("employeeId");

      try
      {
        var parameters = new[] { DataHelper.GetParameter("employeeId", employeeId) };

        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql, parameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);

        var reader = new JobbListeReader(dr);

        while (dr.Read())
        {
          var jobNrAndName = new JobNrAndName(reader.JobbNr, reader.JobbNavn);
          result.Add(jobNrAndName);
        }
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }
      return result;
    }

    [Log]
    public List<Cargo.Jobb.JobbTerminalCargo> ListJobbTerminal(ITransactionHelper transaction)
    {
      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;

      var result = new List<JobbTerminalCargo>();

      // Reads all jobb_terminal rows, but only terminal address and work center are copied into
      // each cargo.
      var sql = @"SELECT * FROM jobb_terminal";

      try
      {
        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql);

        DataAccess.Jobb.JobbTerminalReader reader = new DataAccess.Jobb.JobbTerminalReader(dr);

        while (dr.Read())
        {
          var jobbTerminalCargo = new JobbTerminalCargo { TerminalAddress = reader.TerminalAddress, WorkCenter = reader.WorkCenter };
          result.Add(jobbTerminalCargo);
        }
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }
      return result;
    }

    [Log]
    public void RemoveAllJobResponsibilitiesForEmployeeId(int employeeId, ITransactionHelper t)
    {
      // Clears the responsible employee on every job that points to the employee; the jobs
      // themselves remain. t must not be null.
      var query = "UPDATE jobb SET responsible_employee_id = NULL WHERE responsible_employee_id = @employeeId";
      t.Connection.Execute(query, new { employeeId }, t.Transaction);
    }

    public void DeleteStempParForPositionOnSpecificDates(long positionId, List<DateTime> dates, ITransactionHelper transaction)
    {
      Log.TraceEntry(new { positionId, dates, transaction });

      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;
      string instance = @"dato in ({0})";
      // Deletes the position's stemp_par rows on the listed dates. ExpandInClause writes the dates
      // into the IN list text, and only positionId is bound as a parameter. Two dates give
      // ansatt_nr = (param) and (dato in (d1, d2)).
      string sql = string.Format("DELETE FROM stemp_par where ansatt_nr = " + DataHelper.GetParameterName("positionId") + " and ({0})", Felles.SQLHelper.ExpandInClause(instance, dates));
      try
      {
        var parameters = new IDataParameter[]
        {
          DataHelper.GetParameter("positionId", positionId),
        };

        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql, parameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }

      Log.TraceExit();
    }

    public void DeleteStempParResultaterForPositionOnSpecificDates(long positionId, List<DateTime> dates, ITransactionHelper transaction)
    {
      Log.TraceEntry(new { positionId, dates, transaction });

      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;
      string instance = @"dato in ({0})";
      // Same steps as the stemp_par delete above, applied to stemp_par_resultater.
      string sql = string.Format("DELETE FROM stemp_par_resultater where ansatt_nr = " + DataHelper.GetParameterName("positionId") + " and ({0})", Felles.SQLHelper.ExpandInClause(instance, dates));
      try
      {
        var parameters = new IDataParameter[]
        {
          DataHelper.GetParameter("positionId", positionId),
        };

        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql, parameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }

      Log.TraceExit();
    }

    public void AddStempPar(StempParCargo stempPar, ITransactionHelper transaction)
    {
      // Inserts one stemp_par row from the cargo. Dato passes through DateTime2dbDateTimeFormat,
      // and the other values are bound as they are.
      Log.TraceEntry(new { stempPar, transaction });

      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;

      var sql = "INSERT INTO stemp_par (ansatt_nr,dato,jobb_nr,stemp_par_inntid,stemp_par_inn_versjon,stemp_par_uttid,stemp_par_ut_versjon,stemp_par_start_dag,stemp_par_slutt_dag,stemp_par_antall,stemp_par_vrak) values (" +
        DataHelper.GetParameterName("AnsattNr") + "," +
        DataHelper.GetParameterName("Dato") + "," +
        DataHelper.GetParameterName("JobbNr") + "," +
        DataHelper.GetParameterName("StempParInntid") + "," +
        DataHelper.GetParameterName("StempParInnVersjon") + "," +
        DataHelper.GetParameterName("StempParUttid") + "," +
        DataHelper.GetParameterName("StempParUtVersjon") + "," +
        DataHelper.GetParameterName("StempParStartDag") + "," +
        DataHelper.GetParameterName("StempParSluttDag") + "," +
        DataHelper.GetParameterName("StempParAntall") + "," +
        DataHelper.GetParameterName("StempParVrak") + ")";

      try
      {
        var parameters = new IDataParameter[]
        {
          DataHelper.GetParameter("AnsattNr",stempPar.AnsattNr),
          DataHelper.GetParameter("Dato",DataHelper.DateTime2dbDateTimeFormat(stempPar.Dato)),
          DataHelper.GetParameter("JobbNr",stempPar.JobbNr),
          DataHelper.GetParameter("StempParInntid",stempPar.StempParInntid),
          DataHelper.GetParameter("StempParInnVersjon",stempPar.StempParInnVersjon),
          DataHelper.GetParameter("StempParUttid",stempPar.StempParUttid),
          DataHelper.GetParameter("StempParUtVersjon",stempPar.StempParUtVersjon),
          DataHelper.GetParameter("StempParStartDag",stempPar.StempParStartDag),
          DataHelper.GetParameter("StempParSluttDag",stempPar.StempParSluttDag),
          DataHelper.GetParameter("StempParAntall",stempPar.StempParAntall),
          DataHelper.GetParameter("StempParVrak",stempPar.StempParVrak)
        };

        // The INSERT runs through ExecuteReader, and the reader is closed without being read.
        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql, parameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }
      Log.TraceExit();
    }

    public void AddStempParResultat(StempParResultatCargo stempParResultat, ITransactionHelper transaction)
    {

      // Inserts one stemp_par_resultater row. Unlike AddStempPar, Dato is bound as the raw
      // DateTime, and the two flags pass through Bool2Int.
      Log.TraceEntry(new { stempParResultat, transaction });

      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;

      var sql = "INSERT INTO stemp_par_resultater (ansatt_nr,dato,jobb_nr,kategori_nr,stemp_par_inntid,stemp_par_res_resultat,stemp_par_res_godkjent,stemp_par_res_overfort,stemp_par_start_dag,stemp_par_res_resultat_min,stemp_par_res_antall,stemp_par_res_vrak) VALUES (" +
        DataHelper.GetParameterName("AnsattNr") + "," +
        DataHelper.GetParameterName("Dato") + "," +
        DataHelper.GetParameterName("JobbNr") + "," +
        DataHelper.GetParameterName("KategoriNr") + "," +
        DataHelper.GetParameterName("StempParInntid") + "," +
        DataHelper.GetParameterName("StempParResResultat") + "," +
        DataHelper.GetParameterName("StempParResGodkjent") + "," +
        DataHelper.GetParameterName("StempParResOverfort") + "," +
        DataHelper.GetParameterName("StempParStartDag") + "," +
        DataHelper.GetParameterName("StempParResResultatMin") + "," +
        DataHelper.GetParameterName("StempParResAntall") + "," +
        DataHelper.GetParameterName("StempParResVrak") + ")";

      try
      {
        var parameters = new IDataParameter[]
        {
          DataHelper.GetParameter("AnsattNr",stempParResultat.AnsattNr),
          DataHelper.GetParameter("Dato",stempParResultat.Dato),
          DataHelper.GetParameter("JobbNr",stempParResultat.JobbNr),
          DataHelper.GetParameter("KategoriNr",stempParResultat.KategoriNr),
          DataHelper.GetParameter("StempParInntid",stempParResultat.StempParInntid),
          DataHelper.GetParameter("StempParResResultat",stempParResultat.StempParResResultat),
          DataHelper.GetParameter("StempParResGodkjent",DataHelper.Bool2Int(stempParResultat.StempParResGodkjent)),
          DataHelper.GetParameter("StempParResOverfort",DataHelper.Bool2Int(stempParResultat.StempParResOverfort)),
          DataHelper.GetParameter("StempParStartDag",stempParResultat.StempParStartDag),
          DataHelper.GetParameter("StempParResResultatMin",stempParResultat.StempParResResultatMin),
          DataHelper.GetParameter("StempParResAntall",stempParResultat.StempParResAntall),
          DataHelper.GetParameter("StempParResVrak",stempParResultat.StempParResVrak)
        };

        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql, parameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
      }

      finally
      {
        if (dr != null)
          dr.Close();
      }
      Log.TraceExit();
    }

    public List<StempParCargo> ListStempParForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
    {
      Log.TraceEntry(new { positionId, fromDate, toDate, transaction });

      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;
      var result = new List<StempParCargo>();

      // BETWEEN includes both fromDate and toDate.
      string sql = "SELECT * FROM stemp_par WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") +
        " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");

      try
      {
        var parameters = new IDataParameter[]
        {
          DataHelper.GetParameter("positionId",positionId),
          DataHelper.GetParameter("fromDate",fromDate),
          DataHelper.GetParameter("toDate",toDate),
        };

        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql, parameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);

        StempParReader stempParReader = new StempParReader(dr);

        while (dr.Read())
        {
          // The constructor takes StempParStartDag before the in-version, which is not the column
          // order used in AddStempPar.
          var sp = new StempParCargo(stempParReader.AnsattNr, stempParReader.Dato, stempParReader.JobbNr,
                                  stempParReader.StempParInntid, stempParReader.StempParStartDag, stempParReader.StempParInnVersjon, stempParReader.StempParUttid,
                                  stempParReader.StempParUtVersjon, stempParReader.StempParSluttDag, stempParReader.StempParAntall, stempParReader.StempParVrak);
          result.Add(sp);
        }
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }
      Log.TraceExit(result);
      return result;
    }

    public List<StempParResultatCargo> ListStempParResultaterForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
    {
      Log.TraceEntry(new { positionId, fromDate, toDate, transaction });

      var dh = DataHelper.GetDataHelperObject();
      IDataReader dr = null;
      var result = new List<StempParResultatCargo>();

      string sql = "SELECT * FROM stemp_par_resultater WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                     " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");

      try
      {
        var parameters = new IDataParameter[]
        {
          DataHelper.GetParameter("positionId",positionId),
          DataHelper.GetParameter("fromDate",fromDate),
          DataHelper.GetParameter("toDate",toDate),
        };

        dr = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql, parameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);

        var stempParResReader = new DataAccess.Registrering.StempParResultatReader(dr);

        while (dr.Read())
        {
          // The final constructor argument is DateTime.MinValue, not a value read from the row.
          var sp = new StempParResultatCargo(stempParResReader.AnsattNr, stempParResReader.Dato, stempParResReader.JobbNr, stempParResReader.KategoriNr,
                stempParResReader.StempParInntid, stempParResReader.StempParResResultat, stempParResReader.StempParResGodkjent, stempParResReader.StempParResOverfort,
                stempParResReader.StempParStartDag, stempParResReader.StempParResResultatMin, stempParResReader.StempParResAntall, stempParResReader.StempParResVrak, DateTime.MinValue);
          result.Add(sp);
        }
      }
      finally
      {
        if (dr != null)
          dr.Close();
      }
      Log.TraceExit(result);
      return result;
    }

    #endregion
  }
}
