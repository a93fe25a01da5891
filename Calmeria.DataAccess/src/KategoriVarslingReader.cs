/*
 * Exposes the current row of an IDataReader as typed, read-only properties. The constructor passes
 * the reader and the private enum type to DataReaderWrapper. Each property then reads its column
 * through indexArray at its enum member's position and converts it with a DataHelper method.
 */
using Calmeria.Cargo;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
  /// <summary>
  /// Summary description for KategoriVarslingReader.
  /// </summary>
  public class KategoriVarslingReader : DataReaderWrapper
  {
    #region Constructor

    public KategoriVarslingReader(System.Data.IDataReader reader) : base(reader, typeof(KategoriVarslingReaderEnum))
    {}

    #endregion

    #region Properties
    /// <summary>
    /// The order of these members sets the indexArray slot each property reads, so reordering them
    /// changes which column every property returns.
    /// </summary>
    enum KategoriVarslingReaderEnum { OppsettId, KategoriNr, Navn, SjekkVerdiType, VerdiStorreEnn, VerdiMindreEnn, send_email_notification }
    public int OppsettId { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriVarslingReaderEnum.OppsettId]]); } }
    public int KategoriNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriVarslingReaderEnum.KategoriNr]]); } }
    public string Navn { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)KategoriVarslingReaderEnum.Navn]]); } }
    /// <summary>
    /// The C# enum cast does not check that the int is a defined SjekkVerdiTypeEnum member, so any
    /// stored number passes through as an enum value.
    /// </summary>
    public SjekkVerdiTypeEnum SjekkVerdiType { get { return (SjekkVerdiTypeEnum)DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriVarslingReaderEnum.SjekkVerdiType]]); } }
    public int VerdiStorreEnn { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriVarslingReaderEnum.VerdiStorreEnn]]); } }
    public int VerdiMindreEnn { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriVarslingReaderEnum.VerdiMindreEnn]]); } }
    public bool SendEmailNotification { get { return DataHelper.Int2bool(dataReader[indexArray[(int)KategoriVarslingReaderEnum.send_email_notification]]); } }
    #endregion
  }
}
