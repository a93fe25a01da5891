using System;


namespace Calmeria.Cargo.Integration.Import
{
  /// <summary>
  /// One absence row read during import; ToString lists the fields for logging.
  /// </summary>
  [System.Serializable]
  public class AbsenceImportCargo
  {
    /// <summary>
    /// External employee ID
    /// </summary>
    public long EmployeeId 
    { 
      get; 
      set; 
    }

    /// <summary>
    /// The absence code.
    /// </summary>
    public int AbsenceCode
    {
      get;
      set;
    }

    /// <summary>
    /// The start date.
    /// </summary>
    public DateTime StartDate
    {
      get;
      set;
    }

    /// <summary>
    /// The end date.
    /// </summary>
    public DateTime EndDate 
    { 
      get; 
      set; 
    }

    /// <summary>
    /// The absence type.
    /// </summary>
    public AbsenceTypeEnum AbsenceType
    {
      get;
      set; 
    }

    /// <summary>
    /// The absence percentage.
    /// </summary>
    public double AbsencePercentage
    {
      get;
      set; 
    }

    /// <summary>
    /// The flag.
    /// </summary>
    public bool Flag 
    { 
      get; 
      set; 
    }

    /// <summary>
    /// The transferred.
    /// </summary>
    public bool Transferred 
    { 
      get; 
      set; 
    }

    /// <summary>
    /// The approved.
    /// </summary>
    public bool Approved 
    { 
      get; 
      set; 
    }

    /// <summary>
    /// The comment.
    /// </summary>
    public string Comment 
    { 
      get; 
      set; 
    }

    /// <summary>
    /// The Wage id.
    /// </summary>
    public string WageId 
    { 
     get; 
     set; 
    }


    /// <summary>
    /// ExternalId (Anceni import only!)
    /// </summary>
    public string ImportReference
    {
      // Set only by the Anceni import; other imports leave it null.
      get;
      set;
    }

    #region Overrides
    public override string ToString()
    {
      // WageId and ImportReference are not part of this text, so two different records can print
      // the same line.
      return string.Format("EmployeeID: {0}, ", EmployeeId) +
             string.Format("AbsenceCode: {0}, ", AbsenceCode) +
             string.Format("StartDate: {0}, ", StartDate) +
             string.Format("EndDate: {0}, ", EndDate) +
             string.Format("AbsenceType: {0}, ", AbsenceType) +
             string.Format("AbsencePercentage: {0}, ", AbsencePercentage) +
             string.Format("Flag: {0}, ", Flag) +
             string.Format("Transferred: {0}, ", Transferred) +
             string.Format("Approved {0}, ", Approved) +
             "Comment: " + Comment;
    }
    #endregion
  }
}
