namespace Calmeria.Service.Employee
{
  /// <summary>
  /// Settings passed to the ownerless-data lookup; all flags default to false.
  /// </summary>
  public class OwnerlessDataOptions
  {
    //Employees can be internal or external. Security positions are by default positions owned and available throughout the 
    //entire company so it makes no sense checking in the employee context. This option controls that.
    public bool InternalSystemPositionsCanBelongToDifferentEmployees { get; set; }

    public OwnerlessDataOptions()
    {
      
    }
  }
}
