/*
 * Serializable container of forty counters for one SSB report, with no logic or change tracking.
 * The counters form four groups (employees, occurrences, absence days and hours), and each group
 * has Men, Women, Other, NotSpecified and Total values, each with a 13 variant. Counts of
 * employees and occurrences are ints; days and hours are doubles, so they can hold fractions. The
 * object is filled either through the forty-argument constructor or property by property.
 */
using System;

namespace Calmeria.Cargo
{
	/// <summary>
	/// En Cargo-klasse representerer en datatransportklasse.
	/// I dette tilfellet inneholder klassen informasjon om en enkelt SSB-rapport.
	/// </summary>
	[Serializable]
	public class SSBReportCargo
	{
		#region Constructors and Finalizers

		/// <summary>
		/// All forty properties keep their defaults, 0 for the ints and 0.0 for the doubles, until
		/// they are set.
		/// </summary>
		public SSBReportCargo()
		{
			
		}

		/// <summary>
		/// Parameters are positional and ordered group by group (employees, occurrences, absence
		/// days, hours), each as Men, Men13, Women, Women13, Other, Other13, NotSpecified,
		/// NotSpecified13, Total, Total13. Arguments of the same type can be swapped with no
		/// compile error, so a caller must follow exactly this order.
		/// </summary>
		public SSBReportCargo(int numEmployeesMen, int numEmployeesMen13, int numEmployeesWomen, int numEmployeesWomen13,
												int numEmployeesOther, int numEmployeesOther13, int numEmployeesNotSpecified, int numEmployeesNotSpecified13,
												int numEmployeesTotal, int numEmployeesTotal13, int numOccurrencesMen, int numOccurrencesMen13,
												int numOccurrencesWomen, int numOccurrencesWomen13, int numOccurrencesOther,
												int numOccurrencesOther13, int numOccurrencesNotSpecified, int numOccurrencesNotSpecified13,
												int numOccurrencesTotal, int numOccurrencesTotal13, double numAbsenceDaysMen, double numAbsenceDaysMen13,
												double numAbsenceDaysWomen, double numAbsenceDaysWomen13, double numAbsenceDaysOther,
												double numAbsenceDaysOther13, double numAbsenceDaysNotSpecified, double numAbsenceDaysNotSpecified13,
												double numAbsenceDaysTotal, double numAbsenceDaysTotal13, double numHoursMen, double numHoursMen13,
												double numHoursWomen, double numHoursWomen13, double numHoursOther, double numHoursOther13,
												double numHoursNotSpecified, double numHoursNotSpecified13, double numHoursTotal,
												double numHoursTotal13)
		{
			// Each argument is copied straight to the property of the same name. Totals are stored
			// as given; nothing here sums or checks them against the Men, Women, Other and
			// NotSpecified values.
			NumEmployeesMen = numEmployeesMen;
			NumEmployeesMen13 = numEmployeesMen13;
			NumEmployeesWomen = numEmployeesWomen;
			NumEmployeesWomen13 = numEmployeesWomen13;
			NumEmployeesOther = numEmployeesOther;
			NumEmployeesOther13 = numEmployeesOther13;
			NumEmployeesNotSpecified = numEmployeesNotSpecified;
			NumEmployeesNotSpecified13 = numEmployeesNotSpecified13;
			NumEmployeesTotal = numEmployeesTotal;
			NumEmployeesTotal13 = numEmployeesTotal13;
			NumOccurrencesMen = numOccurrencesMen;
			NumOccurrencesMen13 = numOccurrencesMen13;
			NumOccurrencesWomen = numOccurrencesWomen;
			NumOccurrencesWomen13 = numOccurrencesWomen13;
			NumOccurrencesOther = numOccurrencesOther;
			NumOccurrencesOther13 = numOccurrencesOther13;
			NumOccurrencesNotSpecified = numOccurrencesNotSpecified;
			NumOccurrencesNotSpecified13 = numOccurrencesNotSpecified13;
			NumOccurrencesTotal = numOccurrencesTotal;
			NumOccurrencesTotal13 = numOccurrencesTotal13;
			NumAbsenceDaysMen = numAbsenceDaysMen;
			NumAbsenceDaysMen13 = numAbsenceDaysMen13;
			NumAbsenceDaysWomen = numAbsenceDaysWomen;
			NumAbsenceDaysWomen13 = numAbsenceDaysWomen13;
			NumAbsenceDaysOther = numAbsenceDaysOther;
			NumAbsenceDaysOther13 = numAbsenceDaysOther13;
			NumAbsenceDaysNotSpecified = numAbsenceDaysNotSpecified;
			NumAbsenceDaysNotSpecified13 = numAbsenceDaysNotSpecified13;
			NumAbsenceDaysTotal = numAbsenceDaysTotal;
			NumAbsenceDaysTotal13 = numAbsenceDaysTotal13;
			NumHoursMen = numHoursMen;
			NumHoursMen13 = numHoursMen13;
			NumHoursWomen = numHoursWomen;
			NumHoursWomen13 = numHoursWomen13;
			NumHoursOther = numHoursOther;
			NumHoursOther13 = numHoursOther13;
			NumHoursNotSpecified = numHoursNotSpecified;
			NumHoursNotSpecified13 = numHoursNotSpecified13;
			NumHoursTotal = numHoursTotal;
			NumHoursTotal13 = numHoursTotal13;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Employee counts are declared in the same order as the constructor parameters.
		/// </summary>
		public int NumEmployeesMen { get; set; }

		public int NumEmployeesMen13 { get; set; }

		public int NumEmployeesWomen { get; set; }

		public int NumEmployeesWomen13 { get; set; }

		public int NumEmployeesOther { get; set; }

		public int NumEmployeesOther13 { get; set; }

		public int NumEmployeesNotSpecified { get; set; }

		public int NumEmployeesNotSpecified13 { get; set; }

		public int NumEmployeesTotal { get; set; }

		public int NumEmployeesTotal13 { get; set; }

		/// <summary>
		/// From here on the declaration order differs from the constructor order, with Other and
		/// NotSpecified before Women, so matching by position against the property list gives wrong
		/// pairings.
		/// </summary>
		public int NumOccurrencesMen { get; set; }

		public int NumOccurrencesOther { get; set; }

		public int NumOccurrencesNotSpecified { get; set; }

		public int NumOccurrencesMen13 { get; set; }

		public int NumOccurrencesWomen { get; set; }

		public int NumOccurrencesWomen13 { get; set; }

		public int NumOccurrencesOther13 { get; set; }

		public int NumOccurrencesNotSpecified13 { get; set; }

		public int NumOccurrencesTotal { get; set; }

		public int NumOccurrencesTotal13 { get; set; }

		/// <summary>
		/// Absence days are doubles and keep fractional parts exactly as supplied; nothing here
		/// rounds them.
		/// </summary>
		public double NumAbsenceDaysMen { get; set; }

		public double NumAbsenceDaysOther { get; set; }

		public double NumAbsenceDaysNotSpecified { get; set; }

		public double NumAbsenceDaysMen13 { get; set; }

		public double NumAbsenceDaysOther13 { get; set; }

		public double NumAbsenceDaysNotSpecified13 { get; set; }

		public double NumAbsenceDaysWomen { get; set; }

		public double NumAbsenceDaysWomen13 { get; set; }

		public double NumAbsenceDaysTotal { get; set; }

		public double NumAbsenceDaysTotal13 { get; set; }

		/// <summary>
		/// Hours follow the same declaration order as absence days: Men, Other, NotSpecified, their
		/// 13 variants, then Women and the Totals.
		/// </summary>
		public double NumHoursMen { get; set; }

		public double NumHoursOther { get; set; }

		public double NumHoursNotSpecified { get; set; }

		public double NumHoursMen13 { get; set; }

		public double NumHoursOther13 { get; set; }

		public double NumHoursNotSpecified13 { get; set; }
		
		public double NumHoursWomen { get; set; }

		public double NumHoursWomen13 { get; set; }

		public double NumHoursTotal { get; set; }

		/// <summary>
		/// Last of the forty properties; each one has a matching constructor parameter.
		/// </summary>
		public double NumHoursTotal13 { get; set;}

		#endregion
	}

}
