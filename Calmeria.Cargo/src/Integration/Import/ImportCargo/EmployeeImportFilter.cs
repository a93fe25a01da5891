/*
 * Describes which criteria an employee import uses to match employees and positions. The employee
 * criteria go to the base filter and are read back through EmployeeCriteria.
 */
namespace Calmeria.Cargo.Integration.Import.ImportCargo
{
  [System.Serializable]
  public class EmployeeImportFilter : ImportFilter
  {
    public EmployeeImportFilter(string[] employeeCriteria, string[] positionCriteria, bool updateLatestPositionOnly = false)
      : base(employeeCriteria)
    {
      PositionCriteria = positionCriteria;
      UpdateLatestPositionOnly = updateLatestPositionOnly;
    }

    public string[] EmployeeCriteria
    {
      get
      {
        return Criteria;
      }
    }

    public string[] PositionCriteria { get; }

    public bool UpdateLatestPositionOnly { get; }

    /// <summary>
    /// All three presets match employees by EmployeeId and differ only in their position criteria:
    /// WageId, none, or PositionId. Each leaves UpdateLatestPositionOnly false.
    /// </summary>
    public static EmployeeImportFilter Default = new EmployeeImportFilter(new[] { "EmployeeId" }, new[] { "WageId" });
    public static EmployeeImportFilter AllPositions = new EmployeeImportFilter(new[] { "EmployeeId" }, new string[0]);
    public static EmployeeImportFilter DefaultSnapshot = new EmployeeImportFilter(new[] { "EmployeeId" }, new[] { "PositionId" });
  }
}
