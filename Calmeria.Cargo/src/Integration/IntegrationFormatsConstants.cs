using System.Collections.Generic;


namespace Calmeria.Cargo.Integration
{
  /// <summary>
  /// Allowed format strings shown during import and export setup. The lists are readonly only as
  /// references, so any code may still add or remove entries for every caller.
  /// </summary>
  [System.Serializable]
  public class IntegrationFormatsConstants
  {
    /// <summary>
    /// Hour format values allowed for import/export setup.
    /// </summary>
    public static readonly List<string> HourFormatList = new List<string>() { "####", "##,##", "##.##", "##,###", "##.###", "##.####", "##,####", };

    /// <summary>
    /// Date format values allowed for import/export setup.
    /// </summary>
    public static readonly List<string> DateFormatList = new List<string>() { "dd/MM/yyyy", "dd/MM/yy", "dd.MM.yyyy", "dd.MM.yy", 
                                                                              "yyyy/MM/dd", "yy/MM/dd", "dd-MM-yyyy", "dd-MM-yy",
                                                                              "yyyy.MM.dd", "yy.MM.dd", "yyyy-MM-dd", "yy-MM-dd", 
                                                                              "MM/dd/yyyy", "MM/dd/yy", "MM-dd-yyyy", "MM-dd-yy", "MM.dd.yyyy", 
                                                                              "MM.dd.yy", "ddMMyyyy", "ddMMyy", "yyyyMMdd", "yyMMdd", "1yMM", "yyyy", "yy"
                                                                              };

    /// <summary>
    /// Time format values allowed for import/export setup.
    /// </summary>
    public static readonly List<string> TimeFormatList = new List<string>() { "HH:mm", "HH:mm:ss", "HH:mm:ss.fff" };

    /// <summary>
    /// Percentage format values allowed for import/export setup.
    /// </summary>
    public static readonly List<string> PercentageFormatList = new List<string>() {"####", "##,##", "##.##", "##,####", "##.####", "##%", "###%", "####%B" };

    /// <summary>
    /// The sub string format value used for import/export setup.
    /// </summary>
    public static readonly string SubStringFormat = "substring(#,#)";


    /// <summary>
    /// Map from export setup sort criteria to their field names.
    /// </summary>
    public static readonly Dictionary<ExportSetupSortingCriteriaEnum, string> MapExportSortingToVarious = new Dictionary<ExportSetupSortingCriteriaEnum, string>()
    {
      {ExportSetupSortingCriteriaEnum.ExternalEmployeeId, "ExternalEmployee"},
      {ExportSetupSortingCriteriaEnum.EmployeePositionId, "PositionId"},
      {ExportSetupSortingCriteriaEnum.Pfield1, "PField1"},
      {ExportSetupSortingCriteriaEnum.Pfield2, "PField2"},
      {ExportSetupSortingCriteriaEnum.Pfield3, "PField3"},
      {ExportSetupSortingCriteriaEnum.Pfield4, "PField4"},
      {ExportSetupSortingCriteriaEnum.Pfield5, "PField5"},
    };
  }
}
