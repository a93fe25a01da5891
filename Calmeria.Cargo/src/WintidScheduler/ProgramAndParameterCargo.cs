/*
 * Describes a program that can be listed and run, with an id, a display name, a run name and nine
 * parameter slots, each holding a field kind and an optional label. Id, DisplayName and
 * ProgramName are aliases over the IDisplayItem properties Value, DisplayText and ProgramRunName,
 * so the same storage is reached through two names. The parameterless constructor marks the object
 * as new, while the full constructor leaves IsNew false. Outside code can write only DisplayName
 * and ProgramName, and neither of them changes IsChanged.
 */
using System;
using System.Linq;

namespace Calmeria.Cargo.WintidScheduler
{
	/// <summary>
	/// Just to make it easier to add new programs to the dashboard.
	/// </summary>
	[Serializable]
	public class ProgramAndParameterCargo : Felles.IPersistable, Felles.IDisplayItem
	{
		/// <summary>
		/// Only IsNew is set here: Value becomes 0, the strings stay null and each parameter slot
		/// keeps the enum's zero value.
		/// </summary>
		public ProgramAndParameterCargo()
		{
			IsNew = true;
		}

		/// <summary>
		/// Omitted slots default to Disabled with null labels; for example, (5, "X", "run", p1)
		/// leaves parameters 2 to 9 Disabled. IsNew stays false here.
		/// </summary>
		public ProgramAndParameterCargo(int id, string displayName, string programName, ProgramParameterFieldEnum parameter1 = ProgramParameterFieldEnum.Disabled, ProgramParameterFieldEnum parameter2 = ProgramParameterFieldEnum.Disabled, ProgramParameterFieldEnum parameter3 = ProgramParameterFieldEnum.Disabled, ProgramParameterFieldEnum parameter4 = ProgramParameterFieldEnum.Disabled, ProgramParameterFieldEnum parameter5 = ProgramParameterFieldEnum.Disabled, ProgramParameterFieldEnum parameter6 = ProgramParameterFieldEnum.Disabled, ProgramParameterFieldEnum parameter7 = ProgramParameterFieldEnum.Disabled, ProgramParameterFieldEnum parameter8 = ProgramParameterFieldEnum.Disabled, ProgramParameterFieldEnum parameter9 = ProgramParameterFieldEnum.Disabled, string parameter1DisplayName = null, string parameter2DisplayName = null, string parameter3DisplayName = null, string parameter4DisplayName = null, string parameter5DisplayName = null, string parameter6DisplayName = null, string parameter7DisplayName = null, string parameter8DisplayName = null, string parameter9DisplayName = null)
		{
			Value = id;
			DisplayText = displayName;
			ProgramName = programName;
			Parameter1 = parameter1;
			Parameter2 = parameter2;
			Parameter3 = parameter3;
			Parameter4 = parameter4;
			Parameter5 = parameter5;
			Parameter6 = parameter6;
			Parameter7 = parameter7;
			Parameter8 = parameter8;
			Parameter9 = parameter9;
			Parameter1DisplayName = parameter1DisplayName;
			Parameter2DisplayName = parameter2DisplayName;
			Parameter3DisplayName = parameter3DisplayName;
			Parameter4DisplayName = parameter4DisplayName;
			Parameter5DisplayName = parameter5DisplayName;
			Parameter6DisplayName = parameter6DisplayName;
			Parameter7DisplayName = parameter7DisplayName;
			Parameter8DisplayName = parameter8DisplayName;
			Parameter9DisplayName = parameter9DisplayName;

			// Set explicitly; nothing in this class ever sets the flag to true.
			IsChanged = false;
		}

		#region "Enrichment of IPersistable interface"
		public bool IsChanged { get; private set; }

		/// <summary>True if still not persisted to the database</summary>
		public bool IsNew { get; private set; }

		/// <summary>Collected from IDisplayItem's "Value"</summary>
		public int Id
		{
			// Reads Value directly, so Id and Value always agree.
			get { return Value; }
		}

		/// <summary>Collected from IDisplayItem's DisplayText</summary>
		public string DisplayName
		{
			get { return DisplayText; }
			// Writing the name changes DisplayText and therefore ToString, but leaves IsChanged as
			// it is.
			set { DisplayText = value; }
		}

		public string ProgramName
		{
			// Forwards to ProgramRunName, which has a private setter, so this is the public way to
			// change it.
			get { return ProgramRunName; }
			set { ProgramRunName = value; }
		}

		#endregion

		#region "Enrichment of Parameter information"

		public ProgramParameterFieldEnum Parameter1 { get; private set; }
		public ProgramParameterFieldEnum Parameter2 { get; private set; }
		public ProgramParameterFieldEnum Parameter3 { get; private set; }
		public ProgramParameterFieldEnum Parameter4 { get; private set; }
		public ProgramParameterFieldEnum Parameter5 { get; private set; }
		public ProgramParameterFieldEnum Parameter6 { get; private set; }
		public ProgramParameterFieldEnum Parameter7 { get; private set; }
		public ProgramParameterFieldEnum Parameter8 { get; private set; }
		public ProgramParameterFieldEnum Parameter9 { get; private set; }
		public string Parameter1DisplayName { get; private set; }
		public string Parameter2DisplayName { get; private set; }
		public string Parameter3DisplayName { get; private set; }
		public string Parameter4DisplayName { get; private set; }
		public string Parameter5DisplayName { get; private set; }
		public string Parameter6DisplayName { get; private set; }
		public string Parameter7DisplayName { get; private set; }
		public string Parameter8DisplayName { get; private set; }
		public string Parameter9DisplayName { get; private set; }

		#endregion

		#region "Implementation of IDisplayItem"

		public int Value { get; private set; }
		public string DisplayText { get; private set; }

		public string ProgramRunName { get; private set; }

		public override string ToString()
		{
			// For example, Value 5, DisplayText "Report" and ProgramRunName "rpt" give "5: Report
			// - rpt"; null strings concatenate as empty text.
			return Value + ": " + DisplayText + " - " + ProgramRunName;
		}

		#endregion
	}
}
