/*
 * Holds the header values and employee rows of a person schema, and behaves as a list of
 * HogiaAnstalldCargo by forwarding every IList, ICollection and IEnumerable member to one inner
 * List. Typ and SkapadAv start with preset header strings. DatumTid, Beskrivning and
 * Egendefinierade start empty and are filled through the four-argument constructor or the setters.
 * AnstalldListe exposes that same inner list, so adding rows through it or through the wrapper
 * changes the same collection.
 */
using System.Collections;
using System.Collections.Generic;


namespace Calmeria.Cargo.Integration
{
  [System.Serializable]
  public class HogiaPersonSchemaCargo : IList<HogiaAnstalldCargo>
  {
    #region Class members
    private List<HogiaAnstalldCargo> _anstalldListe;
    /// <summary>
    /// Preset header text that begins with a tab character; neither constructor assigns it, so only
    /// the setter replaces it.
    /// </summary>
    private string _typ = "\tTyp=\"Personschema\"";
    private string _skapadAv = "\tSkapadAv=\"WinTid    ;Typ=Standard\"";
    private string _datumTid = string.Empty;
    private string _beskrivning = string.Empty;
    private string _egendefinierade = string.Empty;
    #endregion

    #region Construction
    public HogiaPersonSchemaCargo()
    {
      _anstalldListe = new List<HogiaAnstalldCargo>();
    }

    /// <summary>
    /// Stores the given list by reference, so later changes the caller makes to it show up here. If
    /// null is passed, every list member throws NullReferenceException until AnstalldListe is set.
    /// </summary>
    public HogiaPersonSchemaCargo(string datumTid, string beskrivning, string egendefinierade, List<HogiaAnstalldCargo> anstalldListe)
    {
      _datumTid = datumTid;
      _beskrivning = beskrivning;
      _egendefinierade = egendefinierade;
      _anstalldListe = anstalldListe;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Försättsrad - Skall alltid vara "Personschema"
    /// </summary>
    public string Typ
    {
      get { return _typ; }
      set { _typ = value; }
    }

    /// <summary>
    /// Programnamn i Access-datafil som skapat filen.
    /// </summary>
    public string SkapadAv
    {
      get { return _skapadAv; }
      set { _skapadAv = value; }
    }

    /// <summary>
    /// Dagens datum.
    /// </summary>
    public string DatumTid
    {
      get { return _datumTid; }
      set { _datumTid = value; }
    }

    /// <summary>
    /// Egendefinierad text som beskriver filen.
    /// </summary>
    public string Beskrivning
    {
      get { return _beskrivning; }
      set { _beskrivning = value; }
    }

    /// <summary>
    /// Definition av personfält.Eftersom denna används vid import behöver inte fältens längd anges OBS förutsätter att nr 12 är Anställningsnummer.
    /// </summary>
    public string Egendefinierade
    {
      get { return _egendefinierade; }
      set { _egendefinierade = value; }
    }

    /// <summary>
    /// The list of employees in the schema.
    /// </summary>
    /// <value>The anstalld lista.</value>
    public List<HogiaAnstalldCargo> AnstalldListe
    {
      get { return _anstalldListe; }
      set { _anstalldListe = value; }
    }

    #endregion

    #region IList<HogiaAnstalldCargo> Members

    public IEnumerator<HogiaAnstalldCargo> GetEnumerator()
    {
      return _anstalldListe.GetEnumerator();
    }

    #endregion

  #region IEnumerable Members

    /// <summary>
    /// Non-generic enumeration reuses the generic enumerator, so both walk the inner list in the
    /// same order.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion

    #region ICollection<HogiaAnstalldCargo> Members

    public void Add(HogiaAnstalldCargo item)
    {
      _anstalldListe.Add(item);
    }

    public void Clear()
    {
      _anstalldListe.Clear();
    }

    public bool Contains(HogiaAnstalldCargo item)
    {
      return _anstalldListe.Contains(item);
    }

    public void CopyTo(HogiaAnstalldCargo[] array, int arrayIndex)
    {
      _anstalldListe.CopyTo(array, arrayIndex);
    }

    public bool Remove(HogiaAnstalldCargo item)
    {
      return _anstalldListe.Remove(item);
    }

    public int Count
    {
      get { return _anstalldListe.Count; }
    }

    public bool IsReadOnly
    {
      // Returns false because every mutating member writes straight through to the inner list.
      get { return false;}
    }

    public int IndexOf(HogiaAnstalldCargo item)
    {
      return _anstalldListe.IndexOf(item);
    }

    public void Insert(int index, HogiaAnstalldCargo item)
    {
      _anstalldListe.Insert(index, item);
    }

    public void RemoveAt(int index)
    {
      _anstalldListe.RemoveAt(index);
    }

    /// <summary>
    /// The inner list checks the index, so an index below zero or at or past Count throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public HogiaAnstalldCargo this[int index]
    {
      get { return _anstalldListe[index]; }
      set { _anstalldListe[index] = value; }
    }
    #endregion
  }
}
