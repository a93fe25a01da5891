/*
 * A registration that carries the ID of a cost center.
 */
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    public interface IChangeCostCenterRegistration : IRegistrering
    {
        long CostCenterId { get; set; }
    }
}
