/*
 * Planned-absence plugin hooks, with validation before create and edit and calls after delete,
 * create and edit.
 */
namespace Calmeria.Cargo.Plugins
{
    using Calmeria.Cargo.Fravaer;

    public interface IFravaerServicePlugin : IWintidPlugin
    {
        #region "Planlagt Fravaer"
        void ValidateBeforeCreateNewPlanlagtFravaer(FravaersPlanCargo cargo);
        /// <summary>
        /// Edit hooks receive both the new and the original cargo.
        /// </summary>
        void ValidateBeforeEditPlanlagtFravaer(FravaersPlanCargo newCargo, FravaersPlanCargo originalCargo);
        void PostDeletePlanlagtFravaer(FravaersPlanCargo cargo);
        string PostCreatePlanlagtFravaer(FravaersPlanCargo cargo);
        string PostEditPlanlagtFravaer(FravaersPlanCargo newCargo, FravaersPlanCargo originalCargo);
        #endregion
    }
}
