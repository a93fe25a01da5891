using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.ExtensionMethods;


namespace DataAccess.Utlaan {
/// <summary>
/// Empty placeholder reader with no members yet.
/// </summary>
internal class UtlaanReader {

	public UtlaanReader() { }

}
}
