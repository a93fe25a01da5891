namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// An action found during a calculation that the service carries out afterwards, chosen by
    /// the action's type.
    /// </summary>
    public interface ICalculationAction
    {
    }
}
