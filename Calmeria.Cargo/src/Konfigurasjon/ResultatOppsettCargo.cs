/*
 * Holds one category's result settings within a setup: category number and name, accumulation, sum
 * and display modes, and a flag with a date for counting totals from a given day. Unset numbers
 * start at int.MinValue (-2147483648), and the sum type starts at the Sum member's numeric value.
 * Setters for the modes, the id and the total-date members return early on an equal value and
 * otherwise raise the change flag. Equality compares only category number and setup id.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public class ResultatOppsettCargo : IAuditable, IEquatable<ResultatOppsettCargo>
	{
		private int _kategoriNr = -2147483648;
		private string _kategoriNavn;
		private int _akkumulertType = -2147483648;
		/// <summary>
		/// For an int-backed enum GetHashCode returns the underlying integer, so this stores the
		/// numeric value of SumTypeEnum.Sum.
		/// </summary>
		private int _sumType = SumTypeEnum.Sum.GetHashCode();
		private int _visningsModus = -2147483648;

		private int _oppsettId = -2147483648;
		private bool _totalFraDato;
		private DateTime _totalRegnesFraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private bool _isChanged;
		/// <summary>
		/// Decimal copy of the int.MinValue marker used for the other unset numbers.
		/// </summary>
		private decimal _limitForTotalsOfClassSecondary = -2147483648m;

		/// <summary>
		/// 
		/// </summary>
		public ResultatOppsettCargo()
		{ }

		/// <summary>
		/// 
		/// </summary>
		public ResultatOppsettCargo(int kategorinr, string kategorinavn, int akkumulerttype, int sumtype, int visningmodus, int oppsettid, bool totalfradato, DateTime totalregnesfradato, decimal limitForTotalsOfClassSecondary)
		{
			_kategoriNr = kategorinr;
			_kategoriNavn = kategorinavn;
			_akkumulertType = akkumulerttype;
			_sumType = sumtype;
			_visningsModus = visningmodus;
			_oppsettId = oppsettid;
			_totalFraDato = totalfradato;
			_totalRegnesFraDato = totalregnesfradato;
			_limitForTotalsOfClassSecondary = limitForTotalsOfClassSecondary;
			// Fields are written directly, so a cargo built from stored values starts unchanged.
			_isChanged = false;
		}

		/// <summary>
		/// 
		/// </summary>
		public decimal LimitForTotalsOfClassSecondary
		{
			get
			{
				return _limitForTotalsOfClassSecondary;
			}
			set
			{
				// No change tracking here, and the same holds for KategoriNr and KategoriNavn:
				// writing a new value leaves IsChanged as it was.
				_limitForTotalsOfClassSecondary = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int KategoriNr
		{
			get
			{
				return _kategoriNr;
			}
			set
			{
				_kategoriNr = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string KategoriNavn
		{
			get
			{
				return _kategoriNavn;
			}
			set
			{
				_kategoriNavn = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int AkkumulertType
		{
			get
			{
				return _akkumulertType;
			}
			set
			{
				if (value == _akkumulertType)
				{
					return;
				}

				_akkumulertType = value;
				_isChanged = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int SumType
		{
			get
			{
				return _sumType;
			}
			set
			{
				if (value == _sumType)
				{
					return;
				}

				_sumType = value;
				_isChanged = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int VisningsModus
		{
			get
			{
				return _visningsModus;
			}
			set
			{
				if (value == _visningsModus)
				{
					return;
				}

				_visningsModus = value;
				_isChanged = true;
			}
		}


		/// <summary>
		/// 
		/// </summary>
		public int OppsettId
		{
			get
			{
				return _oppsettId;
			}
			set
			{
				if (value == _oppsettId)
				{
					return;
				}

				_oppsettId = value;
				_isChanged = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool TotalFraDato
		{
			get
			{
				return _totalFraDato;
			}
			set
			{
				if (value == _totalFraDato)
				{
					return;
				}

				_totalFraDato = value;
				_isChanged = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public DateTime TotalRegnesFraDato
		{
			get
			{
				return _totalRegnesFraDato;
			}
			set
			{
				if (value == _totalRegnesFraDato)
				{
					return;
				}

				_totalRegnesFraDato = value;
				_isChanged = true;
			}
		}

		/// <summary>
		/// Returnerer sant dersom det er gjort endringer i cargoen
		/// </summary>
		public bool IsChanged
		{
			get
			{
				return _isChanged;
			}
			set
			{
				_isChanged = value;
			}
		}

		/// <summary>
		/// With other null, other?.KategoriNr is a null int?, and comparing an int with null gives
		/// false, so a null argument is never equal. Two cargos with the same category in the same
		/// setup are equal even when their modes differ.
		/// </summary>
		public bool Equals(ResultatOppsettCargo other)
		{
			return KategoriNr == other?.KategoriNr && OppsettId == other?.OppsettId;
		}

		/// <summary>
		/// Audit data is whatever GetProperties builds from this instance.
		/// </summary>
		public Dictionary<AuditLogDataKey, object> GetAuditData()
		{
			return this.GetProperties();
		}

		/// <summary>
		/// Empty array, so no property is left out of the audit data.
		/// </summary>
		public string[] ListPropertiesExcludedFromAudit()
		{
			return new string[] { };
		}
	}
}
