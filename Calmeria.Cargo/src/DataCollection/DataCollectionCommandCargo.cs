/*
 * Represents a data collection command as an enum value plus string arguments, tagged with the
 * user and host that issued it. It is built either directly from parts or by parsing a
 * space-separated command line, and CommandLine turns it back into that form.
 * CreateUpdateSaldoTekstCommand and GetUpdateSaldoTekster encode and decode four saldo texts so
 * they survive that round trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Calmeria.Cargo.DataCollection;

[Serializable]
[SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Convention is to have static members first in class.")]
public class DataCollectionCommandCargo : IEnumerable
{
    /// <summary>
    /// The first constructor stores the caller's array as given, so changes made through the
    /// indexer are visible in that array too.
    /// </summary>
    private readonly string[] _arguments;

    public string UserName { get; private set; }

    public string HostName { get; private set; }

    /// <summary>
    /// Null when the command is built from parts; only the parsing constructor sets it.
    /// </summary>
    public DateTime? ReceivedDate { get; private set; }

    public DataCollectionCommandEnum Command { get; private set; }

    public DataCollectionCommandCargo(string userName, string hostName, DataCollectionCommandEnum command, string[] arguments)
    {
        UserName = userName;
        HostName = hostName;
        Command = command;
        ReceivedDate = null;
        _arguments = arguments;
    }

    public DataCollectionCommandCargo(string userName, string hostName, DateTime receivedDate, string commandLine)
    {
        UserName = userName;
        HostName = hostName;
        // Splitting drops empty entries, so a run of spaces counts as one separator. The first
        // token must name a DataCollectionCommandEnum member or Enum.Parse throws
        // ArgumentException, and a blank command line throws when tmpargs[0] is read. Example:
        // "UpdateSaldoTekstOnAllTerminals A B" gives that command with arguments [A, B].
        var tmpargs = commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Command = (DataCollectionCommandEnum)Enum.Parse(typeof(DataCollectionCommandEnum), tmpargs[0]);
        ReceivedDate = receivedDate;
        _arguments = new string[tmpargs.Length - 1];
        for (var i = 0; i < tmpargs.Length; i++)
        {
            if (i != 0)
            {
                _arguments[i - 1] = tmpargs[i];
            }
        }
    }

    public string this[int index]
    {
        get { return _arguments[index]; }
        set { _arguments[index] = value; }
    }

    public string CommandLine
    {
        get
        {
            var result = Command.ToString();
            foreach (var argument in _arguments)
            {
                result += " " + argument;
            }

            return result;
        }
    }

    public override string ToString()
    {
        return CommandLine + " (" + UserName + ", " + HostName + ")";
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _arguments.GetEnumerator();
    }

    public static DataCollectionCommandCargo CreateUpdateSaldoTekstCommand(string userName, string hostName, string saldoTekst1, string saldoTekst2, string saldoTekst3, string saldoTekst4)
    {
        // Null or empty texts become the <empty> marker, because an empty argument would vanish
        // when CommandLine is split again with RemoveEmptyEntries.
        if (string.IsNullOrEmpty(saldoTekst1))
        {
            saldoTekst1 = "<empty>";
        }

        if (string.IsNullOrEmpty(saldoTekst2))
        {
            saldoTekst2 = "<empty>";
        }

        if (string.IsNullOrEmpty(saldoTekst3))
        {
            saldoTekst3 = "<empty>";
        }

        if (string.IsNullOrEmpty(saldoTekst4))
        {
            saldoTekst4 = "<empty>";
        }

        // Spaces become underscores so each text stays a single token on the space-separated
        // command line.
        var args = new[]
        {
            saldoTekst1.Replace(' ', '_'),
            saldoTekst2.Replace(' ', '_'),
            saldoTekst3.Replace(' ', '_'),
            saldoTekst4.Replace(' ', '_'),
        };

        return new DataCollectionCommandCargo(userName, hostName, DataCollectionCommandEnum.UpdateSaldoTekstOnAllTerminals, args);
    }

    public static List<string> GetUpdateSaldoTekster(DataCollectionCommandCargo command)
    {
        if (command.Command != DataCollectionCommandEnum.UpdateSaldoTekstOnAllTerminals)
        {
            throw new ArgumentException("Only works with commands that are DataCollectionCommandEnum.UpdateSaldoTekstOnAllTerminals", "command");
        }

        if (command._arguments.Length != 4)
        {
            throw new ArgumentException("Invalid number of commandline arguments. Expected 4, got " + command._arguments.Length, "command");
        }

        var saldoTekster = new List<string>(4);
        // Turns the <empty> marker back into an empty string by writing through the indexer, so
        // the command that was passed in is changed as well.
        for (var i = 0; i < 4; i++)
        {
            if (command[i] == "<empty>")
            {
                command[i] = "";
            }
        }

        // Enumerates the arguments through the non-generic enumerator and restores the spaces; for
        // example, "A_B" comes back as "A B".
        saldoTekster.AddRange(from string argument in command select argument.Replace('_', ' '));

        return saldoTekster;
    }
}
