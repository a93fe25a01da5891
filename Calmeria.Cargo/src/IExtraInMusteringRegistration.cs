/*
 * A registration carrying an extra's string ID and a double quantity.
 */
namespace Calmeria.Cargo
{
    public interface IExtraInMusteringRegistration : IRegistrering
    {
        double ExtraQuantity { get; set; }
        string ExtraId { get; set; }
    }
}
