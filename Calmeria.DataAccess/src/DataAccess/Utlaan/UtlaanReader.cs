/*
 * Declares an empty internal class with only a parameterless constructor.
 */
using Calmeria.Cargo;
using SupportLibrary.Data;


namespace DataAccess.Utlaan {
internal class UtlaanReader {

	public UtlaanReader() { }

}
}
