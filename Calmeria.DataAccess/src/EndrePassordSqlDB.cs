/*
 * Changes a user's password with a single UPDATE. The UPDATE only matches when the user name,
 * compared without regard to case, and the current password both agree with the stored row. The
 * statement runs either on its own or inside a caller's transaction. A database error, or an
 * update that touches no row, ends in ChangePasswordFailedException.
 */
using System.Data;
using System.Data.Common;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;

namespace Calmeria.DataAccess
{
   /// <summary>
   /// Klasse for bytte av passord i databasen
   /// </summary>
   public class EndrePassordSqlDB : AbstractDataAccess
   {
      private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EndrePassordSqlDB));


      /// <summary>
      /// Initializes a new instance of the <see cref="EndrePassordSqlDB"/> class.
      /// </summary>
      public EndrePassordSqlDB()
      {
         Log.TraceEntry();

         Log.TraceExit();
      }

      /// <summary>
      /// Endrer personens passord.
      /// </summary>
      /// <param name="brukernavn">The brukernavn.</param>
      /// <param name="gammeltPassord">Det gamle passordet.</param>
      /// <param name="nyttPassord">Det nye passordet.</param>
      /// <param name="transaction">The transaction.</param>
      /// <exception cref="Calmeria.Cargo.ChangePasswordFailedException">eil oppsto ved endring av passord: Brukernavn=" + brukernavn + "Feilmelding:" + e.Message</exception>
      public void EndrePassord(string brukernavn, string gammeltPassord, string nyttPassord, ITransactionHelper transaction)
      {
         // Only the user name and transaction are traced; neither password is passed to the log.
         Log.TraceEntry(brukernavn, transaction);

         // Placeholder names come from DataHelper.GetParameterName so they follow the provider's
         // syntax; lower() on both sides makes "User1" and "user1" match the same row.
         var sqlString =
            "UPDATE ansatt SET logginn_passord=" + DataHelper.GetParameterName("nyttPassord") +
            " WHERE lower(logginn_brukernavn)= lower(" + DataHelper.GetParameterName("brukernavn") +
            ") AND logginn_passord=" + DataHelper.GetParameterName("gammeltPassord");

         int count;

         try
         {
            var dataHelper = DataHelper.GetDataHelperObject();
            // Parameters are listed in the order their placeholders appear in the SQL, which
            // matters if the provider binds them by position.
            var dataParameters = new IDataParameter[]  {
                                          DataHelper.GetParameter("nyttPassord", nyttPassord),
                                          DataHelper.GetParameter("brukernavn", brukernavn)
                                          ,DataHelper.GetParameter("gammeltPassord", gammeltPassord)
                                       };


            // With no transaction the helper runs the statement by itself; otherwise it runs
            // inside the caller's transaction, whose commit or rollback stays with the caller.
            if (transaction == null)
            {
               count = dataHelper.ExecuteNonQuery(CommandType.Text, sqlString, dataParameters);
            }
            else
            {
               count = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlString, dataParameters);
            }
         }
         catch (DbException e)
         {
            // Only DbException is wrapped; the new exception carries the database message in its
            // text but not the original exception object.
            throw new ChangePasswordFailedException("eil oppsto ved endring av passord: Brukernavn=" + brukernavn + "Feilmelding:" + e.Message);
         }

         // Zero rows means no user with that name and old password; if several rows match, all of
         // them are updated and no error is raised.
         if (count <= 0)
         {
            throw new ChangePasswordFailedException("Feil oppsto ved endring av passord. Passord ble ikke endret");
         }
      }
   }
}
