namespace Calmeria.Service
{
    /// <summary>
    /// The job-selection codes of a position (EmployeePositionCargo.DefaultJobSelection) under which
    /// the employee picks jobs. EmployeePositionCargo names the codes without job choice
    /// (DefaultAndPreviousJob 0, NoRegistrationCalculation 1, NoProductionCalculation 3; 2 is its
    /// unset value); these follow them.
    /// </summary>
    public static class DefaultJobSelectionType
    {
        public const short Choose = 4;
        public const short AlwaysChoose = 5;
        public const short DefaultFavorites = 6;
    }
}
