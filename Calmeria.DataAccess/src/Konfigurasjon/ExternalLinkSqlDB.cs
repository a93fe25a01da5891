/*
 * Reads and writes rows of the external_link table and its link table external_link_funksjon
 * through DataHelper, and maps each result row to an ExternalLinkCargo. The two list methods build
 * their SQL and parameters and pass them to one private reader loop, while GetExternalLink maps a
 * single row in the same way. Writes go through ExecuteNonQuery, and the create, update and delete
 * methods that check the affected-row count turn a zero count into a CouldNotSaveDataException.
 * Each public method picks the transaction or standalone DataHelper overload per call, traces
 * entry and exit, and wraps a DbException in a fetch or save exception that carries a resource
 * name. No state is kept between calls apart from the shared logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Calmeria.Cargo.Konfigurasjon;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Konfigurasjon
{
    /// <summary>
    /// All members take an optional transaction: when it is null each statement runs on its own,
    /// otherwise it joins the caller's transaction.
    /// </summary>
    public class ExternalLinkSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// The logger is resolved once for the class by reflecting on the declaring type of the
        /// running member, and every instance and method writes its entry, exit and catch traces
        /// through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fills the {0} slot of one shared SELECT with an optional category filter and then hands
        /// reading, mapping and error wrapping to ListExternalLinks. Results come back with the
        /// highest external_link_id first.
        /// </summary>
        public List<ExternalLinkCargo> ListExternalLinksByLinkCategory(string linkCategoryId, ITransactionHelper transaction)
        {
            Log.TraceEntry(linkCategoryId, transaction);

            // The capacity of one matches the most this method adds. With a null category the
            // array handed on is empty, which suits a query with no placeholders.
            var parameters = new List<IDataParameter>(1);
            // {0} is replaced by either nothing or a WHERE clause; the text holds no other braces,
            // so string.Format stays valid.
            var sql = @"
            SELECT el.external_link_id, el.name, el.link, el.link_category_id, el.created, el.created_by, COALESCE(b.bruker_navn, '') AS created_by_name
            FROM external_link el
            LEFT JOIN bruker b ON el.created_by=b.bruker_id
            {0}
            ORDER BY el.external_link_id DESC";
            // A null category lists every link across all categories.
            if (linkCategoryId == null)
            {
                // Example: with a null category, {0} becomes an empty string, so only a blank line
                // sits between the join and the ORDER BY.
                sql = string.Format(sql, "");
            }
            else
            {
                // Only the parameter name is concatenated, never the value, so the category id
                // stays a bound parameter.
                sql = string.Format(sql, ("WHERE link_category_id = " + DataHelper.GetParameterName("linkCategoryId")));
                // The name given here must match the one passed to GetParameterName above, or the
                // placeholder in the WHERE clause has no value bound to it.
                parameters.Add(DataHelper.GetParameter("linkCategoryId", linkCategoryId));
            }
            // ToArray turns the list into the array form that the shared reader method takes.
            var externalLinks = ListExternalLinks(sql, parameters.ToArray(), transaction);

            Log.TraceExit(externalLinks);
            return externalLinks;
        }

        /// <summary>
        /// A link shows up once per matching user group, so DISTINCT collapses duplicates when the
        /// manager is in several groups with the same funksjon.
        /// </summary>
        public List<ExternalLinkCargo> ListManagerExternalLinksByCategoryAndManager(string managerId, string linkCategoryId, ITransactionHelper transaction)
        {
            // Both filters are always applied here. Unlike the category listing, there is no
            // branch that drops the category condition.
            Log.TraceEntry(managerId, linkCategoryId, transaction);

            // The parameter names must match the two GetParameterName calls in the WHERE clause
            // below.
            var parameters = new[]{DataHelper.GetParameter("managerId", managerId), DataHelper.GetParameter("linkCategoryId", linkCategoryId)};
            // A link is returned only when the manager belongs to a user group
            // (brukerbrukergruppe) that is granted (brukergruppefunksjon) a funksjon that the link
            // is tied to (external_link_funksjon). The LEFT JOIN to bruker still keeps links whose
            // creator has no matching user row, and COALESCE gives those an empty name.
            var sql = @"
            SELECT DISTINCT el.external_link_id, el.name, el.link, el.link_category_id, el.created, el.created_by, COALESCE(b.bruker_navn, '') AS created_by_name
            FROM external_link_funksjon elf
            JOIN external_link el ON elf.external_link_id=el.external_link_id
            JOIN brukergruppefunksjon bgf ON elf.funksjon_nr=bgf.funksjon_nr
            JOIN brukerbrukergruppe bbg ON bgf.brukergruppe_nr=bbg.brukergruppe_nr
            LEFT JOIN bruker b ON el.created_by=b.bruker_id
            WHERE bbg.bruker_id=" + DataHelper.GetParameterName("managerId") + " AND el.link_category_id=" + DataHelper.GetParameterName("linkCategoryId") + @"
            ORDER BY el.external_link_id DESC";
            // DbException wrapping and closing the reader happen inside ListExternalLinks, so this
            // method adds no try block of its own.
            var externalLinks = ListExternalLinks(sql, parameters, transaction);

            Log.TraceExit(externalLinks);
            return externalLinks;
        }

        /// <summary>
        /// Shared by both list methods; an empty result gives an empty list, not an exception.
        /// </summary>
        private List<ExternalLinkCargo> ListExternalLinks(string sql, IDataParameter[] parameters, ITransactionHelper transaction)
        {
            // A data helper is fetched on each call and is not kept on the instance.
            var dataHelper = DataHelper.GetDataHelperObject();
            // The reader is declared outside the try so the finally block can reach it. It stays
            // null if ExecuteReader throws, which is why Close is called through a
            // null-conditional.
            IDataReader reader = null;
            var externalLinks = new List<ExternalLinkCargo>();
            try
            {
                // A null transaction selects the overload that runs the query on its own.
                // Otherwise the reader runs inside the caller's transaction.
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // The wrapper is built before the first Read so the column indexes come from the
                // reader's schema.
                var readerWrapper = new ExternalLinkReader(reader);
                // Each Read moves to the next row, and the wrapper's properties then return the
                // values of that current row.
                while (reader.Read())
                {
                    var externalLink = new ExternalLinkCargo
                    {
                        ExternalLinkId = readerWrapper.ExternalLinkId,
                        Name = readerWrapper.Name,
                        Link = readerWrapper.Link,
                        LinkCategoryId = readerWrapper.LinkCategoryId,
                        Created = readerWrapper.Created,
                        CreatedBy = readerWrapper.CreatedBy,
                        CreatedByName = readerWrapper.CreatedByName
                    };
                    // Rows are added in reader order, so the list keeps the ORDER BY of the SQL
                    // that was passed in.
                    externalLinks.Add(externalLink);
                }
                // Returning from inside the try still runs the finally block, so the reader is
                // closed before the caller gets the list.
                return externalLinks;
            }
            catch (DbException ex)
            {
                // Only a DbException is traced and wrapped. Any other exception type passes
                // through unchanged, and the finally block still closes the reader.
                Log.TraceCatch(ex);
                // The original DbException is kept as the inner exception, and ResourceName
                // identifies the message resource to use for the error.
                throw new CouldNotFetchDataException("Failed to list external links.", ex)
                    {ResourceName = "WinTidFM_Generell_KlarteIkkeHenteData"};
            }
            finally
            {
                // Closed in finally so the connection is released on both success and failure.
                reader?.Close();
            }
        }

        /// <summary>
        /// Returns one fully mapped link or throws. Callers that need to test whether a link exists
        /// must catch CouldNotFetchDataException.
        /// </summary>
        public ExternalLinkCargo GetExternalLink(int externalLinkId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLinkId);

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The column list matches the list queries, so ExternalLinkReader finds the same
            // columns here.
            var sql = @"
            SELECT el.external_link_id, el.name, el.link, el.link_category_id, el.created, el.created_by, COALESCE(b.bruker_navn, '') AS created_by_name
            FROM external_link el
            LEFT JOIN bruker b ON el.created_by=b.bruker_id
            WHERE el.external_link_id=" + DataHelper.GetParameterName("externalLinkId");
            try
            {
                // The id is bound as a parameter under the same name as the placeholder in the
                // WHERE clause.
                var parameters = new[]{DataHelper.GetParameter("externalLinkId", externalLinkId)};
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // As in ListExternalLinks, the wrapper is built from the reader before the first
                // Read.
                var readerWrapper = new ExternalLinkReader(reader);
                // A missing row is reported as a fetch failure rather than returning null, so
                // callers never get a null link.
                if (!reader.Read())
                {
                    // This exception is thrown inside the try but is not a DbException, so the
                    // catch below lets it pass unchanged while the finally block still closes the
                    // reader.
                    throw new CouldNotFetchDataException($"External link not found: {externalLinkId}")
                        {ResourceName = "WinTidFM_Generell_KlarteIkkeHenteData"};
                }
                // Only the first row is mapped. Any further rows are left unread and discarded
                // when the reader is closed.
                var externalLink = new ExternalLinkCargo
                {
                    ExternalLinkId = readerWrapper.ExternalLinkId,
                    Name = readerWrapper.Name,
                    Link = readerWrapper.Link,
                    LinkCategoryId = readerWrapper.LinkCategoryId,
                    Created = readerWrapper.Created,
                    CreatedBy = readerWrapper.CreatedBy,
                    CreatedByName = readerWrapper.CreatedByName
                };

                Log.TraceExit(externalLink);
                return externalLink;
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                throw new CouldNotFetchDataException($"Failed to get external link: {externalLinkId}", ex)
                    {ResourceName = "WinTidFM_Generell_KlarteIkkeHenteData"};
            }
            finally
            {
                reader?.Close();
            }
        }

        /// <summary>
        /// Inserts one link and returns the key the database assigned to it. The ExternalLinkId on
        /// the cargo passed in is not used.
        /// </summary>
        public int CreateExternalLink(ExternalLinkCargo externalLink, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLink, transaction);

            // The INSERT and the SELECT that assigns the output parameter are sent together as one
            // text command.
            var dataHelper = DataHelper.GetDataHelperObject();
            // The new key is read back with @@IDENTITY in the same batch into the output
            // parameter.
            string sql = "INSERT INTO external_link (name, link, link_category_id, created, created_by)"
                         + " VALUES (" + DataHelper.GetParameterName("Name") + ", " + DataHelper.GetParameterName("Link")
                         + ", " + DataHelper.GetParameterName("LinkCategoryId") + ", " + DataHelper.GetParameterName("Created")
                         + ", " + DataHelper.GetParameterName("CreatedBy") + ") SELECT " + DataHelper.GetParameterName("output") + " = @@IDENTITY";
            try
            {
                // The output parameter is a four-byte int whose value is filled in after
                // execution. It is read only after the count check below.
                var outputParameter = DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output);
                // CreatedBy goes through NullToDbNull so that a link without a creator is stored
                // as a database NULL, while the other values are passed as they are.
                var parameters = new[]{
                    DataHelper.GetParameter("Name", externalLink.Name),
                    DataHelper.GetParameter("Link", externalLink.Link),
                    DataHelper.GetParameter("LinkCategoryId", externalLink.LinkCategoryId),
                    DataHelper.GetParameter("Created", externalLink.Created),
                    DataHelper.GetParameter("CreatedBy", DataHelper.NullToDbNull(externalLink.CreatedBy)),
                    outputParameter };
                // The count is the affected-row figure that the helper's ExecuteNonQuery reports
                // for the whole batch.
                int count = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                // Zero affected rows is treated as a failed save even when the database raised no
                // error.
                if (count == 0)
                {
                    throw new CouldNotSaveDataException($"External link not inserted: {externalLink}")
                        {ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData"};
                }
                // The unboxing cast assumes the output parameter was filled with an int; it throws
                // if the value is DBNull.
                var newExternalLinkId = (int)outputParameter.Value;

                Log.TraceExit(newExternalLinkId);
                // The returned id can be passed to CreateReferenceBetweenExternalLinkAndFunksjon
                // within the same transaction.
                return newExternalLinkId;
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                // The cargo is formatted into the message through its string conversion, and the
                // DbException is kept as the inner exception.
                throw new CouldNotSaveDataException($"Failed to insert external link: {externalLink}", ex)
                    { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
            }
        }

        /// <summary>
        /// Writes every column of one existing link, matched by its id, and returns nothing on
        /// success.
        /// </summary>
        public void UpdateExternalLink(ExternalLinkCargo externalLink, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLink, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            // Every column is overwritten, including created and created_by, so callers must pass
            // the stored values to keep them.
            string sql = @"
            UPDATE external_link
            SET name=" + DataHelper.GetParameterName("Name") + ", link=" + DataHelper.GetParameterName("Link")
                         + ", link_category_id=" + DataHelper.GetParameterName("LinkCategoryId")
                         + ", created=" + DataHelper.GetParameterName("Created")
                         + ", created_by=" + DataHelper.GetParameterName("CreatedBy")
                         + @"
            WHERE external_link_id=" + DataHelper.GetParameterName("ExternalLinkId");
            try
            {
                // ExternalLinkId.Value is read, so the cargo must already carry the id of a stored
                // link.
                var parameters = new[]{
                    DataHelper.GetParameter("Name", externalLink.Name),
                    DataHelper.GetParameter("Link", externalLink.Link),
                    DataHelper.GetParameter("LinkCategoryId", externalLink.LinkCategoryId),
                    DataHelper.GetParameter("Created", externalLink.Created),
                    DataHelper.GetParameter("CreatedBy", DataHelper.NullToDbNull(externalLink.CreatedBy)),
                    DataHelper.GetParameter("ExternalLinkId", externalLink.ExternalLinkId.Value) };
                // Inside a caller's transaction, the UPDATE stays uncommitted until the caller
                // commits.
                int count = transaction == null
                        ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                        : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                // A zero count means no row had that id, and it is reported as a save failure with
                // the "not found" text.
                if (count == 0)
                {
                    throw new CouldNotSaveDataException($"External link not found: {externalLink}")
                        {ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData"};
                }

                Log.TraceExit();
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                throw new CouldNotSaveDataException($"Failed to update external link: {externalLink}", ex)
                    {ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData"};
            }
        }

        /// <summary>
        /// Removes one link row by id; the existing note covers rows that still point at it.
        /// </summary>
        public void DeleteExternalLink(int externalLinkId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLinkId, transaction);

            // Each delete method builds its own helper and command instead of sharing code with
            // the others.
            var dataHelper = DataHelper.GetDataHelperObject();
            // Rows in external_link_funksjon that point at this link are not removed by this
            // statement.
            var sql = "DELETE FROM external_link WHERE external_link_id=" + DataHelper.GetParameterName("externalLinkId");
            try
            {
                // The parameter name matches the placeholder built into the DELETE statement
                // above.
                var parameters = new[] {DataHelper.GetParameter("externalLinkId", externalLinkId)};
                int count = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                // Zero rows deleted means the id did not exist and is reported as an error, so a
                // repeated delete fails.
                if (count == 0)
                {
                    throw new CouldNotSaveDataException($"External link not found: {externalLinkId}")
                        {ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData"};
                }

                Log.TraceExit();
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                throw new CouldNotSaveDataException($"Failed to delete external link: {externalLinkId}", ex)
                    {ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData"};
            }
        }

        /// <summary>
        /// Adds one pair row that ties a link to a funksjon. This pair is what the manager query
        /// and the permission count join through.
        /// </summary>
        public void CreateReferenceBetweenExternalLinkAndFunksjon(int externalLinkId, int funksjonNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLinkId, funksjonNr, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            var sql = "INSERT INTO external_link_funksjon (external_link_id, funksjon_nr) VALUES ("
                      + DataHelper.GetParameterName("externalLinkId") + ", " + DataHelper.GetParameterName("funksjonNr") + ")";
            try
            {
                // Both keys are bound as parameters, in the same order as the column list of the
                // INSERT.
                var parameters = new[] { DataHelper.GetParameter("externalLinkId", externalLinkId), DataHelper.GetParameter("funksjonNr", funksjonNr) };
                // The row count is not checked, so a duplicate pair fails only if the database
                // rejects it.
                if (transaction != null)
                {
                    // An if/else is used here instead of a ternary because the row count is not
                    // needed.
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                // Exit is traced only when the insert returned without a DbException.
                Log.TraceExit();
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                throw new CouldNotSaveDataException($"Failed to create reference between external link and funksjon: {externalLinkId} {funksjonNr}", ex)
                    { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
            }
        }

        /// <summary>
        /// Removes every funksjon pair of the link in one statement, not a single chosen pair.
        /// </summary>
        public void DeleteReferenceBetweenExternalLinkAndFunksjon(int externalLinkId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLinkId, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            // The filter is on external_link_id alone, so every funksjon tied to the link is
            // removed at once.
            var sql = "DELETE FROM external_link_funksjon WHERE external_link_id=" + DataHelper.GetParameterName("externalLinkId");
            try
            {
                var parameters = new[] { DataHelper.GetParameter("externalLinkId", externalLinkId) };
                // The count equals the number of pair rows removed. For example, a link tied to
                // two funksjon numbers gives 2.
                int count = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                // Throws when the link has no references, so calling it for a link never tied to a
                // funksjon fails.
                if (count == 0)
                {
                    throw new CouldNotSaveDataException($"External link not found: {externalLinkId}")
                        {ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData"};
                }
                Log.TraceExit();
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                throw new CouldNotSaveDataException($"Failed to delete references between external link and funksjon: {externalLinkId}", ex)
                    {ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData"};
            }
        }

        /// <summary>
        /// Returns a single funksjon number for the link, using the behaviour of ExecuteScalar
        /// described below.
        /// </summary>
        public int GetFunksjonNrForExternalLink(int externalLinkId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLinkId, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            // There is no ORDER BY, so when several rows match, the query does not fix which one
            // comes first.
            string sql = "SELECT funksjon_nr FROM external_link_funksjon WHERE external_link_id=" + DataHelper.GetParameterName("externalLinkId");
            try
            {
                // The id is bound under the same name as the placeholder in the WHERE clause.
                var parameters = new[] { DataHelper.GetParameter("externalLinkId", externalLinkId) };
                // ExecuteScalar returns only the first row; with several references this gives one
                // of them, and with none Convert.ToInt32(null) yields 0.
                var funksjonNr = Convert.ToInt32(transaction == null
                    ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                    : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));

                Log.TraceExit(funksjonNr);
                return funksjonNr;
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                // Whatever the exception type, the resource name marks this as a failure to fetch
                // data.
                throw new CouldNotSaveDataException($"Failed to get funksjon_nr for external link: {externalLinkId}", ex)
                    {ResourceName = "WinTidFM_Generell_KlarteIkkeHenteData"};
            }
        }

        /// <summary>
        /// Example: a link tied to one funksjon that is granted to three user groups gives 3, and a
        /// link tied to two funksjon numbers sums the grants of both.
        /// </summary>
        public int GetAppliedPermissionsCountForExternalLink(int externalLinkId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLinkId, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            // Counts the user group grants of the link's funksjon; 0 means no user group can see
            // the link through it.
            string sql = @"
            SELECT COUNT(*) FROM external_link_funksjon elf
            JOIN brukergruppefunksjon bgf ON elf.funksjon_nr=bgf.funksjon_nr
            WHERE external_link_id=" + DataHelper.GetParameterName("externalLinkId");
            try
            {
                var parameters = new[] { DataHelper.GetParameter("externalLinkId", externalLinkId) };
                // COUNT(*) without GROUP BY returns one row even when nothing matches, so the
                // scalar is a number and the conversion yields 0 for a link with no grants.
                var funksjonNr = Convert.ToInt32(transaction == null
                    ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                    : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));

                Log.TraceExit(funksjonNr);
                // The value returned is the count from the query above, despite the variable name.
                return funksjonNr;
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                throw new CouldNotSaveDataException($"Failed to get applied permission count for external link: {externalLinkId}", ex)
                    {ResourceName = "WinTidFM_Generell_KlarteIkkeHenteData"};
            }
        }
    }
}
