/*
 * Translates between the old and new spellings of one audit event type and one audit data key. The
 * GetCurrent methods rewrite a stored legacy name to its current form before it is parsed. The
 * GetTransition methods return the given name plus its counterpart, so a lookup matches rows
 * written under either spelling. Matching uses exact, case-sensitive string equality, and any
 * other value passes through unchanged.
 */
using System.Collections.Generic;

namespace Calmeria.DataAccess.AuditLog
{
	internal static class AuditLogLegacyNameMapper
	{
		private const string LegacyUserProgramFunction = "UserProgramFunction";
		private const string LegacyProgramFunctionAssignment = "ProgramFunctionAssignment";

		private const string CurrentUserMenuAccess = "UserMenuAccess";

		private const string CurrentMenuAccessAssignment = "MenuAccessAssignment";

		public static string GetCurrentEventTypeName(string eventType)
		{
			if (eventType == LegacyUserProgramFunction)
			{
				return CurrentUserMenuAccess;
			}

			return eventType;
		}

		public static string GetCurrentDataKeyName(string dataKey)
		{
			if (dataKey == LegacyProgramFunctionAssignment)
			{
				return CurrentMenuAccessAssignment;
			}

			return dataKey;
		}

		/// <summary>
		/// The input always comes first in the list; a null or unrelated name gives a one-item
		/// list.
		/// </summary>
		public static List<string> GetTransitionEventTypeNames(string eventType)
		{
			var names = new List<string> { eventType };

			if (eventType == CurrentUserMenuAccess)
			{
				names.Add(LegacyUserProgramFunction);
			}
			else if (eventType == LegacyUserProgramFunction)
			{
				names.Add(CurrentUserMenuAccess);
			}

			return names;
		}

		public static List<string> GetTransitionDataKeyNames(string dataKey)
		{
			var names = new List<string> { dataKey };

			if (dataKey == CurrentMenuAccessAssignment)
			{
				names.Add(LegacyProgramFunctionAssignment);
			}
			else if (dataKey == LegacyProgramFunctionAssignment)
			{
				names.Add(CurrentMenuAccessAssignment);
			}

			return names;
		}
	}
}
