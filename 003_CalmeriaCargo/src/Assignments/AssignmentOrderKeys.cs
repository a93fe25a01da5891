namespace Calmeria.Cargo.Assignments
{
    /// <summary>
    /// Implicit values 0 to 6. NationalId is the default sort key.
    /// </summary>
    public enum AssignmentOrderKeys
    {
        NationalId,
        FirstName,
        Department,
        Description,
        AssignmentType,
        ReadOnly,
        LastName
    }
}
