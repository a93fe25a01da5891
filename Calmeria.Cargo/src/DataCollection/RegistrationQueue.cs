/*
 * Keeps the latest registration string for each terminal, where the terminal is the first two
 * characters of the string. RegistrationQueueList maps each two-character prefix to a
 * RegistrationQueueTerminal and replaces the stored string when a newer one arrives for the same
 * terminal. It removes an entry, or reports that one exists, only when the full string matches
 * exactly. Every list operation locks one private object, so calls from several threads do not
 * interleave on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Calmeria.Cargo.DataCollection;

[Serializable]
public class RegistrationQueueTerminal
{
    private readonly string _terminalString;

    public string RegistrationString { get; set; }

    public DateTime TimeStamp { get; set; }

    public string TerminalString
    {
        get
        {
            return _terminalString;
        }
    }

    public RegistrationQueueTerminal(string registrationString)
    {
        // A string shorter than two characters makes Substring throw ArgumentOutOfRangeException
        // here.
        _terminalString = registrationString.Substring(0, 2);
        RegistrationString = registrationString;
        TimeStamp = DateTime.Now;
    }

    /// <summary>
    /// A string for a different terminal is rejected with ArgumentException, so an entry only ever
    /// holds strings with its own prefix. The time stamp is reset to the local time of the update.
    /// </summary>
    public void Update(string newRegistrationString)
    {
        if (newRegistrationString.Substring(0, 2) != _terminalString)
        {
            throw new ArgumentException(string.Format("Invalid terminal string. TerminalString={0}, newRegistrationString={1}", _terminalString, newRegistrationString), "newRegistrationString");
        }

        RegistrationString = newRegistrationString;
        TimeStamp = DateTime.Now;
    }
}

[Serializable]
public class RegistrationQueueList
{
    private readonly Dictionary<string, RegistrationQueueTerminal> _list;
    private readonly object _synchronizedRoot = new object();

    public RegistrationQueueList()
    {
        _list = new Dictionary<string, RegistrationQueueTerminal>();
    }

    public void AddRegistration(string registrationString)
    {
        lock (_synchronizedRoot)
        {
            // A new prefix creates an entry and a known prefix overwrites its stored string, so at
            // most one registration per terminal is kept.
            if (!_list.ContainsKey(registrationString.Substring(0, 2)))
            {
                _list.Add(registrationString.Substring(0, 2), new RegistrationQueueTerminal(registrationString));
            }
            else
            {
                _list[registrationString.Substring(0, 2)].Update(registrationString);
            }
        }
    }

    public void RemoveRegistration(string registrationString)
    {
        lock (_synchronizedRoot)
        {
            // The full string must match, so removing an older registration for a terminal leaves
            // a newer one in place.
            if (_list.ContainsKey(registrationString.Substring(0, 2))
                && _list[registrationString.Substring(0, 2)].RegistrationString == registrationString)
            {
                _list.Remove(registrationString.Substring(0, 2));
            }
        }
    }

    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1121:UseBuiltInTypeAlias", Justification = "Seems like there is a need for a change in style cop")]
    public bool Exists(string registrationString)
    {
        var result = false;
        lock (_synchronizedRoot)
        {
            if (_list.ContainsKey(registrationString.Substring(0, 2))
                && _list[registrationString.Substring(0, 2)].RegistrationString == registrationString)
            {
                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// The key is the two-character terminal prefix, not a full registration string. This getter
    /// takes the lock.
    /// </summary>
    public RegistrationQueueTerminal this[string registrationstring]
    {
        get
        {
            lock (_synchronizedRoot)
            {
                // An unknown prefix throws KeyNotFoundException. The terminal object returned here
                // is then used outside the lock.
                return _list[registrationstring];
            }
        }
    }
}
