/*
 * Keys AnsattDatoCargo items by int and adds a lookup by date and a constructor that builds the
 * dictionary from a list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Registrering
{
	[Serializable]
	public class AnsattDatoListe : AbstractStatusChangingIdAndCargoDictionary<int, AnsattDatoCargo>
	{
		/// <summary>
		/// Scans linearly and returns the first item whose Dato equals dato to the tick, time
		/// included; returns null when none matches.
		/// </summary>
		public AnsattDatoCargo HentAnsattDatoMedDato(DateTime dato)
		{
	    foreach (var cargo in this)
	    {
	        var ansattDato = cargo.Value;
	        if (ansattDato.Dato.CompareTo(dato) == 0)
	        {
	          return ansattDato;
	        }
	    }
	    return null;
		}
			
		public AnsattDatoListe()
			: base()
		{
		}
    
    /// <summary>
    /// Keys the items 1, 2, 3 and onward in list order.
    /// </summary>
    public AnsattDatoListe(List<AnsattDatoCargo> list)
    {
      var tempKey = 1;
      foreach (var item in list)
      {
        Add(tempKey, item);
        tempKey++;
      }
    }
	}
}
