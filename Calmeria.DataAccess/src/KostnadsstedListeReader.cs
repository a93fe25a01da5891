/*
 * Wraps a data reader so each row's id and name columns are read through typed properties, which
 * find each column's position via the inherited index array.
 */
using System;
using System.Data;

using SupportLibrary.Data;

namespace Calmeria.DataAccess {
  /// <summary>
  /// Summary description for KostnadsstedListeReader.
  /// </summary>
  public class KostnadsstedListeReader : DataReaderWrapper {
    public KostnadsstedListeReader(IDataReader reader) : base(reader, typeof(KostnadsstedListeReaderEnum)) {
    }

    private enum KostnadsstedListeReaderEnum {
      /// <summary>
      /// Member order gives ks_id the value 0 and ks_navn the value 1, and GetHashCode returns
      /// these values, which the properties use as index array slots.
      /// </summary>
      ks_id, ks_navn
    }

    public long KsId {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[KostnadsstedListeReaderEnum.ks_id.GetHashCode()]]);
      }
    }

    public String KsNavn {
      get {
        return DataHelper.Null2EmptyString(dataReader[indexArray[KostnadsstedListeReaderEnum.ks_navn.GetHashCode()]]);
      }
    }

  }
}
