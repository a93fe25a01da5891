/*
 * Declares part of a partial service class: a public reason-text length limit of 40 and a
 * data-access object created with each instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Logging;
using Calmeria.DataAccess.Resultat;
using Calmeria.Cargo;
using SupportLibrary.Exceptions;
using SupportLibrary.Data;
using Calmeria.Cargo.Maintenance;
using Calmeria.Cargo.Resultat;

namespace Calmeria.Service
{
	[LogAttribute]
	public partial class ResultatKorreksjonsService : AbstractService
	{
		public const int MaxLengthForReasonText = 40;

		/// <summary>
		/// Readonly and set when the object is built, so each service object keeps the same
		/// data-access object for its whole life.
		/// </summary>
		private readonly ResultatKorreksjonSqlDb _resultatKorreksjonSqlDb = new ResultatKorreksjonSqlDb();

		public ResultatKorreksjonsService()
			: base()
		{

		}

	}
}
