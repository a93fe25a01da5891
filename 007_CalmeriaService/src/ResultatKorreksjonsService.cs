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
using Calmeria.DataAccess.Enums;

namespace Calmeria.Service
{
	[LogAttribute]
	public partial class ResultatKorreksjonsService : AbstractService
	{
		/// <summary>
		/// This is the limit checked on the first correction's reason in SaveResultCorrection.
		/// </summary>
		public const int MaxLengthForReasonText = 40;

		private readonly ResultatKorreksjonSqlDb _resultatKorreksjonSqlDb = new ResultatKorreksjonSqlDb();

		public ResultatKorreksjonsService()
			: base()
		{

		}

		/// <summary>
		/// Gets initial data for the Results Corrections screen.
		/// </summary>
		/// <param name="positionId"></param>
		/// <returns></returns>
		public ResultCorrectionsInitialDataModel GetInitialDataForResultsCorrections(long positionId)
		{
			return _resultatKorreksjonSqlDb.GetInitialDataForResultsCorrections(false, positionId);
		}

		/// <summary>
		/// Gets initial data for the Results Corrections screen.
		/// </summary>
		/// <param name="positionId"></param>
		/// <returns></returns>
		internal ResultCorrectionsInitialDataModel GetInitialDataForResultsCorrections(long positionId, ITransactionHelper transaction)
		{
			return _resultatKorreksjonSqlDb.GetInitialDataForResultsCorrections(true, positionId, transaction);
		}

		/// <summary>
		/// Gets daily results for the Results Corrections screen. <para />
		/// This includes the corrected results, the date range, and Perform validation on the intervals. <para />
		/// If provided, change the state of <paramref name="data"/> to the corresponding <paramref name="userId"/> <para />
		/// </summary>
		/// <param name="positionId"></param>
		/// <param name="date"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public ResultCorrectionsDataModel GetResultsCorrectionsStateForPositionOnDate(long positionId, DateTime date, ResultCorrectionsSaveModel data, string userId)
		{
			return _resultatKorreksjonSqlDb.GetResultsCorrectionsStateForPositionOnDate(false, positionId, date, data, userId);
		}

		/// <summary>
		/// Gets daily results for the Results Corrections screen. <para />
		/// This includes the corrected results, the date range, and Perform validation on the intervals. <para />
		/// If provided, change the state of <paramref name="data"/> to the corresponding <paramref name="userId"/> <para />
		/// </summary>
		/// <param name="positionId"></param>
		/// <param name="date"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		internal ResultCorrectionsDataModel GetResultsCorrectionsStateForPositionOnDate(long positionId, DateTime date, ResultCorrectionsSaveModel data, string userId, ITransactionHelper transaction)
		{
			return _resultatKorreksjonSqlDb.GetResultsCorrectionsStateForPositionOnDate(true, positionId, date, data, userId, transaction);
		}

		private int GetExistingCorrectionIndex(List<ResultatkorreksjonCargo> existingResultCorrections, ResultCorrectionsSaveModel data)
		{
			int toBeRemovedIndex = -1;

			// A user start matches on the start post and on a rest start command or an unknown
			// start command. FindIndex returns -1 when nothing matches.
			if (data.Start_command == (int)StartCommand.User)
			{
				toBeRemovedIndex = existingResultCorrections.FindIndex(item =>
					item.Res_start_post_id == data.Result_Start_Post_Id &&
					(
						item.Start_command >= (int)StartCommand.Resterende1 /* Rest correction start */ ||
						item.Start_command == (int)StartCommand.Unknown /* Period event start */
					));
			}
			else if (data.Start_command == (int)StartCommand.Unknown)
			{
				// Starting at Count - 2 guarantees that index i + 1 is always valid. With fewer
				// than two entries the loop does not run and the method returns -1.
				var i = existingResultCorrections.Count - 2;
				var post_id = data.Result_Start_Post_Id;
				// The loop runs downwards and overwrites the index on each match, so the lowest
				// matching index wins, not the nearest to the end.
				for (; i >= 0; i--)
				{
					if (existingResultCorrections[i].Start_command == (int)StartCommand.User &&
						existingResultCorrections[i].Res_start_post_id == post_id &&
						string.IsNullOrEmpty(existingResultCorrections[i].Correct_reasons) &&
						(
							existingResultCorrections[i + 1].Start_command >= (int)StartCommand.Resterende1 &&
							existingResultCorrections[i + 1].Start_command <= (int)StartCommand.Resterende10
						)
					)
					{
						toBeRemovedIndex = i;
					}
				}
			}
			else if (data.Start_command >= (int)StartCommand.Resterende1 && data.Start_command <= (int)StartCommand.Resterende10)
			{
				// Only the second-to-last entry is checked, and only when it starts with a user
				// command.
				if (existingResultCorrections.Count >= 2)
				{
					var i = existingResultCorrections.Count - 2;
					if (existingResultCorrections[i].Start_command == (int)StartCommand.User)
					{
						toBeRemovedIndex = i;
					}
				}
			}

			return toBeRemovedIndex;
		}

		/// <summary>
		/// Saves the result corrections for the employee
		/// </summary>
		public void SaveResultCorrection(ResultatKorreksjonListe liste, long ansattNr, DateTime dato)
		{
			// NOTE: this should always be the first ever regulation ever made
			if (string.IsNullOrWhiteSpace(liste.First().Reason))
			{
				throw new KryptonInvalidOperationException("Uygyldig årsak");
			}

			// The reason may be at most MaxLengthForReasonText characters, so 40 passes and 41 is
			// rejected.
			if (liste.First().Reason.Length > MaxLengthForReasonText)
			{
				throw new KryptonInvalidOperationException($"Korrekt årsak must not be longer than {MaxLengthForReasonText}");
			}

			// A null user and null data only read the state. Nothing is changed here.
			var oldResultsCorrectionsState = GetResultsCorrectionsStateForPositionOnDate(liste.First().PostId, dato, null, null);

			if (oldResultsCorrectionsState == null)
			{
				throw new KryptonInvalidOperationException("Ingen resultat funnet for denne datoen");
			}

			const DeviceCommands userCommand = DeviceCommands.User;
			var resultCorrectionIntervals = new List<ResultatkorreksjonCargo>();
			var breakStarts = liste.Where(result => result.Type == (int)ResultatKorreksjonType.Break).Select(result => result.StartTime);

			foreach (var result in liste.ToList())
			{
				if (result.Deleted == 1)
				{
					var absenceRegistrations = AbsenceRegistrationCache.FromDateToDate(result.Date, result.Date);

					// Can't remove absence with this method.
					if (absenceRegistrations[result.StartTime, result.EndTime].Values.Any(i => i.Count + Math.Round(i.AMLRounding / 60m, 1) == result.AmlClass))
					{
						// Absence with no matched device commands is either skipped silently when
						// Status is 0 or rejected.
						if ((result.Match1DeviceId == 0 || result.Match1Command == 0) &&
							(result.Match2DeviceId == 0 || result.Match2Command == 0))
						{
							if (result.Status == 0)
							{
								continue;
							}

							throw new KryptonInvalidOperationException("Det kan ikke fjerne en fravær med denne metoden");
						}
					}
				}

				// The pairs gathered in resultCorrectionIntervals are not part of the saved model.
				// The model is built from sortedNewResults.
				resultCorrectionIntervals.AddRange(_resultatKorreksjonSqlDb.CreateCorrectionPairs(result, userCommand, out var correctStart));

				// do not show end registrations if they are break times start (correction handled by start registration)
				if (!correctStart && breakStarts.Contains(result.EndTime))
				{
					continue;
				}
			}

			var sortedOldResults = _resultatKorreksjonSqlDb.GetListFromResultCorrections(oldResultsCorrectionsState.Result_Corrections.ToList());
			// The new list is the old state plus the pairs made from non-deleted rows, so the
			// filtering below works on both together.
			var sortedNewResults = ConcatExtras(liste, userCommand, oldResultsCorrectionsState);

			// Walk backwards so that RemoveAt only shifts entries already visited. Any new entry
			// whose device and registration time already exist in the old state is dropped, so
			// only real changes stay.
			for (var i = sortedNewResults.Count - 1; i >= 0; i--)
			{
				var newEntry = sortedNewResults[i];

				var index = sortedOldResults.FindIndex(item =>
					item.Device_id == newEntry.Device_id &&
					item.Reg_time == newEntry.Reg_time);

				if (index >= 0)
				{
					sortedNewResults.RemoveAt(i);
				}
				else if (i - 1 >= 0 && i < sortedNewResults.Count - 1)
				{
					// special case, handle adujed period events removed by table extras.
					var prevEntry = sortedNewResults[i - 1];
					var nextEntry = sortedNewResults[i + 1];

					var oldIndex = sortedOldResults.FindIndex(item =>
						item.Device_id == prevEntry.Device_id &&
						item.Reg_time == prevEntry.Reg_time);

					if (
						oldIndex >= 0 &&
						prevEntry.Start_command == 3 &&
						nextEntry.End_command == 3)
					{
						sortedNewResults.RemoveAt(i);
					}
				}
			}

			// handle rest calculation changes
			var intervalsCopy = new List<ResultatkorreksjonCargo>();
			foreach (var entry in sortedNewResults)
			{
				var newEntry = ResultatKorreksjonTable.MapEntry(entry);
				string postfix;
				// The range Rest..Rest+9, minus Rest9, picks out rest starts. Subtracting 3 from
				// the start command, or 4 from the end command, gives the value passed to
				// getRestString. The parsed type name is that string followed by _START or _END.
				if (
					newEntry.Start_command >= (int)StartCommand.Rest &&
					newEntry.Start_command <= (int)StartCommand.Rest + 9 &&
					newEntry.Start_command != (int)StartCommand.Rest9
				)
				{
					postfix = $"{_resultatKorreksjonSqlDb.getRestString(newEntry.Start_command - 3)}_START";
					intervalsCopy.Add(newEntry);
				}
				else if (
					newEntry.End_command >= (int)EndCommand.Rest &&
					newEntry.End_command <= (int)EndCommand.Rest + 9 &&
					newEntry.End_command != (int)EndCommand.Rest9
				)
				{
					postfix = $"{_resultatKorreksjonSqlDb.getRestString(newEntry.End_command - 4)}_END";
					intervalsCopy.Add(newEntry);
				}
				else
				{
					continue;
				}

				// A postfix that is not a ResultatKorreksjonType name is skipped. The entry has
				// already been added to intervalsCopy at this point.
				if (!Enum.TryParse<ResultatKorreksjonType>(postfix, out var currentType))
				{
					continue;
				}

				// Rest3, Rest4 and Rest5 entries are kept as they are, with no delete companions.
				if (currentType == ResultatKorreksjonType.Rest3_Start ||
					currentType == ResultatKorreksjonType.Rest4_Start ||
					currentType == ResultatKorreksjonType.Rest5_Start ||
					currentType == ResultatKorreksjonType.Rest3_End ||
					currentType == ResultatKorreksjonType.Rest4_End ||
					currentType == ResultatKorreksjonType.Rest5_End)
				{
					continue;
				}

				// An entry with no identical old registration (same time, device, both matches and
				// a start or end command) is new. It gets delete registrations for each of the six
				// Rest3/4/5 types except its own type.
				var match = sortedOldResults.Where(i =>
					i.Reg_time == entry.Reg_time &&
					i.Device_id == entry.Device_id &&
					i.Device_id_match1 == entry.Device_id_match1 &&
					i.Device_id_match2 == entry.Device_id_match2 &&
					(
						i.Start_command == entry.Start_command ||
						i.End_command == entry.End_command
					)).FirstOrDefault();

				if (match == null)
				{
					var rest = new ResultatKorreksjonType[]
					{
						ResultatKorreksjonType.Rest3_Start,
						ResultatKorreksjonType.Rest4_Start,
						ResultatKorreksjonType.Rest5_Start,
						ResultatKorreksjonType.Rest3_End,
						ResultatKorreksjonType.Rest4_End,
						ResultatKorreksjonType.Rest5_End
					};

					foreach (var item in rest)
					{
						if (item == currentType)
						{
							continue;
						}

						// Start types get a start command offset of 8 + (int)item - 3, and end
						// types an end command offset of 8 + (int)item - 6, relative to the
						// entry's own command. The reason text and comment are copied from the
						// entry.
						intervalsCopy.Add(new ResultatKorreksjonType[]
						{
							ResultatKorreksjonType.Rest3_Start,
							ResultatKorreksjonType.Rest4_Start,
							ResultatKorreksjonType.Rest5_Start,
						}.Contains(item) ?
						new ResultatkorreksjonCargo()
						{
							Delete_registration = 1,
							Start_command = entry.Start_command + 8 + (int)item - 3,
							Reg_time = entry.Reg_time,
							Device_id = entry.Device_id,
							Device_id_match1 = entry.Device_id_match1,
							Device_id_match2 = entry.Device_id_match2,
							Corrected_by_personell_employeenumber = entry.Corrected_by_personell_employeenumber,
							Correct_reasons = entry.Correct_reasons,
							Operator_comment = entry.Operator_comment
						}
						:
						new ResultatkorreksjonCargo()
						{
							Delete_registration = 1,
							End_command = entry.End_command + 8 + (int)item - 6,
							Reg_time = entry.Reg_time,
							Device_id = entry.Device_id,
							Device_id_match1 = entry.Device_id_match1,
							Device_id_match2 = entry.Device_id_match2,
							Corrected_by_personell_employeenumber = entry.Corrected_by_personell_employeenumber,
							Correct_reasons = entry.Correct_reasons,
							Operator_comment = entry.Operator_comment
						});
					}
				}
			}

			sortedNewResults = intervalsCopy.Count > 0 ? sortedNewResults.Concat(intervalsCopy).ToList() : sortedNewResults;

			// The following passes assume time order. Entries with the same Reg_time keep their
			// concatenation order.
			sortedNewResults = sortedNewResults.OrderBy(i => i.Reg_time).ToList();
			foreach (var entry in sortedNewResults)
			{
				// Only Unknown1..Unknown8 starts are carried onto an earlier break.
				if (!((int)StartCommand.Unknown1 <= entry.Start_command && entry.Start_command <= (int)StartCommand.Unknown8))
				{
					continue;
				}

				var result = liste.Where(i => i.StartTime == entry.Reg_time)
					.ToList();
				var positionResult = result.Where(i => i.PostId == entry.Device_id)
					.FirstOrDefault();

				// The target is the list row just before the one whose PostId matches the device.
				// A row that is first, or not found, gives a negative index and is skipped.
				var indexToInsert = result.IndexOf(positionResult) - 1;

				// insert adjusted_break_time in interval
				if (indexToInsert < 0)
				{
					continue;
				}

				// special case for importing absence from lessonet.
				int index;
				if (result[indexToInsert].Type == (int)ResultatKorreksjonType.Absence && result[indexToInsert].Status == (int)AbsenceStatus.ImportFromLesson)
				{
					continue;
				}

				// The break registration at the previous row's start time takes over this entry's
				// start command, reason and comment.
				index = sortedNewResults.FindIndex(i =>
					i.Device_id == entry.Device_id &&
					i.Device_id_match1 == entry.Device_id_match1 &&
					i.Device_id_match2 == entry.Device_id_match2 &&
					i.Reg_time == result[indexToInsert].StartTime &&
					i.Start_command == (int)ResultatKorreksjonType.Break
				);

				if (index >= 0)
				{
					sortedNewResults[index].Start_command = entry.Start_command;
					sortedNewResults[index].Correct_reasons = entry.Correct_reasons;
					sortedNewResults[index].Operator_comment = entry.Operator_comment;
				}
			}

			// Deleted entries are left out only when they carry an Unknown1..Unknown8 start. Other
			// deleted registrations are still saved.
			var intervals = sortedNewResults
				.Where(i => i.Delete_registration != (int)DeviceCommands.Deleted ||
					!(i.Start_command == (int)StartCommand.Unknown1 ||
						i.Start_command == (int)StartCommand.Unknown2 ||
						i.Start_command == (int)StartCommand.Unknown3 ||
						i.Start_command == (int)StartCommand.Unknown4 ||
						i.Start_command == (int)StartCommand.Unknown5 ||
						i.Start_command == (int)StartCommand.Unknown6 ||
						i.Start_command == (int)StartCommand.Unknown7 ||
						i.Start_command == (int)StartCommand.Unknown8
					)
				)
				.ToList();

			var dataModel = new ResultCorrectionsSaveModel()
			{
				Result_Corrections = intervals.ToResultatkorreksjonCargoListe(),
				Result_Date = oldResultsCorrectionsState.Result_Date,
				Result_Start_Post_Id = oldResultsCorrectionsState.Result_Start_Post_Id,
				Start_command = (int)userCommand
			};

			// Duplicates are checked against the old state before anything is written. When one is
			// found, the message names the time, the device, the first match if it is above 0, and
			// a start or end command only when it is above Unknown.
			if (_resultatKorreksjonSqlDb.CheckForDuplicates(oldResultsCorrectionsState.Result_Corrections.ToResultatkorreksjonCargoListe(), intervals.ToResultatkorreksjonCargoListe(), out var duplicateFound))
			{
				throw new KryptonInvalidOperationException(
					$"{resources.Client.Cargo.wtCargoListeRes.Errors.Resultat__1} {duplicateFound.Reg_time}, {duplicateFound.Device_id}" +
					(duplicateFound.Device_id_match1 > 0 ? $" {resources.Client.Cargo.wtCargoListeRes.Errors.Stemplinger_pk__2} {duplicateFound.Device_id_match1}" : "") +
					(
						duplicateFound.Start_command > (int)StartCommand.Unknown ?
							$" {resources.Client.Cargo.wtCargoListeRes.Errors.start_command__3} {duplicateFound.Start_command}" :
							duplicateFound.End_command > (int)EndCommand.Unknown ?
								$" {resources.Client.Cargo.wtCargoListeRes.Errors.end_command__4} {duplicateFound.End_command}" :
								""
					)
				);
			}

			_resultatKorreksjonSqlDb.SetResultsCorrectionsStateForPositionOnDate(dataModel);
		}

		private List<ResultatkorreksjonCargo> ConcatExtras(ResultatKorreksjonListe liste, DeviceCommands userCommand, ResultCorrectionsDataModel oldResultsCorrectionsState)
		{
			// For each non-deleted row, pairs on another device or on device 0 are dropped. The
			// loop runs backwards so removals are safe.
			Func<List<ResultatkorreksjonCargo>, ResultatKorreksjonListe, List<ResultatkorreksjonCargo>> func = (oldResults, newResultCorrections) =>
			{
				var interval = new List<ResultatkorreksjonCargo>();
				foreach (var item in newResultCorrections
					.Where(i => i.Deleted != 1)
					.ToList())
				{
					var intervals = _resultatKorreksjonSqlDb.CreateCorrectionPairs(item, userCommand, out var __);
					for (var i = intervals.Count - 1; i >= 0; i--)
					{
						var interval_post_id = intervals[i].Device_id.GetValueOrDefault(0);
						var user_start_position = intervals[i].Start_command == (int)StartCommand.User && interval_post_id == item.PostId;
						if (user_start_position)
						{
							// A user start on the row's own post with a reason or absence class
							// gets an extra Unknown start at the row's end time. It is appended
							// past the loop's index, so the loop never visits it.
							var is_period_event = intervals[i].Correct_reasons != null;
							var is_absence = item.AmlClass > 0;
							if (is_period_event || is_absence)
							{
								// create a fake entry to keep it
								intervals.Add(new ResultatkorreksjonCargo()
								{
									Reg_time = item.EndTime,
									Start_command = (int)StartCommand.Unknown,
									Device_id = interval_post_id,
									Device_id_match1 = intervals[i].Device_id_match1,
									Device_id_match2 = intervals[i].Device_id_match2,
								});

								continue;
							}
						}

						if (interval_post_id == 0)
						{
							intervals.RemoveAt(i);
							continue;
						}

						if (intervals[i].Device_id != item.PostId)
						{
							intervals.RemoveAt(i);
							continue;
						}
					}
					interval.AddRange(intervals);
				}

				// When no pairs were made, the old list is returned as a new list.
				return (
					interval.Count > 0 ? oldResults.Concat(interval) : oldResults
				).ToList();
			};

			return func(
				_resultatKorreksjonSqlDb.GetListFromResultCorrections(oldResultsCorrectionsState.Result_Corrections.ToList()),
				liste
			);
		}

		/// <summary>
		/// Lists correction for the employee
		/// </summary>
		public ResultatKorreksjonListe ListResultCorrections(long ansattNr, DateTime dato)
		{
			var oldResultsCorrectionsState = GetResultsCorrectionsStateForPositionOnDate(ansattNr, dato, null, null);

			// If the state query returns null, this call throws.
			return oldResultsCorrectionsState.GetExpandedResultCorrectionsList(ansattNr);
		}

		/// <summary>
		/// Lists the employee's daily results
		/// </summary>
		public DagligResultatTabellListe ListDagligResultater(long ansattNr, DateTime dato)
		{
			return _resultatKorreksjonSqlDb.ListDagligResultater(false, ansattNr, dato);
		}

		/// <summary>
		/// Save daily results
		/// </summary>
		public void LagreDagligResultater(DagligResultatTabellListe liste)
		{
			_resultatKorreksjonSqlDb.LagreDagligResultater(liste);
		}

		/// <summary>
		/// Calculates total absence from date to date
		/// </summary>
		/// <param name="ansattNrList"></param>
		/// <param name="fromDate"></param>
		/// <param name="toDate"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public float GetAbsenceTotalDateToDate(List<long> ansattNrList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
		{
			return _resultatKorreksjonSqlDb.GetAbsenceTotalDateToDate(ansattNrList, fromDate, toDate, transaction);
		}

		/// <summary>
		/// Calculates total worked time for all employees in period
		/// </summary>
		/// <param name="ansattNrList"></param>
		/// <param name="fromDate"></param>
		/// <param name="toDate"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public float GetAttendanceTotalHistoric(List<long> ansattNrList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
		{
			return _resultatKorreksjonSqlDb.GetAttendanceTotalHistoric(ansattNrList, fromDate, toDate, transaction);
		}

		/// <summary>
		/// Calculates the employee's daily results
		/// </summary>
		internal DagligResultatTabellListe ListDagligResultater(long ansattNr, DateTime dato, ITransactionHelper transaction)
		{
			return _resultatKorreksjonSqlDb.ListDagligResultater(true, ansattNr, dato, transaction);
		}

		/// <summary>
		/// Lists calculated daily results
		/// </summary>
		public DagligResultatTabellListe ListCalculatedDailyResults(long ansattNr, DateTime fromDate, DateTime toDate)
		{
			return _resultatKorreksjonSqlDb.ListCalculatedDailyResults(false, ansattNr, fromDate, toDate);
		}

		/// <summary>
		/// Lists calculated daily results
		/// </summary>
		internal DagligResultatTabellListe ListCalculatedDailyResults(long ansattNr, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
		{
			return _resultatKorreksjonSqlDb.ListCalculatedDailyResults(true, ansattNr, fromDate, toDate, transaction);
		}
	}
}
