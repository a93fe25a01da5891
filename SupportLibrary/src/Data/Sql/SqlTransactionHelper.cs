/*
 * Holds one lazily opened SqlConnection and one lazily begun transaction for a unit of work.
 * Commit and Abort only set flags. FinalizeTransaction then rolls back if aborted, otherwise
 * commits, and in both cases closes the connection. The transaction begins on the first read of
 * Transaction, using IsoLevel as it is at that moment.
 */
using System;
using System.Xml;
using SupportLibrary.Configuration;
using Calmeria.Cargo.Shared;
using System.Data;
using Microsoft.Data.SqlClient;

namespace SupportLibrary.Data.Sql
{
	public sealed class SqlTransactionHelper : TransactionHelperBase, ITransactionHelper
	{
		#region Members
		/// <summary>
		/// Changing IsoLevel after Transaction has been read has no effect on the open transaction.
		/// </summary>
		public IsolationLevel IsoLevel { get; set; } = _defaultIsolationLevel;
		private static readonly IsolationLevel _defaultIsolationLevel = IsolationLevel.ReadCommitted;
		private SqlConnection _cn;
		private IDbTransaction _trans;
		#endregion

		#region Constructor
		public SqlTransactionHelper(): base(new DefaultTaskHandler()){}
		#endregion

		#region Private Methods
		private void Close()
		{
		    if ( _cn != null ) { _cn.Close (); _cn.Dispose (); }
		    _cn = null;
		}
		#endregion

		#region ITransactionHelper Members
		public void Commit()
		{
			// Only marks intent; FinalizeTransaction checks IsAborted alone, so Abort wins even
			// when Commit was also called.
			IsCommitted = true;
		}

		public void Abort()
		{
			IsAborted = true;
		}
		#endregion

		#region Overrides
		public void FinalizeTransaction()
		{
			if ( IsAborted ) FinalRollback();
		    else FinalCommit();
		}

		private void FinalCommit()
		{
		    if ( _trans != null )
		    {
		        // This throws before committing, leaving _trans set and the connection open.
		        if ( DataHelper.TestRunning ) throw new InvalidOperationException ( "Tests dont allow committing to the db!" );
		        _trans.Commit ();
		        _trans = null;
		    }
		    // OnTransactionCompletion runs only on the commit path and not after rollback; it runs
		    // even when no transaction was ever begun.
		    OnTransactionCompletion();
			Close ();
		}

		public void FinalRollback()
		{
			if (_trans != null)
			{
				_trans.Rollback();
				_trans = null;
			}
			Close ();
		}
		#endregion

		#region ITransactionHelper-implementation
		public IDbConnection Connection
		{
			get
			{
				if ( _cn == null )
				{
					// Takes its connection string from the SqlDataHelper singleton and opens the
					// connection on first access; Close resets it to null, so the next access
					// opens a new one.
					_cn = new SqlConnection(SqlDataHelper.GetInstance().ConnectionString);
					_cn.Open ();
				}
				return _cn;
			}
		}

		public IDbTransaction Transaction
			=> _trans ?? ( _trans = Connection.BeginTransaction ( IsoLevel ) );

		public bool IsAborted { get; private set; }

		public bool IsCommitted { get; private set; }
		#endregion

		#region IConfigurable Members
		public  void LoadConfiguration( XmlNode configurationNode ) {}
		#endregion
	}
}
