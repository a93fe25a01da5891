/*
 * Holds an employee's AnsattNr, external employee ID, FirmNr and end date as plain settable
 * values.
 */
using System;
using SupportLibrary.SupportLib;


namespace Calmeria.Cargo.Integration
{
  [Serializable]
  public class SweedishSchemaEmployeeDataCargo
  {

    /// <summary>
    /// MinValue for the numbers and the shared minimum date constant mark fields the parameterless
    /// constructor leaves unset.
    /// </summary>
    private long _ansattNr = Int64.MinValue;
    private long _externalEmployeeId = Int64.MinValue;
    private int _firmNr = Int32.MinValue;
    private DateTime _employeeEndDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

    public SweedishSchemaEmployeeDataCargo()
    {
    }

    public SweedishSchemaEmployeeDataCargo(long ansattNr, long externalEmployeeId, int firmNr, DateTime employeeEndDate)
    {
      _ansattNr = ansattNr;
      _externalEmployeeId = externalEmployeeId;
      _firmNr = firmNr;
      _employeeEndDate = employeeEndDate;
    }

    public long AnsattNr
    {
      get { return _ansattNr; }
      set { _ansattNr = value; }
    }
    public long ExternalEmployeeId
    {
      get { return _externalEmployeeId; }
      set { _externalEmployeeId = value; }
    }
    public int FirmNr
    {
      get { return _firmNr; }
      set { _firmNr = value; }
    }
    public DateTime EmployeeEndDate
    {
      get { return _employeeEndDate; }
      set { _employeeEndDate = value; }
    }
  }
}
