/*
 * Service layer that wraps BrukerSqlDb so callers can read, create, change, rename and delete user
 * (bruker) accounts and their related rows. Each public method hands a null transaction to a
 * non-public overload. That overload gets a transaction object from DataHelper. When it was given
 * no transaction, it aborts that object on any exception and finalizes it in a finally block, so
 * nested calls that receive the object leave ending it to the outermost caller. Saves of users and
 * menu-group links record audit entries through AuditLogService, and only when a diff finds
 * changes. DeleteUser and ChangeBrukerID call several other services and many BrukerSqlDb methods
 * in a fixed order inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Menu;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Sikkerhet;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using Calmeria.Service.Configuration;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Menu;
using Calmeria.Service.Notification;
using Calmeria.Service.Sikkerhet;
using Calmeria.Service.Staffing.WorkSchedule;
using Calmeria.Service.Staffing.WorkSchedule.Summary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service {
	/// <summary>
	/// The three instance fields are shared by the instance methods. The static overloads cannot
	/// reach them, so they build their own BrukerSqlDb or AuditLogService locally, as do several
	/// instance methods.
	/// </summary>
	public class BrukerService : AbstractService {
		/// <summary>
		/// Shared by ListBrukersByIdsOrAll, LagreBrukerOppsettIDOgFullmakt, ListAllUserMenuAccess,
		/// GetBrukerIdByEmail, both duplicate-email lookups and DeleteManagerCostCenter. Each call
		/// passes the transaction object explicitly.
		/// </summary>
		private readonly BrukerSqlDb _brukerSqlDb = new BrukerSqlDb();
		private readonly AuditLogService _auditLogService = new AuditLogService();
		private readonly AssignmentsService _assignmentsService = new AssignmentsService();

		/// <summary>
		/// Static so that the static overloads below can trace entry, exit and failures as well.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(BrukerService));

		/// <summary>
		/// The constructor only traces; the fields above are set by their initialisers.
		/// </summary>
		public BrukerService() {
			Log.TraceEntry();
			Log.TraceExit();
		}

		public BrukerListe ListBrukere() {
			return ListBrukere(null);
		}

		public BrukerCargo HentBruker(string brukerId) {
			return HentBruker(brukerId, null);
		}

		public EmployeeAssignmentCargoDictionaryList ListAllPositions() {
			return ListAllPositions(null);
		}

		/// <summary>
		/// Serves as the model for most methods below. It reads all positions with the flag false
		/// passed through unchanged to BrukerSqlDb.ListAllPositions. When transaction is null, the
		/// object from DataHelper belongs to this call: it is aborted if the read throws and
		/// finalized either way. A transaction passed in is left open for the caller.
		/// </summary>
		internal EmployeeAssignmentCargoDictionaryList ListAllPositions(ITransactionHelper transaction) {
			Log.TraceEntry(transaction);
			EmployeeAssignmentCargoDictionaryList ret;

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				ret = new BrukerSqlDb().ListAllPositions(transactionObject, false);
			} catch (Exception ex) {
				Log.TraceCatch("Could not get all the positions", ex);

				// Aborts only a transaction this call owns; a caller's transaction is left for
				// that caller to abort.
				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				// Runs after a normal return and after the rethrow, so an owned transaction is
				// finalized even when it was aborted just before.
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		/// <summary>
		/// Re-keys the users with consecutive integers starting at 1, in the order the dictionary
		/// enumerates them, and drops the original string keys. Example: three users "a", "b" and
		/// "c" come back under keys 1, 2 and 3.
		/// </summary>
		internal BrukerListe ListBrukere(ITransactionHelper transaction) {
			Log.TraceEntry(transaction);
			BrukerListe ret;

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				ret = new BrukerListe();
				// Passes transactionObject rather than transaction, so the nested call sees a
				// non-null transaction and does not finalize it; this method does that once at the
				// end.
				var brukerCargos = ListBrukersByIdsOrAll(null, transactionObject);
				var id = 1;
				foreach (var pair in brukerCargos) {
					ret.Add(id, pair.Value);
					id++;
				}
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved listing av brukere", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public Dictionary<string, BrukerCargo> ListBrukersByIdsOrAll(List<string> userIds) {
			return ListBrukersByIdsOrAll(userIds, null);
		}

		/// <summary>
		/// Returns the dictionary from BrukerSqlDb unchanged; ListBrukere calls it with null for
		/// userIds. The return sits inside try, so finally still finalizes an owned transaction
		/// after the result is taken.
		/// </summary>
		internal Dictionary<string, BrukerCargo> ListBrukersByIdsOrAll(List<string> userIds, ITransactionHelper transaction) {
			Log.TraceEntry(userIds, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var ret = _brukerSqlDb.ListBrukersByIdsOrAll(userIds, transactionObject);

				Log.TraceExit(ret);
				return ret;
			} catch (Exception ex) {
				Log.TraceCatch("Failure listing users", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
		}

		/// <summary>
		/// Loads a user by string id. When a user is found and Dummy1 holds a value, IsChanged is
		/// reset to false so the cargo starts out unmodified. A null result from the data layer is
		/// returned as null.
		/// </summary>
		internal BrukerCargo HentBruker(string brukerId, ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, transaction);
			BrukerCargo ret;

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var sluttetAnsattDB = new BrukerSqlDb();

				ret = sluttetAnsattDB.HentBruker(brukerId, transactionObject);
				if (ret != null && ret.Dummy1 != null) {
					ret.IsChanged = false;
				}
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved henting av bruker. brukerId: " + brukerId, ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public void DeleteUser(String userId) {
			DeleteUser(userId, null);
		}

		/// <summary>
		/// Deletes a user inside one transaction. The steps run in order: eligibility and password
		/// checks, removal of two-factor data, favourites and per-user rows, assignments, audit
		/// entries, shift summaries, row states, settings and notifications. Remaining references
		/// are then overwritten, the user row is deleted, and a UserDeleted audit entry is written.
		/// Any exception rethrows and aborts the whole deletion when the transaction is owned here.
		/// </summary>
		internal void DeleteUser(String userId, ITransactionHelper transaction) {
			Log.TraceEntry(userId, transaction);
			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var auditLogService = new AuditLogService();
				// Passed as the replacement value for userId to every Replace* call further down.
				const string employeeAndPositionIdBeUpdatedDueToResigningOfUser = "user_resigned";

				var dbAccess = new BrukerSqlDb();
				var passordDb = new SikkerhetService();
				var twoFactorAuthService = new TwoFactorAuthService();
				var menuService = new MenuService();

				// The lookup shares this deletion's transaction. The check passes only when
				// KanSlettes is set and EmployeeId equals Int32.MinValue, which
				// RemoveAccessToOwnEmployeeInReportsIfNoEmployeeAttached also treats as "no
				// employee". Example: EmployeeId 42 is refused with WinTidApplicationException
				// before anything is removed.
				var bruker = HentBruker(userId, transactionObject);
				if (!bruker.KanSlettes || bruker.EmployeeId != Int32.MinValue) {
					throw new WinTidApplicationException("Cant delete a user when the can-delete flag is not set or employee-id exists");
				}
				// Password info is removed only if it exists and is blocked (Sperret); an
				// unblocked account stops the whole deletion. A DataNotFoundException is swallowed
				// only when its message exactly matches the not-found text for this id, so a user
				// without password info can still be deleted. Any other DataNotFoundException
				// propagates.
				try {
					var passwordInfo = passordDb.HentPassordInfo(userId, transactionObject);
					if (!passwordInfo.Sperret) {
						throw new WinTidApplicationException("Cant delete a user when passordinfo sperret is not set");
					}
					passordDb.SlettPassordInfo(userId, transactionObject);
				} catch (DataNotFoundException ex)
					when (ex.Message == "Fant ikke passordinfo for bruker med ID=" + userId) {
				}

				twoFactorAuthService.DeleteTwoFactorAuthDataForPositionOrUser(null, userId, transactionObject);
				// Favourites are matched by cargos that carry only ManagerId set to the user id;
				// both menu calls run in the same transaction.
				menuService.DeleteAllFavouritesForItem(new FavouriteItem {
					ManagerId = userId
				}, transactionObject);
				menuService.DeleteUserLastSetFavourites(new FavouriteUser {
					ManagerId = userId
				}, transactionObject);
				// These BrukerSqlDb calls each remove rows keyed by userId. They all run before
				// dbAccess.DeleteUser near the end, so the user row is the last of its data to go.
				dbAccess.DeleteUserFromWtBrukerSystem(userId, transactionObject);
				dbAccess.DeleteUserFromSystemmeldinger(userId, transactionObject);
				dbAccess.DeleteUserFromSysRappValg(userId, transactionObject);
				dbAccess.DeleteUserFromOversikt(userId, transactionObject);
				// Department and position assignments go through AssignmentsService but share
				// transactionObject, so they commit or abort with the rest.
				_assignmentsService.DeleteDepartmentAssignmentsInListOrAllForUser(userId, transactionObject);
				_assignmentsService.DeletePositionAssignmentsForUser(userId, transactionObject);
				dbAccess.SlettBrukerBrukerGruppe(userId, transactionObject);
					dbAccess.DeleteUserFromBrukerCalenderSeries(userId, transactionObject);
					dbAccess.DeleteFromUserCostCenterSetup(userId, transactionObject);
					dbAccess.DeleteEksportFirmaBruker(userId, transactionObject);
					dbAccess.SlettBrukerPfeltOppsett(userId, transactionObject);
					dbAccess.DeleteSchemaSeriesForBruker(userId, transactionObject);
					dbAccess.DeleteUserSettingsForManager(userId, transactionObject);
				auditLogService.DeleteAllLogInfoForBrukerId(userId, transactionObject);

				var shiftSummaryService = new ShiftSummaryService();
				// Each service below is created locally and given transactionObject, so its
				// deletes belong to the same unit of work.
				shiftSummaryService.DeleteUsersSummaryData(userId, transactionObject);

				var rowStateService = new WorkScheduleRowStateService();
				rowStateService.DeleteRowStatesForUser(userId, null, transaction: transactionObject);

				var configurationDbService = new ConfigurationDBService();
				configurationDbService.DeleteAllSettingsForUsername(userId, transactionObject);

				var notificationService = new NotificationService();
				// Sent notifications are first passed to
				// ReplaceNotificationSenderBrukerIdWithResigned. PurgeAllNotificationsForBruker
				// then receives a one-element list holding userId.
				notificationService.ReplaceNotificationSenderBrukerIdWithResigned(userId, transactionObject);
				notificationService.PurgeAllNotificationsForBruker(new List<string>() { userId }, transactionObject);

				// Each triple supplies the first three string arguments of
				// ReplaceUserInTablesWithPositionId, for example ("stemplinger", "bruker_id",
				// "ansatt_nr"). "ansatt_dato" appears twice with different second items, giving
				// two calls for that table. A table not listed in these collections is not touched
				// by the replace step.
				List<Tuple<string, string, string>> updateAndSetNull =
					new List<Tuple<string, string, string>>() {
						new Tuple<string, string, string>("deler_uttak", "deler_uttak_bruker_id", "ansatt_nr"),
						new Tuple<string, string, string>("adgang_stemplinger", "bruker_id", "ansatt_nr"),
					new Tuple<string, string, string>("ansatt_dato", "ansatt_dato_godkjent_av", "ansatt_nr"),
					new Tuple<string, string, string>("ansatt_dato", "OverfortAv", "ansatt_nr"),
						new Tuple<string, string, string>("ansattlogg", "OpprettetAv", "ansattnr"),
						new Tuple<string, string, string>("BehandletVarsling", "sistendretav", "ansattnr"),
						new Tuple<string, string, string>("planlagt_fravaer", "godkjent_av", "ansatt_nr"),
						new Tuple<string, string, string>("resultat_korreksjon", "bruker_id", "ansatt_nr"),
						new Tuple<string, string, string>("stempling_korreksjon", "bruker_id", "korr_ansatt_nr"),
						new Tuple<string, string, string>("stemplinger", "bruker_id", "ansatt_nr"),
						new Tuple<string, string, string>("utlaan", "utlaant_til_bruker_id", "ansatt_nr")
					};

				// Triples for ReplaceUserInTablesWithEmployeeId, in the same shape, for example
				// ("employeelog", "created_by", "employee_id").
				List<Tuple<string, string, string>> updateToResigned =
					new List<Tuple<string, string, string>>() {
					new Tuple<string, string, string>("employeelog", "created_by", "employee_id"),
					new Tuple<string, string, string>("aml_handle_violations", "handled_by_user_id", "employee_id"),
					new Tuple<string, string, string>("vacation_transfer_request", "approved_by", "employee_id")
					};

				// Pairs for ReplaceUserInGivenTableForGivenColumns<string>. A table listed with
				// two columns, such as "ApplikasjonOppsett" with "BrukerId" and "SistEndretAv",
				// gets one call per column.
				List<Tuple<string, string>> columnValueList = new List<Tuple<string, string>>() {
					new Tuple<string, string>("AbsencePercentReportSetup", "LatestChangedBy"),
					new Tuple<string, string>("AbsencePercentReportSetup", "UserId"),
					new Tuple<string, string>("trc.alarmer", "bruker_id"),
					new Tuple<string, string>("AML_setup", "user_id"),
					new Tuple<string, string>("aml_setup", "last_changed_by"),
					new Tuple<string, string>("ApplikasjonOppsett", "BrukerId"),
					new Tuple<string, string>("ApplikasjonOppsett", "SistEndretAv"),
					new Tuple<string, string>("bruker", "FullmaktBrukerId"),
					new Tuple<string, string>("DataCollectionCommands", "Username"),
					new Tuple<string, string>("ExportSetup", "brukerID"),
					new Tuple<string, string>("ExportTypeConfiguration", "LastSavedBy"),
					new Tuple<string, string>("external_link", "created_by"),
					new Tuple<string, string>("FravaerOppsett", "BrukerId"),
					new Tuple<string, string>("FravaerOppsett", "SistEndretAv"),
					new Tuple<string, string>("frigruppe", "frigruppe_editeringsmaske"),
					new Tuple<string, string>("GeneriskOppsett", "BrukerID"),
					new Tuple<string, string>("GeneriskOppsett", "SistEndretAv"),
					new Tuple<string, string>("GodkjenningOppsett", "BrukerId"),
					new Tuple<string, string>("GodkjenningOppsett", "SistEndretAv"),
					new Tuple<string, string>("Licence", "LastUpdatedBy"),
					new Tuple<string, string>("logg", "bruker_id"),
					new Tuple<string, string>("NavSertifikat", "BrukerId"),
					new Tuple<string, string>("OppfolgingOppsett", "BrukerId"),
					new Tuple<string, string>("OppfolgingOppsett", "SistEndretAv"),
					new Tuple<string, string>("PassordOppsett", "SistEndretAv"),
					new Tuple<string, string>("ProsjektOppsett", "BrukerId"),
					new Tuple<string, string>("ProsjektOppsett", "SistEndretAv"),
					new Tuple<string, string>("ResultatRapportOppsett", "BrukerId"),
					new Tuple<string, string>("ResultatRapportOppsett", "SistEndretAv"),
					new Tuple<string, string>("shift_published_shift", "created_by"),
					new Tuple<string, string>("trc.sys_9290", "s9290_kunde_nr"),
					new Tuple<string, string>("trc.tmp_rapport", "brukerid"),
					new Tuple<string, string>("transaksjonskontroll", "BrukerId")
				};

				// Three dedicated replace calls run first, then the lists are walked in this
				// order: column pairs, position-id triples, employee-id triples. All of them run
				// before the user row is deleted below.
				dbAccess.ReplaceUserInEmployeeTable(userId, employeeAndPositionIdBeUpdatedDueToResigningOfUser, transactionObject);
				dbAccess.ReplaceUserInEmployeePositionTable(userId, employeeAndPositionIdBeUpdatedDueToResigningOfUser, transactionObject);
				dbAccess.ReplaceUserInSickLeaveIncidentDeadlinesTable(userId, employeeAndPositionIdBeUpdatedDueToResigningOfUser, transactionObject);
				foreach (var tuple in columnValueList) {
					dbAccess.ReplaceUserInGivenTableForGivenColumns<string>(tuple.Item1, tuple.Item2, userId, employeeAndPositionIdBeUpdatedDueToResigningOfUser, transactionObject);
				}

				foreach (var tuple in updateAndSetNull) {
					dbAccess.ReplaceUserInTablesWithPositionId(tuple.Item1, tuple.Item2, tuple.Item3, userId, employeeAndPositionIdBeUpdatedDueToResigningOfUser, transactionObject);
				}
				foreach (var tuple in updateToResigned) {
					dbAccess.ReplaceUserInTablesWithEmployeeId(tuple.Item1, tuple.Item2, tuple.Item3, userId, employeeAndPositionIdBeUpdatedDueToResigningOfUser, transactionObject);
				}
				auditLogService.DeleteAllLogInfoForBrukerId(userId, transactionObject);
				// The user row is deleted only after every delete and replace above has completed
				// without an exception.
				dbAccess.DeleteUser(userId, transactionObject);

				// Written last, with the same transaction and audit service, so an exception in
				// any earlier step means this entry is never written.
				CreateLogEntryAboutUserDeleted(auditLogService, userId, transactionObject);

				Log.TraceExit();
			} catch (Exception ex) {
				Log.TraceCatch("Failure deleting user " + userId, ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
		}

		/// <summary>
		/// Builds audit data with a single UserId key holding one entry, the deleted id, and saves
		/// it through the given service and transaction. The identity comes from
		/// AuditIdentity.FromSuperuserDeleted; by the time DeleteUser calls this, the user's row
		/// has already been deleted.
		/// </summary>
		private void CreateLogEntryAboutUserDeleted(AuditLogService service, string userId, ITransactionHelper t) {
			var logdata = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>> {
				{AuditLogDataKey.UserId, new List<AuditLogCargoData> {new AuditLogCargoData(userId)}}
			};
			var logCargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromSuperuserDeleted(), AuditEventType.UserDeleted, logdata);
			service.SaveNewLogEntry(logCargo, t);
		}

		public BrukerCargo HentBruker(Int32 employeeId) {
			return HentBruker(employeeId, null);
		}

		/// <summary>
		/// Loads a user through GetUserByPositionId with the given employee id. When found with
		/// Dummy1 set, Dummy1 is overwritten with the result of
		/// BrukerPassordManager.DecryptUserPassword, and IsChanged is then cleared so the cargo is
		/// returned marked unchanged. The string-id HentBruker skips the DecryptUserPassword step.
		/// </summary>
		internal BrukerCargo HentBruker(Int32 employeeId, ITransactionHelper transaction) {
			Log.TraceEntry(employeeId, transaction);
			BrukerCargo ret;

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				ret = new BrukerSqlDb().GetUserByPositionId(employeeId, transactionObject);
				if (ret != null && ret.Dummy1 != null) {
					ret.Dummy1 = BrukerPassordManager.DecryptUserPassword(ret.Dummy1);
					ret.IsChanged = false;
				}
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				Log.TraceCatch(ex);
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public BrukerCargo SaveBruker(BrukerCargo bruker) {
			return SaveBruker(bruker, null);
		}

		/// <summary>
		/// Creates or updates a user and writes one audit entry when something changed. The cargo
		/// returned is the one from the data layer, not the input.
		/// </summary>
		internal BrukerCargo SaveBruker(BrukerCargo user, ITransactionHelper transaction) {
			Log.TraceEntry(user, transaction);
			AuditEventType eventtype;
			AuditLogCargo auditCargo;
			BrukerCargo brukerCargo;

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var auditLogService = new AuditLogService();

				// Runs before either database write, so both the stored row and the audit diff see
				// the cleared report flag.
				RemoveAccessToOwnEmployeeInReportsIfNoEmployeeAttached(user);
				var dbAccess = new BrukerSqlDb();
				Dictionary<AuditLogDataKey, List<AuditLogCargoData>> changeData;
				if (user.IsNew) {
					brukerCargo = dbAccess.NyBruker(user, transactionObject);
					// Copies the id assigned by NyBruker back onto the input before
					// GetChangesForNew, so the audit identity and data use the stored id.
					user.BrukerId = brukerCargo.BrukerId;
					changeData = user.GetChangesForNew();
					eventtype = AuditEventType.UserCreated;
				} else {
					// Read before UpdateBruker, because reading it afterwards in the same
					// transaction would compare the new state with itself.
					var old = dbAccess.HentBruker(user.BrukerId, transactionObject);
					brukerCargo = dbAccess.UpdateBruker(user, transactionObject);
					changeData = user.AuditLogDataChanges(old.GetAuditData());
					eventtype = AuditEventType.UserChanged;
				}

				// An empty change set writes no audit entry. The identity is built from the user's
				// own id.
				if (changeData.Any()) {
					auditCargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromSuperUser(user.BrukerId), eventtype, changeData);
					auditLogService.SaveNewLogEntry(auditCargo, transactionObject);
				}
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				Log.TraceCatch(ex);
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(brukerCargo);
			return brukerCargo;
		}

		/// <summary>
		/// Changes the passed cargo in place. When EmployeeId is int.MinValue and
		/// CanSeeEmployeeInReports is true, the flag becomes false; otherwise nothing changes.
		/// Example: EmployeeId int.MinValue with the flag true gives false; EmployeeId 42 leaves
		/// the flag alone.
		/// </summary>
		private void RemoveAccessToOwnEmployeeInReportsIfNoEmployeeAttached(BrukerCargo user) {
			if (user.EmployeeId == int.MinValue && user.CanSeeEmployeeInReports) {
				user.CanSeeEmployeeInReports = false;
			}
		}

		public List<long> HentSluttedeAnsatte(DateTime sluttetFor) {
			return HentSluttedeAnsatte(sluttetFor, null);
		}

		/// <summary>
		/// Passes the cutoff date straight to BrukerSqlDb.HentSluttedeAnsatte and returns its list
		/// of long values unchanged.
		/// </summary>
		internal List<long> HentSluttedeAnsatte(DateTime sluttetFor, ITransactionHelper transaction) {
			Log.TraceEntry(sluttetFor, transaction);
			List<long> ret;

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.HentSluttedeAnsatte(sluttetFor, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved henting av  sluttede ansatte", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public EmployeeAssignmentCargoDictionaryList ListAnsatte(List<long> ansattNrListe) {
			return ListAnsatte(ansattNrListe, null);
		}

		internal EmployeeAssignmentCargoDictionaryList ListAnsatte(
			List<long> ansattNrListe,
			ITransactionHelper transaction
		) {
			// The two-argument form passes null for both the date interval and the department
			// filter.
			return ListAnsatte(ansattNrListe, null, null, transaction);
		}

		internal EmployeeAssignmentCargoDictionaryList ListAnsatte(List<long> ansattNrListe,
			DateTimeInterval? fromToDateTimeInterval,
			List<int> departmentIds,
			ITransactionHelper transaction) {
			// Forwards the id list, optional interval and department ids to ListPositionsInLists.
			Log.TraceEntry(ansattNrListe, transaction, fromToDateTimeInterval, departmentIds);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			EmployeeAssignmentCargoDictionaryList ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListPositionsInLists(ansattNrListe, transactionObject, fromToDateTimeInterval,
					departmentIds);
			} catch {
				// This bare catch rethrows without TraceCatch; an owned transaction is still
				// aborted first.
				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public void LagreBrukerOppsettIDOgFullmakt(BrukerCargo cargo) {
			LagreBrukerOppsettIDOgFullmakt(cargo, null);
		}

		/// <summary>
		/// Reads the stored user first with transactionObject, so that read neither opens nor
		/// finalizes a transaction of its own. It then calls LagreBrukerOppsettIDOgFullmakt on
		/// _brukerSqlDb and logs UserChanged only when AuditLogDataChanges finds differences
		/// against the earlier audit data.
		/// </summary>
		internal void LagreBrukerOppsettIDOgFullmakt(BrukerCargo cargo, ITransactionHelper transaction) {
			Log.TraceEntry(cargo, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var old = HentBruker(cargo.BrukerId, transactionObject);

				_brukerSqlDb.LagreBrukerOppsettIDOgFullmakt(cargo, transactionObject);

				var changes = cargo.AuditLogDataChanges(old.GetAuditData());
				if (changes.Any()) {
					var logCargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromSuperUser(cargo.BrukerId), AuditEventType.UserChanged, changes);
					_auditLogService.SaveNewLogEntry(logCargo, transactionObject);
				}
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved lagring av bruker. BrukerId: " + cargo.BrukerId, ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		public GeneriskIdOgVerdiListe<int, string> ListBrukerGruppe() {
			return ListBrukerGruppe(null);
		}

		/// <summary>
		/// Static, so LagreBrukerBrukerGruppe and other callers can use it without an instance. It
		/// returns the data layer's int-to-string list unchanged.
		/// </summary>
		internal static GeneriskIdOgVerdiListe<int, string> ListBrukerGruppe(ITransactionHelper transaction) {
			Log.TraceEntry(transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			GeneriskIdOgVerdiListe<int, string> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListBrukerGruppe(transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved henting av BrukerGruppe", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public GeneriskIdOgVerdiListe<int, string> ListBrukerGruppeByAccessLevel(int? accessLevel) {
			return ListBrukerGruppeByAccessLevel(null, accessLevel);
		}

		/// <summary>
		/// Same flow as ListBrukerGruppe, with accessLevel passed to the data layer as given, null
		/// included.
		/// </summary>
		internal static GeneriskIdOgVerdiListe<int, string> ListBrukerGruppeByAccessLevel(ITransactionHelper transaction, int? accessLevel) {
			Log.TraceEntry(transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			GeneriskIdOgVerdiListe<int, string> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListBrukerGruppeByAccessLevel(transactionObject, accessLevel);
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved henting av BrukerGruppe", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}


		public RelationList<string, int> ListBrukerBrukerGruppe(string brukerId) {
			return ListBrukerBrukerGruppe(null, brukerId);
		}

		/// <summary>
		/// Calls the single-argument overload with a null user id and groups the returned pairs by
		/// First, keeping groups in the order each key first appears. Example: pairs (a,1), (a,2),
		/// (b,3) give group "a" with two pairs and group "b" with one.
		/// </summary>
		public List<IGrouping<string, Pair<string, int>>> ListAllBrukerBrukerGruppe() {
			return ListBrukerBrukerGruppe(null).GroupBy(x => x.First).ToList();
		}

		/// <summary>
		/// Static so that the static LagreBrukerBrukerGruppe can read the current relations before
		/// replacing them.
		/// </summary>
		internal static RelationList<string, int> ListBrukerBrukerGruppe(ITransactionHelper transaction, string brukerId) {
			Log.TraceEntry(transaction, brukerId);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			RelationList<string, int> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListBrukerBrukerGruppe(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved henting av BrukerBrukerGruppe", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public int? GetBrukerAccessLevel(Int32[] brukergruppe_nr) {
			return GetBrukerAccessLevel(null, brukergruppe_nr);
		}

		/// <summary>
		/// ret starts as null and is then set to whatever the data layer returns for the group
		/// numbers; that value is returned as is.
		/// </summary>
		internal static int? GetBrukerAccessLevel(ITransactionHelper transaction, int[] brukergruppe_nr) {
			Log.TraceEntry(transaction, brukergruppe_nr);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			int? ret = null;
			try {
				var brukerDb = new BrukerSqlDb();
				ret = brukerDb.GetBrukerAccessLevel(transactionObject, brukergruppe_nr);
			} catch (Exception ex) {
				Log.TraceCatch("Failed to get the access level", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit(ret);
			return ret;
		}

		public Dictionary<string, List<int>> ListAllUserMenuAccess() {
			return ListAllUserMenuAccess(null);
		}

		/// <summary>
		/// Returns the menu-access map from _brukerSqlDb; the return inside try still lets finally
		/// finalize an owned transaction.
		/// </summary>
		internal Dictionary<string, List<int>> ListAllUserMenuAccess(ITransactionHelper transaction) {
			Log.TraceEntry(transaction);
			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var ret = _brukerSqlDb.ListAllUserMenuAccess(transactionObject);

				Log.TraceExit(ret);
				return ret;
			} catch (Exception ex) {
				Log.TraceCatch("Failure listing all bruker user menu access", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
		}

		public RelationList<string, long> ListBrukerKsted(string brukerId) {
			return ListBrukerKsted(brukerId, null);
		}

		/// <summary>
		/// Static read of the relations for brukerId, returned as BrukerSqlDb.ListBrukerKsted
		/// builds them.
		/// </summary>
		internal static RelationList<string, long> ListBrukerKsted(string brukerId, ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			RelationList<string, long> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListBrukerKsted(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved henting av Bruker", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public RelationList<string, int> ListUserCostCenterSetup(string userId) {
			return ListUserCostCenterSetup(userId, null);
		}

		internal static RelationList<string, int> ListUserCostCenterSetup(string userId, ITransactionHelper transaction) {
			Log.TraceEntry(userId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			RelationList<string, int> ret;

			try {
				var brukerDb = new BrukerSqlDb();
				ret = brukerDb.ListUserCostCenterSetup(userId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved henting av Bruker", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public void LagreBrukerKsted(RelationList<string, long> liste) {
			LagreBrukerKsted(liste, null);
		}

		/// <summary>
		/// Replaces the whole relation set for liste.ID: it deletes every row for that id, then
		/// inserts one row per pair from pair.First and pair.Second. The guard skips only a list
		/// that is both new and empty. Example: a new empty list makes no calls; an existing list
		/// emptied by the user deletes every row and inserts none.
		/// </summary>
		internal static void LagreBrukerKsted(RelationList<string, long> liste, ITransactionHelper transaction) {
			Log.TraceEntry(liste, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				if (!liste.IsNew || liste.Count > 0) {
					var brukerDb = new BrukerSqlDb();

					brukerDb.SlettBrukerKsted(liste.ID, transactionObject);

					foreach (var pair in liste) {
						brukerDb.NyBrukerKsted(pair.First, pair.Second, transactionObject);
					}
				}
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved lagring av BrukerKsted", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		public void SaveUserCostCenterSetupRelation(RelationList<string, int> liste) {
			SaveUserCostCenterSetupRelation(liste, null);
		}

		/// <summary>
		/// Same delete-then-insert pattern and the same guard as LagreBrukerKsted, for cost-center
		/// setup rows. The bare catch rethrows without tracing.
		/// </summary>
		internal static void SaveUserCostCenterSetupRelation(RelationList<string, int> liste, ITransactionHelper transaction) {
			Log.TraceEntry(liste, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				if (!liste.IsNew || liste.Count > 0) {
					var brukerDb = new BrukerSqlDb();

					brukerDb.DeleteFromUserCostCenterSetup(liste.ID, transactionObject);

					foreach (var pair in liste) {
						brukerDb.InsertIntoUserCostCenterSetup(pair.First, pair.Second, transactionObject);
					}
				}
			} catch {
				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		/// <summary>
		/// A null or empty brukerId is rejected with ArgumentException before any database call.
		/// Rows are rewritten only when the list's IsChanged is set: every row for the user is
		/// deleted, then one row is saved per key and value. An unchanged list causes no writes.
		/// </summary>
		internal void LagreBrukerPfeltOppsett(string brukerId,
			GeneriskIdOgVerdiListe<string, string> generiskIdOgVerdiListe,
			ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, generiskIdOgVerdiListe, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			if (String.IsNullOrEmpty(brukerId)) {
				throw new ArgumentException("brukerId must be specified, and cannot be null or empty.");
			}

			try {
				if (generiskIdOgVerdiListe.IsChanged) {
					var brukerDb = new BrukerSqlDb();

					brukerDb.SlettBrukerPfeltOppsett(brukerId, transactionObject);
					foreach (KeyValuePair<string, string> pair in generiskIdOgVerdiListe) {
						brukerDb.LagreBrukerPfeltOppsett(brukerId, pair.Key, pair.Value, transactionObject);
					}
				}
			} catch {
				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		public void LagreBrukerBrukerGruppe(RelationList<string, int> liste) {
			LagreBrukerBrukerGruppe(liste, null);
		}

		/// <summary>
		/// Replaces a user's group links and audits the difference. The steps run in order: read
		/// the old relations and the user, delete, insert each pair, then compare. Skipped only
		/// when the list is new and empty.
		/// </summary>
		internal static void LagreBrukerBrukerGruppe(RelationList<string, int> liste,
			ITransactionHelper
				transaction) {
			Log.TraceEntry(liste, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				if (!liste.IsNew || liste.Count > 0) {
					var brukerDb = new BrukerSqlDb();
					// Read before SlettBrukerBrukerGruppe below, because after that delete the old
					// relations could no longer be compared with the new ones.
					var oldRelationList = ListBrukerBrukerGruppe(transactionObject, liste.ID);
					// Loaded only to supply BrukerId for the audit identity.
					var user = brukerDb.HentBruker(liste.ID, transactionObject);
					brukerDb.SlettBrukerBrukerGruppe(liste.ID, transactionObject);

					foreach (var pair in liste) {
						brukerDb.NyBrukerBrukerGruppe(pair.First, pair.Second, transactionObject);
					}

					// The group number-to-name dictionary goes to GetAuditChanges with the old
					// relations. The Name key is paired with a function that returns each string
					// unchanged.
					var groupNames = brukerDb.ListBrukerGruppe(transactionObject).KeyValueDictionary;
					var changesInMenuGroup = liste.GetAuditChanges(
						AuditLogDataKey.MenuAccessAssignment,
						AuditLogDataKey.NONE,
						AuditLogDataKey.FunctionId,
						oldRelationList,
						groupNames,
						new Pair<AuditLogDataKey, Func<string, object>>(AuditLogDataKey.Name, (s) => s)
					);
					// No audit entry is written when GetAuditChanges returns nothing.
					if (changesInMenuGroup.Any()) {
						var logCargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromSuperUser(user.BrukerId), AuditEventType.UserMenuAccess, changesInMenuGroup);
						var grunndataService = new GrunndataService();
						var auditLogService = new AuditLogService();
						auditLogService.SaveNewLogEntry(logCargo, transactionObject);
					}
				}
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved lagring av BrukerBrukerGruppe", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public bool CheckIfBrukerIdIsInUse(string brukerId) {
			return CheckIfBrukerIdIsInUse(brukerId, null);
		}

		/// <summary>
		/// Returns the data layer's answer for brukerId unchanged.
		/// </summary>
		internal bool CheckIfBrukerIdIsInUse(string brukerId, ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			bool ret;
			try {
				var brukerDb = new BrukerSqlDb();
				ret = brukerDb.CheckIfBrukerIdIsInUse(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				Log.TraceCatch(ex);
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		/// <summary>
		/// Same read pattern; the bare catch rethrows without tracing after aborting an owned
		/// transaction.
		/// </summary>
		internal StringIdOgStringListe ListPfeltOppsettForBruker(string brukerId, ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			StringIdOgStringListe ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListPfeltOppsettForBruker(brukerId, transactionObject);
			} catch {
				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public GeneriskIdOgVerdiListe<string, string> ListBrukerPfeltOppsett(string brukerId) {
			return ListBrukerPfeltOppsett(brukerId, null);
		}

		/// <summary>
		/// Returns the key/value setup list for brukerId that LagreBrukerPfeltOppsett writes.
		/// </summary>
		internal GeneriskIdOgVerdiListe<string, string> ListBrukerPfeltOppsett(string brukerId,
			ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			GeneriskIdOgVerdiListe<string, string> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListBrukerPfeltOppsett(brukerId, transactionObject);
			} catch {
				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public void ChangeBrukerID(string oldBrukerId, string newBrukerId) {
			ChangeBrukerID(oldBrukerId, newBrukerId, null);
		}

		/// <summary>
		/// Renames a user by copying it under the new id, moving references and deleting the old
		/// row. The ids are compared after Trim, so "ola" and "ola " count as equal; then nothing
		/// is done and no transaction object is fetched. The untrimmed values are what the calls
		/// below receive.
		/// </summary>
		internal void ChangeBrukerID(string oldUserId, string newUserId, ITransactionHelper transaction) {
			Log.TraceEntry(oldUserId, newUserId, transaction);
			if (oldUserId.Trim() != newUserId.Trim()) {
				var transactionObject = DataHelper.GetTransactionObject(transaction);

				var brukerDb = new BrukerSqlDb();
				var auditLogService = new AuditLogService();
				var notificationService = new NotificationService();
				try {
					// The copy gets the new id and IsNew so that NyBruker inserts a second row.
					// The email is removed from the old row first, so the two rows never carry the
					// same email at once.
					var newBrukerCargo = HentBruker(oldUserId, transactionObject).Copy();
					brukerDb.RemoveEmailFromBruker(oldUserId, transactionObject);
					newBrukerCargo.IsNew = true;
					newBrukerCargo.BrukerId = newUserId;
					brukerDb.NyBruker(newBrukerCargo, transactionObject);

					var groupService = new BrukerSqlDb();
					groupService.ChangeBrukerIdOnMenuDefaultsCreated(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnMenuFavourites(oldUserId, newUserId, transactionObject);

					var twoFactorAuthDb = new TwoFactorAuthSqlDb();
					// Two-factor rows are moved through TwoFactorAuthSqlDb directly rather than
					// through a service, still on transactionObject.
					twoFactorAuthDb.ReplaceTwoFactorAuthUserId(oldUserId, newUserId, transactionObject);
					twoFactorAuthDb.ReplaceTwoFactorAuthCodesUserId(oldUserId, newUserId, transactionObject);

					_assignmentsService.ChangeUserIdInDepartmentAssignments(oldUserId, newUserId, transactionObject);
					_assignmentsService.ChangeUserIdInPositionAssignments(oldUserId, newUserId, transactionObject);

					groupService.ChangeUserIdInShiftSummaries(oldUserId, newUserId, transactionObject);
					groupService.ChangeUserIdInRowStates(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnBrukerBrukerGruppe(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnLogg(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnWTBrukerSystem(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnSysRappValg(oldUserId, newUserId, transactionObject);
					groupService.ChangeFullmaktBrukerIdOnBruker(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnProsjektOppsett(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnApplikasjonOppsett(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnOppfolgingOppsett(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnGeneriskOppsett(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnAmlHandleViolations(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnDashboardSetup(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnDashboardSetupAssignment(oldUserId, newUserId, transactionObject);

					groupService.ChangeBrukerIdOnWorkScheduleOverviewNote(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnWorkScheduleTemplateNote(oldUserId, newUserId, transactionObject);

					groupService.ChangeBrukerIdOnAmlOppsett(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnGodkjenningOppsett(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnPassordInfo(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnStemplingKorreksjon(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnUtlaan(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnBrukerKsOppsett(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnBrukerKsted(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnBrukerPfeltOppsett(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnResultatKorreksjon(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnAnsatt(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnBrukerCalenderSeries(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnBrukerSchemaseries(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnExportSetup(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnFravaerOppsett(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnEksportFirma(oldUserId, newUserId, transactionObject);
					groupService.ChangeBrukerIdOnUserSettings(oldUserId, newUserId, transactionObject);
					groupService.ChangeUserIdOnVacationTransferRequest(oldUserId, newUserId, transactionObject);

					// Audit log and notification references move through their services, again on
					// the shared transaction.
					auditLogService.ReplaceLogBrukerIdsWithNewValue(oldUserId, newUserId, transactionObject);

					notificationService.ChangeBrukerIdOnNotifications(oldUserId, newUserId, transactionObject);

					// The old row is deleted last, after the new row exists and every reference
					// has moved. Done earlier, tables would still name a user row that no longer
					// exists while the rename runs.
					groupService.SlettBruker(oldUserId, transactionObject);
					Log.TraceExit();
				} catch (Exception ex) {
					Log.TraceCatch(ex);
					if (transaction == null) {
						transactionObject.Abort();
					}
					throw;
				} finally {
					if (transaction == null) {
						transactionObject.FinalizeTransaction();
					}
				}
			}
		}

		internal void SetEpostAdresseToNullForEmployee(int employeeId) {
			SetEpostAdresseToNullForEmployee(employeeId, null);
		}

		/// <summary>
		/// Passes employeeId to SetEpostAdresseToNullForEmployee; the bare catch rethrows untraced.
		/// </summary>
		internal void SetEpostAdresseToNullForEmployee(int employeeId,
			ITransactionHelper transaction) {
			Log.TraceEntry(employeeId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var brukerDb = new BrukerSqlDb();

				brukerDb.SetEpostAdresseToNullForEmployee(employeeId, transactionObject);
			} catch {
				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		public void SaveCalenderSeriesBruker(RelationList<string, long> list, string brukerId) {
			SaveCalenderSeriesBruker(list, brukerId, null);
		}

		/// <summary>
		/// Replaces the user's calendar series: it deletes all of them for brukerId, then inserts
		/// pair.Second for each pair. The brukerId argument supplies the user and pair.First is not
		/// read. There is no IsNew guard, so an empty list leaves the user with no series.
		/// </summary>
		internal void SaveCalenderSeriesBruker(RelationList<string, long> list, string brukerId, ITransactionHelper transaction) {
			Log.TraceEntry(list, brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var dbAccess = new BrukerSqlDb();

				dbAccess.DeleteCalenderSeriesForBruker(brukerId, transactionObject);
				if (list.Count > 0) {
					foreach (Pair<string, long> pair in list) {
						dbAccess.NewCalenderSeriesBruker(pair.Second, brukerId, transactionObject);
					}
				}
			} catch (Exception ex) {
				if (transaction == null) {
					transactionObject.Abort();
				}

				Log.TraceCatch(ex);
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		public void SaveSchemaSeriesBruker(RelationList<string, long> list, string brukerId) {
			SaveSchemaSeriesBruker(list, brukerId, null);
		}

		/// <summary>
		/// Same replace-all pattern as SaveCalenderSeriesBruker, for schema series; only
		/// pair.Second is stored.
		/// </summary>
		internal void SaveSchemaSeriesBruker(RelationList<string, long> list, string brukerId, ITransactionHelper transaction) {
			Log.TraceEntry(list, brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var dbAccess = new BrukerSqlDb();

				dbAccess.DeleteSchemaSeriesForBruker(brukerId, transactionObject);
				if (list.Count > 0) {
					foreach (Pair<string, long> pair in list) {
						dbAccess.NewSchemaSeriesBruker(pair.Second, brukerId, transactionObject);
					}
				}
			} catch (Exception ex) {
				if (transaction == null) {
					transactionObject.Abort();
				}

				Log.TraceCatch(ex);
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		public RelationList<string, long> ListCalenderSeriesBruker(string brukerId) {
			return ListCalenderSeriesBruker(brukerId, null);
		}

		/// <summary>
		/// Static read of the calendar-series relations that SaveCalenderSeriesBruker writes.
		/// </summary>
		internal static RelationList<string, long> ListCalenderSeriesBruker(string brukerId,
			ITransactionHelper
				transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			RelationList<string, long> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListBrukerCalenderSeries(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved henting av BrukerCalenderSeries", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public RelationList<string, long> ListSchemaSeriesBruker(string brukerId) {
			return ListSchemaSeriesBruker(brukerId, null);
		}

		/// <summary>
		/// Static read of the schema-series relations that SaveSchemaSeriesBruker writes.
		/// </summary>
		internal static RelationList<string, long> ListSchemaSeriesBruker(string brukerId
			,
			ITransactionHelper
				transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			RelationList<string, long> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListBrukerSchemaSeries(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch("En feil oppsto ved henting av SchemaSeriesBruker", ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public List<SchemaSeriesCargo> GetSchemaSeriesbySeriesId(string brukerId) {
			return GetSchemaSeriesbySeriesId(brukerId, null);
		}

		/// <summary>
		/// Passes brukerId unchanged to BrukerSqlDb.GetSchemaSeriesbySeriesId and returns its list
		/// of schema-series cargos.
		/// </summary>
		internal List<SchemaSeriesCargo> GetSchemaSeriesbySeriesId(string brukerId,
			ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			List<SchemaSeriesCargo> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.GetSchemaSeriesbySeriesId(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public List<CalenderSeriesCargo> GetCalenderSeriesbySeriesId(string brukerId) {
			return GetCalenderSeriesbySeriesId(brukerId, null);
		}

		/// <summary>
		/// Same pattern as GetSchemaSeriesbySeriesId, for calendar series.
		/// </summary>
		internal List<CalenderSeriesCargo> GetCalenderSeriesbySeriesId(string brukerId,
			ITransactionHelper
				transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			List<CalenderSeriesCargo> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.GetCalenderSeriesbySeriesId(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}


		public void DeleteEksportFirmaBruker(string brukerId) {
			DeleteEksportFirmaBruker(brukerId, null);
		}

		/// <summary>
		/// Deletes the export-company rows for brukerId; SaveEksportFirmaBruker and DeleteUser call
		/// the same data method.
		/// </summary>
		internal void DeleteEksportFirmaBruker(string brukerId, ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var brukerDb = new BrukerSqlDb();
				brukerDb.DeleteEksportFirmaBruker(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		public RelationList<string, int> ListEksportFirmaBruker(string brukerId) {
			return ListEksportFirmaBruker(brukerId, null);
		}

		internal static RelationList<string, int> ListEksportFirmaBruker(string brukerId, ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			RelationList<string, int> ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.ListbrukerEksportFirma(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public void SaveEksportFirmaBruker(RelationList<string, int> relationList) {
			SaveEksportFirmaBruker(relationList, null);
		}

		/// <summary>
		/// No IsNew or empty-list guard: the delete for relationList.ID always runs, so an empty
		/// list removes every row. Each pair is then inserted from First and Second.
		/// </summary>
		internal void SaveEksportFirmaBruker(RelationList<string, int> relationList, ITransactionHelper transaction) {
			Log.TraceEntry(relationList, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var brukerDb = new BrukerSqlDb();

				brukerDb.DeleteEksportFirmaBruker(relationList.ID, transactionObject);
				foreach (var pair in relationList) {
					brukerDb.NewEksportFirmaBruker(pair.First, pair.Second, transactionObject);
				}
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		public string GetBrukerIdByEmail(string email) {
			return GetBrukerIdByEmail(email, null);
		}

		/// <summary>
		/// A null, empty or whitespace email returns null at once; that return sits inside try, so
		/// an owned transaction is still finalized. Otherwise the similar-email matches go through
		/// EmployeeService.GetDuplicateEmailFromEmailsAndUsers. Item1 of its result is returned, or
		/// null when it finds none.
		/// </summary>
		internal string GetBrukerIdByEmail(string email, ITransactionHelper transaction) {
			Log.TraceEntry(email, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				if (String.IsNullOrWhiteSpace(email)) {
					return null;
				}
				string ret = null;
				var managersWithSameEmail = _brukerSqlDb.ListManagersWithSimilarEmail(email, transactionObject);
				var duplicateManagerWithEmailNotAttachedToEmployee =
					EmployeeService.GetDuplicateEmailFromEmailsAndUsers(managersWithSameEmail, email);
				if (duplicateManagerWithEmailNotAttachedToEmployee != null) {
					ret = duplicateManagerWithEmailNotAttachedToEmployee.Value.Item1;
				}

				Log.TraceExit(ret);
				return ret;
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
		}

		public bool AreBrukerAndEmployeeSame(string brukerId, int employeeId) {
			return AreBrukerAndEmployeeSame(brukerId, employeeId, null);
		}

		/// <summary>
		/// Has no access modifier, so it is private and reached only through the public overload.
		/// </summary>
		bool AreBrukerAndEmployeeSame(string brukerId, int employeeId, ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, employeeId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var brukerDb = new BrukerSqlDb();
				return brukerDb.AreBrukerAndEmployeeSame(brukerId, employeeId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
		}

		public int InsertManagerPasswordResetToken(string managerId, string token, string timestamp) {
			return InsertManagerPasswordResetToken(managerId, token, timestamp, null);
		}

		/// <summary>
		/// The trace entry records managerId and timestamp, not the token. The int from
		/// InsertBrukerPasswordResetToken is returned unchanged.
		/// </summary>
		internal int InsertManagerPasswordResetToken(string managerId, string token, string timestamp, ITransactionHelper transaction) {
			Log.TraceEntry(managerId, timestamp, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			int ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.InsertBrukerPasswordResetToken(managerId, token, timestamp, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public UserPasswordResetCargo GetPasswordResetTokenTimestamp(string token) {
			return GetPasswordResetTokenTimestamp(token, null);
		}

		/// <summary>
		/// Private. The trace entry records only the transaction, while the token goes to the data
		/// layer for the lookup.
		/// </summary>
		UserPasswordResetCargo GetPasswordResetTokenTimestamp(string token, ITransactionHelper transaction) {
			Log.TraceEntry(transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			UserPasswordResetCargo ret;

			try {
				var brukerDb = new BrukerSqlDb();

				ret = brukerDb.GetPasswordResetTokenTimestamp(token, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit(ret);
			return ret;
		}

		public void DeletePasswordResetToken(string managerId) {
			DeletePasswordResetToken(managerId, null);
		}

		/// <summary>
		/// Private; removes the reset token stored for managerId through the data layer.
		/// </summary>
		void DeletePasswordResetToken(string managerId, ITransactionHelper transaction) {
			Log.TraceEntry(managerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var brukerDb = new BrukerSqlDb();

				brukerDb.DeletePasswordResetToken(managerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		public (string managerId, string duplicateEmail)? GetDuplicateEmailForDifferentSuperusers(string managerId, string email) {
			return GetDuplicateEmailForDifferentSuperusers(managerId, email, null);
		}

		/// <summary>
		/// Sends the similar emails of other superusers through
		/// EmployeeService.GetDuplicateEmailFromEmailsAndUsers and returns its tuple, or null. A
		/// blank email is not short-circuited here and reaches the data layer.
		/// </summary>
		internal (string managerId, string duplicateEmail)? GetDuplicateEmailForDifferentSuperusers(
			string managerId, string email, ITransactionHelper transaction) {
			Log.TraceEntry(managerId, email, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var brukerService = new BrukerSqlDb();
				(string managerId, string duplicateEmail)? ret =
					EmployeeService.GetDuplicateEmailFromEmailsAndUsers(_brukerSqlDb
						.ListSimilarEmailsOfDifferentSuperusers(managerId, email, transactionObject), email);

				Log.TraceExit(ret);
				return ret;
			} catch (Exception ex) {
				Log.TraceCatch(ex);
				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
		}

		public (string managerId, string duplicateEmail)? GetDuplicateEmailOfSuperuserWithSameEmailNotConnectedToEmployee(int employeeId, string email) {
			return GetDuplicateEmailOfSuperuserWithSameEmailNotConnectedToEmployee(employeeId, email, null);
		}

		/// <summary>
		/// A null, empty or whitespace email returns null after tracing it. Otherwise the similar
		/// emails of superusers not linked to employeeId go through the same duplicate check.
		/// </summary>
		internal (string managerId, string duplicateEmail)? GetDuplicateEmailOfSuperuserWithSameEmailNotConnectedToEmployee(
			int employeeId, string email, ITransactionHelper transaction) {
			Log.TraceEntry(employeeId, email, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				(string managerId, string duplicateEmail)? ret = null;
				if (String.IsNullOrWhiteSpace(email)) {
					Log.TraceExit(ret);
					return ret;
				}

				ret = EmployeeService.GetDuplicateEmailFromEmailsAndUsers(_brukerSqlDb
					.ListSimilarEmailsOfSuperusersNotConnectedToEmployee(employeeId, email, transactionObject), email);

				Log.TraceExit(ret);
				return ret;
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
		}

		public void DeleteBrukerEmail(string brukerId) {
			DeleteBrukerEmail(brukerId, null);
		}

		/// <summary>
		/// Deletes the stored email of brukerId through a local BrukerSqlDb and traces any failure.
		/// </summary>
		internal void DeleteBrukerEmail(string brukerId, ITransactionHelper transaction) {
			Log.TraceEntry(brukerId, transaction);

			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				var brukerService = new BrukerSqlDb();
				brukerService.DeleteBrukerEmail(brukerId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);
				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}
		public void DeleteManagerCostCenter(long costCenterId) {
			DeleteManagerCostCenter(costCenterId, null);
		}
		/// <summary>
		/// Has no explicit TraceEntry or TraceExit calls, unlike the other methods; transaction
		/// ownership follows the same abort-and-finalize pattern.
		/// </summary>
		[Log]
		internal void DeleteManagerCostCenter(long costCenterId, ITransactionHelper transaction) {
			var transactionObject = DataHelper.GetTransactionObject(transaction);

			try {
				_brukerSqlDb.DeleteManagerCostCenter(costCenterId, transactionObject);
			} catch (Exception ex) {
				Log.TraceCatch(ex);

				if (transaction == null) {
					transactionObject.Abort();
				}
				throw;
			} finally {
				if (transaction == null) {
					transactionObject.FinalizeTransaction();
				}
			}
		}
	}
}
