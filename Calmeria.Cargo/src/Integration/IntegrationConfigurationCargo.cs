/*
 * Holds the scheduler's recurrence interval for integration runs and tracks whether it has changed
 * since construction.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Integration
{
  [System.Serializable]
  public class IntegrationConfigurationCargo : IPersistable
  {
    /// <summary>
    /// Default of 30, kept when the parameterless constructor runs.
    /// </summary>
    private int _schedulerTimeRecurrence = 30;
    private bool _isChanged;
    private bool _isNew;

    public IntegrationConfigurationCargo()
    {
      // Both constructors mark the object existing, so IsNew becomes true only through its setter.
      _isNew = false;
      _isChanged = false;
    }

    public IntegrationConfigurationCargo(int schedulerTimeRecurrence)
    {
      _isNew = false;
      _schedulerTimeRecurrence = schedulerTimeRecurrence;
      _isChanged = false;
    }

    
    /// <summary>
    /// The lower bound is exclusive and the upper bound inclusive, so 1 to 999 pass and 0 fails.
    /// </summary>
    [RangeValidator(0, RangeBoundaryType.Exclusive, 999, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
    public int SchedulerTimeRecurrence
    {
      get { return _schedulerTimeRecurrence; }
      set
      {
        if (_schedulerTimeRecurrence != value)
        {
          _isChanged = true;
        }
        _schedulerTimeRecurrence = value;
      }
    }

    public bool IsChanged
    {
      get { return _isChanged; }
      set { _isChanged = value; }
    }

    public bool IsNew
    {
      get { return _isNew; }
      set { _isNew = value; }
    }

    /// <summary>
    /// Every field is a value type, so the copy is independent of the original.
    /// </summary>
    public IntegrationConfigurationCargo Copy()
    {
      return ((IntegrationConfigurationCargo)MemberwiseClone());
    }

  }
}
