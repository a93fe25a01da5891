namespace Calmeria.Cargo
{
    /// <summary>
    /// Only the first value is explicit; the rest follow as 1 and 2.
    /// </summary>
    public enum AssignmentQueryType
    {
        CalculatedAssignments = 0,
        ExplicitAssignments,
        AuthorizedAssignments,
        ASSIGNMENTS = 3,
        AssignmentsOnly = 4,
        Everyday = 6,
        ExplicitSetupForEditingUnwantedAssignments = 7,
        FoundByPermissionCheck = 8,
        PositionAssignmentOfWinTidUser = 9,
        PositionAuthorizationOfWinTidUser = 10,
        ShiftPlanning = 11,
        ShiftPublish = 12,
    }
}
