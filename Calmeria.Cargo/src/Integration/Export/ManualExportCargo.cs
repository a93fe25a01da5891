/*
 * Describes one manual export run: the chosen setup, the target file path, a date range, selected
 * IDs and user input. It is protobuf-serializable and checked by the validation block. Attributes
 * require ExportSetupID to be zero or more and Filepath to be 1 to 260 characters long and match a
 * path pattern. ValidateFromDateToDate rejects a range whose start is after its end.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using SupportLibrary.SupportLib;
using Calmeria.Resources;
using ProtoBuf;

namespace Calmeria.Cargo.Integration.Export;

[Serializable]
[HasSelfValidation]
[ProtoContract]
public class ManualExportCargo
{
    /// <summary>
    /// The default of -1 falls outside the 0 to int.MaxValue range, so a new object fails
    /// validation until a setup is chosen.
    /// </summary>
    [ProtoMember(1)]
    [RangeValidator(0, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceName = nameof(WinTid.Validation_SelectConfiguration), MessageTemplateResourceType = typeof(WinTid))]
    public int ExportSetupID { get; set; } = -1;

    /// <summary>
    ///     Exports are also by the webAPI, this is why a filepath is required
    ///     so the API can create a path to the export when running the api/Export with ?export =?
    /// </summary>
    [ProtoMember(3)]
    [ValidatorComposition(CompositionType.And)]
    [StringLengthValidator(1, 260, MessageTemplateResourceName = nameof(WinTid.Validation_FieldMustBeBetween), MessageTemplateResourceType = typeof(WinTid))]
    [RegexValidator(@"^([a-zA-Z]\:|\\\\[^\/\\:*?<>|\""]+\\[^\/\\:*?<>|\""]+)(\\[^\/\\:*?<>|\""]+)+\.[a-zA-Z]{2,3}(/\S*)?$", MessageTemplateResourceName = nameof(WinTid.Validation_FieldMustBePath), MessageTemplateResourceType = typeof(WinTid))]
    public string Filepath { get; set; } = string.Empty;

    [ProtoMember(2)]
    public string ExportSetUpDesc { get; set; }

    /// <summary>
    /// Fromdate and Todate both default to the WinTid minimum date, so a new object passes the date
    /// order check.
    /// </summary>
    [ProtoMember(4)]
    public DateTime Fromdate { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

    [ProtoMember(5)]
    public DateTime Todate { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

    public ManualExportCargo()
    {
    }

    /// <summary>
    /// Assigns through the properties, so the default values are replaced. File is not set here.
    /// </summary>
    public ManualExportCargo(int exportSetupId, string exportSetUpDesc, string filepath, DateTime fromdate, DateTime todate, List<string> selectionIdsList, IdOgStrengListe userInput, IdOgStrengListe exportFieldsUserInput)
    {
        ExportSetupID = exportSetupId;
        ExportSetUpDesc = exportSetUpDesc;
        Filepath = filepath;
        Fromdate = fromdate;
        Todate = todate;
        SelectionIdsList = selectionIdsList;
        UserInput = userInput;
        ExportFieldsUserInput = exportFieldsUserInput;
    }

    /// <summary>
    /// ObjectValidator makes the validation block validate the list as an object.
    /// </summary>
    [ObjectValidator]
    [ProtoMember(6)]
    public List<string> SelectionIdsList { get; set; }

    [ProtoMember(7)]
    public IdOgStrengListe UserInput { get; set; }

    [ProtoMember(8)]
    public IdOgStrengListe ExportFieldsUserInput { get; set; }

    /// <summary>
    /// File has no ProtoMember, so protobuf-net leaves it out of the serialized form.
    /// </summary>
    public FilePathCargo File { get; set; }

    [SelfValidation]
    public void ValidateFromDateToDate(ValidationResults results)
    {
        // Only a strictly later Fromdate fails. For example, a Fromdate and Todate on the same day
        // pass, while a Fromdate one day after Todate adds a result.
        if (DateTime.Compare(Fromdate, Todate) > 0)
        {
            results.AddResult(new ValidationResult(WinTid.Validation_FieldFromDateLessThanToDate, Fromdate, "Fromdate", null, null));
        }
    }
}
