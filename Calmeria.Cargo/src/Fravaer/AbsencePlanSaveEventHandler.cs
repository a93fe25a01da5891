/*
 * Handler signature for saving an absence plan.
 */
namespace Calmeria.Cargo.Fravaer
{
    public delegate void AbsencePlanSaveEventHandler(object sender, AbsencePlanSaveEventArgs e);
}
