/*
 * A service layer over a single DataCollectionSqlDb instance. It reads and writes terminals,
 * streams, queued commands, collection status, heartbeats, registration-type string configurations
 * and outbound terminal data commands. Each public method passes a null transaction to an internal
 * overload, and the internal overload runs its work through DataHelper.TransactionWrapper with the
 * helper t. Composite operations hand that same t to the nested calls, so all of their steps share
 * one transaction helper. It also builds fixed-layout command strings that clear and refill four
 * list rows (15–18) on each terminal.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calmeria.Cargo.DataCollection;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess.DataCollection;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

#endregion

namespace Calmeria.Service.DataCollection
{
    [Log]
    public class DataCollectionService : AbstractService
    {
        /// <summary>
        /// Every database call in this service goes through this one instance, created with the
        /// service.
        /// </summary>
        private readonly DataCollectionSqlDb _dataCollectionDb = new DataCollectionSqlDb();
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (DataCollectionService));

        public DataCollectionService()
        {
        }

        public Dictionary<BCommRegistrationTypeEnum, BCommRegistrationType> ListRegistrationTypeStringConfiguration()
        {
            return ListRegistrationTypeStringConfiguration(null);
        }

        /// <summary>
        /// Returns an empty dictionary when no type has a stored configuration. Each lookup calls
        /// the internal overload with t, so all per-type reads share the caller's transaction
        /// helper.
        /// </summary>
        internal Dictionary<BCommRegistrationTypeEnum, BCommRegistrationType> ListRegistrationTypeStringConfiguration(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var regTypes = new Dictionary<BCommRegistrationTypeEnum, BCommRegistrationType>();
                
                foreach (var regType in Enum.GetNames(typeof(BCommRegistrationTypeEnum)))
                {
                    // Each enum name is parsed back to its value before lookup. A type with no
                    // stored configuration comes back null and is left out.
                    var regTypeOfEnum = GetRegistrationTypeStringConfiguration((BCommRegistrationTypeEnum)Enum.Parse(typeof(BCommRegistrationTypeEnum), regType), t);
                    if (regTypeOfEnum != null)
                    {
                        // The key is the Type of the returned configuration, not the loop value,
                        // so two results with the same Type make Add throw.
                        regTypes.Add(regTypeOfEnum.Type, regTypeOfEnum);
                    }
                }
                return regTypes;
            });
        }

        public BCommRegistrationType GetRegistrationTypeStringConfiguration(BCommRegistrationTypeEnum type)
        {
            return GetRegistrationTypeStringConfiguration(type, null);
        }

        internal BCommRegistrationType GetRegistrationTypeStringConfiguration(BCommRegistrationTypeEnum type, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                return _dataCollectionDb.GetRegistrationTypeStringConfiguration(type, t);
            });
        }

        public Dictionary<string, TerminalCargo> ListTerminals()
        {
            return ListTerminals(null);
        }

        internal Dictionary<string, TerminalCargo> ListTerminals(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _dataCollectionDb.ListTerminals(t));
        }

        public void UpdateTerminals(Dictionary<string, TerminalCargo> terminalList)
        {
            UpdateTerminals(terminalList, null);
        }

        /// <summary>
        /// The existing terminals are read before DeleteTerminals runs, because after the delete
        /// the stored IsCompatibleMode flags can no longer be recovered. The incoming TerminalCargo
        /// objects are changed in place before being saved.
        /// </summary>
        internal void UpdateTerminals(Dictionary<string, TerminalCargo> terminalList, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var terminalsInDatabase = _dataCollectionDb.ListTerminals(t);

                _dataCollectionDb.DeleteTerminals(t);

            	foreach (var terminal in terminalList.Values)
            	{
					// Matching is by Address, the dictionary key returned by ListTerminals. A
					// terminal with no stored match keeps whatever IsCompatibleMode it arrived
					// with.
					if (terminalsInDatabase.ContainsKey(terminal.Address))
					{
						terminal.IsCompatibleMode = terminalsInDatabase[terminal.Address].IsCompatibleMode;
					}
					
					_dataCollectionDb.SaveTerminal(terminal, t);
            	}
            });
        }

        public void SetTerminalOfflineForRepairs(string address, bool setOffline)
        {
            SetTerminalOfflineForRepairs(address, setOffline, null);
        }

        internal void SetTerminalOfflineForRepairs(string address, bool setOffline, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                _dataCollectionDb.SetTerminalOffline(address, setOffline, t);
            });
        }

        public Dictionary<int, StreamCargo> ListStreams()
        {
            return ListStreams(null);
        }

        internal Dictionary<int, StreamCargo> ListStreams(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _dataCollectionDb.ListStreams(t));
        }

        public void UpdateStreams(Dictionary<int, StreamCargo> streams)
        {
            UpdateStreams(streams, null);
        }

        /// <summary>
        /// The delete step takes no stream argument, and then each dictionary value is added. The
        /// dictionary keys are not used when saving, only the values.
        /// </summary>
        internal void UpdateStreams(Dictionary<int, StreamCargo> streams, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                _dataCollectionDb.DeleteStreams(t);

                foreach (var stream in streams.Values)
                    _dataCollectionDb.AddStream(stream, t);
            });
        }

        public void DeleteStreams()
        {
            DeleteStreams(null);
        }

        internal void DeleteStreams(ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                _dataCollectionDb.DeleteStreams(t);
            });
        }

        public void SendCommand(DataCollectionCommandCargo command)
        {
            SendCommand(command, null);
        }

        internal void SendCommand(DataCollectionCommandCargo command, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _dataCollectionDb.SendCommand(command, t));
        }

        public DataCollectionCommandCargo GetNextCommand()
        {
            return GetNextCommand(null);
        }

        /// <summary>
        /// Whatever the database layer returns is passed through unchanged, including a null
        /// result.
        /// </summary>
        internal DataCollectionCommandCargo GetNextCommand(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                return _dataCollectionDb.GetNextCommand(t);
            });
        }

        public void DeleteCommand(DataCollectionCommandCargo command)
        {
            DeleteCommand(command, null);
        }

        internal void DeleteCommand(DataCollectionCommandCargo command, ITransactionHelper transaction)
        {
            // Removes only the given command, unlike DeleteAllCommands below.
            DataHelper.TransactionWrapper(transaction, t => _dataCollectionDb.DeleteCommand(command, t));
        }

        public void DeleteAllCommands()
        {
            DeleteAllCommands(null);
        }

        internal void DeleteAllCommands(ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _dataCollectionDb.DeleteAllCommands(t));
        }


        public DataCollectionStatusCargo GetStatus()
        {
            return GetStatus(null);
        }

        internal DataCollectionStatusCargo GetStatus(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction,
                t => _dataCollectionDb.GetStatus(t));
        }

        public void SaveStatus(DataCollectionStatusCargo status)
        {
            SaveStatus(status, null);
        }

        /// <summary>
        /// Chooses between insert and update. A status whose LastUpdated still equals the
        /// DATETIME_MINVALUE_FOR_WINTID sentinel is added as new, and any other value updates the
        /// stored row. A new status object must therefore keep LastUpdated at that sentinel to be
        /// inserted.
        /// </summary>
        internal void SaveStatus(DataCollectionStatusCargo status, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                if (status.LastUpdated == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    _dataCollectionDb.AddStatus(status, t);
                else
                    _dataCollectionDb.SaveStatus(status, t);
            });
        }

        /// <summary>
        /// The optional bcommHeartbeat value, null by default, is passed through unchanged to the
        /// database call, which takes the transaction as its first argument.
        /// </summary>
        public void HeartbeatPulse(DateTime? bcommHeartbeat = null)
        {
            HeartbeatPulse(bcommHeartbeat, null);
        }

        internal void HeartbeatPulse(DateTime? bcommHeartbeat, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _dataCollectionDb.HeartBeatPulse(t, bcommHeartbeat));
        }

        public GeneriskIdOgVerdiListe<long, UtDataCommandCargo> ListUtDataCommands()
        {
            return ListUtDataCommands(null);
        }

        internal GeneriskIdOgVerdiListe<long, UtDataCommandCargo> ListUtDataCommands(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper<GeneriskIdOgVerdiListe<long, UtDataCommandCargo>>(transaction,
                t => _dataCollectionDb.ListUtDataCommands(t));
        }

        public int SaveUtDataCommand(UtDataCommandCargo command)
        {
            return SaveUtDataCommand(command, null);
        }

        /// <summary>
        /// The int returned by the database save is handed back to the caller unchanged.
        /// </summary>
        internal int SaveUtDataCommand(UtDataCommandCargo command, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _dataCollectionDb.SaveUtDataCommand(command, t));
        }

        public void DeleteUtDataCommand(long sequenceNumber)
        {
            DeleteUtDataCommand(sequenceNumber, null);
        }

        internal void DeleteUtDataCommand(long sequenceNumber, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _dataCollectionDb.DeleteUtDataCommand(sequenceNumber, t));
        }

        public void DeleteAllUtDataCommands()
        {
            DeleteAllUtDataCommands(null);
        }

        internal void DeleteAllUtDataCommands(ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _dataCollectionDb.DeleteAllUtDataCommands(t));
        }

        public Dictionary<BCommRegistrationTypeEnum, BCommRegistrationType> ListSomeRegistrationTypeStringConfiguration(List<BCommRegistrationTypeEnum> stemplingerList)
        {
            return ListSomeRegistrationTypeStringConfiguration(stemplingerList, null);
        }

        /// <summary>
        /// Works like ListRegistrationTypeStringConfiguration, but only for the listed types. Each
        /// value is turned into its name and parsed back to the same value. A type listed twice
        /// with a stored configuration makes the second Add throw, and a null list throws when
        /// Select runs.
        /// </summary>
        internal Dictionary<BCommRegistrationTypeEnum, BCommRegistrationType> ListSomeRegistrationTypeStringConfiguration(List<BCommRegistrationTypeEnum> stemplingerList, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var regTypes = new Dictionary<BCommRegistrationTypeEnum, BCommRegistrationType>();

                foreach (var regType in stemplingerList.Select(type => type.ToString()).ToList())
                {
                    var regTypeOfEnum = GetRegistrationTypeStringConfiguration((BCommRegistrationTypeEnum)Enum.Parse(typeof(BCommRegistrationTypeEnum), regType), t);
                    if (regTypeOfEnum != null)
                    {
                        regTypes.Add(regTypeOfEnum.Type, regTypeOfEnum);
                    }
                }
                return regTypes;
            });
        }

        public void SaveRegistrationDefinition(BcommRegistrationTypesDefinitionCargo typeDefinition)
        {
            SaveRegistrationDefinition(typeDefinition, null);
        }

        /// <summary>
        /// Builds the registration types from the definition, then deletes the stored configuration
        /// of exactly those type names. After that it inserts one configuration row for each block
        /// of each type. Types missing from the definition are not part of the delete list, so
        /// their rows are left as they were.
        /// </summary>
        internal void SaveRegistrationDefinition(BcommRegistrationTypesDefinitionCargo typeDefinition, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var registrationTypes = BCommRegistrationType.CreateRegistrationTypes(typeDefinition);

                var typesToDelete = registrationTypes.Select(regType => regType.Type.ToString()).ToList();
                _dataCollectionDb.DeleteAllRegistrationTypeStringConfiguration(typesToDelete, t);

                foreach (var registrationType in registrationTypes)
                {
                    foreach (var blokk in registrationType)
                    {
                        _dataCollectionDb.NewRegistrationTypeStringConfiguration(registrationType.Type, blokk, t);
                    }
                }
            });
        }

        /// <summary>
        /// Builds four commands per terminal, for rows 15 to 18. Rows 15 to 17 get 8 copies of the
        /// filler pattern and row 18 gets 6, which makes 30 slots. That matches the 30 entries and
        /// the 8/8/8/6 blocks written by GetTerminalListsDataCommands. A terminal listed twice gets
        /// its commands twice.
        /// </summary>
        public List<UtDataCommandCargo> GetClearTerminalListsCommands(List<string> terminals)
        {
            var listOfDataCommands = new List<UtDataCommandCargo>();

            foreach (var terminal in terminals)
            {
                for (var i = 15; i <= 18; i++)
                {
                    // For example, i = 15 gives ">3W1500" followed by eight filler copies, and i =
                    // 18 gives ">3W1800" followed by six.
                    var data  = string.Format(">3W{0}00{1}", i, string.Concat(Enumerable.Repeat("--00------------------------", i < 18 ? 8 : 6)));
                    listOfDataCommands.Add(new UtDataCommandCargo
                    {
                        Data = data,
                        TerminalAddress = terminal
                    });
                }
            }
            return listOfDataCommands;
        }

        /// <summary>
        /// Henter liste med kommandoer for å oppdatere Pocket program med data som vises i Talkman.
        /// </summary>
        public List<UtDataCommandCargo> GetTerminalListsDataCommands(List<TerminalProjectListEntryCargo> workTables)
        {
            var listOfDataCommands = new List<UtDataCommandCargo>();

            // Produces each distinct terminal once, in the order it first appears in workTables.
            foreach (var terminal in workTables.GroupBy(workTable=>workTable.Terminal).Select(grp=>grp.First()).Select(x=>x.Terminal).ToList())
            {
                // Take(30) runs before OrderBy. So the first 30 entries for the terminal are
                // chosen in input order and only then sorted by Pfield1Nr. Any later entries are
                // dropped, even if their Pfield1Nr is smaller.
                var first30 =
                    workTables.Where(x => x.Terminal == terminal)
                        .Take(30)
                        .OrderBy(y => y.Pfield1Nr)
                        .ToList();

                // Writes one ">3N" command per entry into slot 60 + i, with the name cut to at
                // most 20 characters. For example, i = 2 and name "Warehouse" gives
                // ">3N62Warehouse". A null Pfield1Name throws here.
                for (var i = 0; i < first30.Count; i++)
                {
                    var workTable = first30[i];

                    var dataPart =
                        string.Format(">3N{0}{1}", 60 + i,
                            workTable.Pfield1Name.Substring(0, workTable.Pfield1Name.Length > 20 ? 20 : workTable.Pfield1Name.Length));

                    listOfDataCommands.Add(
                        new UtDataCommandCargo
                        {
                            Data = dataPart,
                            TerminalAddress = terminal
                        });
                }

                // The builder is reused for all four row blocks, so each block is cleared before
                // the next one is filled.
                var dataPart1 = new StringBuilder();
                // Entries 0 to 7 go into row 15. Each entry is a two-digit index, then the
                // two-digit slot 60 + i, then Pfield1Nr left-aligned in 24 columns. For example, i
                // = 3 with Pfield1Nr 42 gives "0363" followed by "42" padded to 24. Longer values
                // are not cut.
                for (var i = 0; i < 8 && i < first30.Count; i++)
                {
                    var terminalOversiktCargo = first30[i];

                    var Terminal_Oversikt_PField1Nr = terminalOversiktCargo.Pfield1Nr;

                    dataPart1.Append(string.Format("0{0}{1}{2,-24}", i, 60 + i, Terminal_Oversikt_PField1Nr));
                }
                // A row command is only added when its block has at least one entry. A terminal
                // with 5 entries therefore gets only the row 15 command.
                if (dataPart1.Length > 0)
                {
                    var data = dataPart1.Insert(0, ">3W1510").ToString();
                    listOfDataCommands.Add(
                        new UtDataCommandCargo
                        {
                            Data = data,
                            TerminalAddress = terminal
                        });
                }

                // Insert added the ">3W1510" prefix to the builder itself, so Clear is needed
                // before the next block.
                dataPart1 = dataPart1.Clear();
                // Entries 8 to 15 go into row 16. PadLeft keeps the index at two digits, so 8 and
                // 9 become "08" and "09", matching the "0{i}" form of the first block.
                for (var i = 8; i < 16 && i < first30.Count; i++)
                {
                    var terminalOversiktCargo = first30[i];
                    var Terminal_Oversikt_PField1Nr = terminalOversiktCargo.Pfield1Nr;

                    dataPart1.Append(string.Format("{0}{1}{2,-24}", i.ToString().PadLeft(2, '0'), 60 + i,
                        Terminal_Oversikt_PField1Nr));
                }
                if (dataPart1.Length > 0)
                {
                    var data = dataPart1.Insert(0, ">3W1610").ToString();
                    listOfDataCommands.Add(
                        new UtDataCommandCargo
                        {
                            Data = data,
                            TerminalAddress = terminal
                        });
                }

                dataPart1 = dataPart1.Clear();
                // Entries 16 to 23 go into row 17. These indexes already have two digits, so no
                // padding is applied.
                for (var i = 16; i < 24 && i < first30.Count; i++)
                {
                    var terminalOversiktCargo = first30[i];
                    var Terminal_Oversikt_PField1Nr = terminalOversiktCargo.Pfield1Nr;
                    dataPart1.Append(string.Format("{0}{1}{2,-24}", i, 60 + i, Terminal_Oversikt_PField1Nr));
                }
                if (dataPart1.Length > 0)
                {
                    var data = dataPart1.Insert(0, ">3W1710").ToString();
                    listOfDataCommands.Add(
                        new UtDataCommandCargo
                        {
                            Data = data,
                            TerminalAddress = terminal
                        });
                }

                dataPart1 = dataPart1.Clear();
                // Entries 24 to 29 go into row 18, at most six of them, because first30 holds no
                // more than 30 entries.
                for (var i = 24; i < 30 && i < first30.Count; i++)
                {
                    var terminalOversiktCargo = first30[i];
                    var Terminal_Oversikt_PField1Nr = terminalOversiktCargo.Pfield1Nr;
                    dataPart1.Append(string.Format("{0}{1}{2,-24}", i, 60 + i, Terminal_Oversikt_PField1Nr));
                }
                if (dataPart1.Length > 0)
                {
                    var data = dataPart1.Insert(0, ">3W1810").ToString();
                    listOfDataCommands.Add(
                        new UtDataCommandCargo
                        {
                            Data = data,
                            TerminalAddress = terminal
                        });
                }
            }
            return listOfDataCommands;
        }

        public void UpdateTerminalProjectLists(List<TerminalProjectListEntryCargo> worktable)
        {
            UpdateTerminalProjectLists(worktable, null);
        }

        /// <summary>
        /// First builds the distinct terminal list, then saves all clear commands, then all data
        /// commands, each through SaveUtDataCommand with the same t. Clearing all four rows first
        /// means rows that a short list does not rewrite are reset to filler. For example, with 10
        /// entries, rows 17 and 18 get only the clear command.
        /// </summary>
        internal void UpdateTerminalProjectLists(List<TerminalProjectListEntryCargo> worktable, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var activeTerminals =
                    worktable.GroupBy(workTable => workTable.Terminal)
                        .Select(grp => grp.First())
                        .Select(x => x.Terminal)
                        .ToList();

                foreach (var dataCommand in GetClearTerminalListsCommands(activeTerminals))
                {
                    SaveUtDataCommand(dataCommand, t);
                }

                // The data commands are built here without database access; only the saves inside
                // the loop use t.
                foreach (var terminalDataCommands in GetTerminalListsDataCommands(worktable))
                {
                    SaveUtDataCommand(terminalDataCommands, t);
                }
            });
        }
    }
}
