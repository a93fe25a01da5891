/*
 * Maps a configured export field id to the text for one field of one exported row, for mustering,
 * production and schema-time exports, each with a flat-file method and an XML method. Each method
 * switches on eCargo.FieldID and picks the matching value. That value is one of the row cargo, the
 * row number, today's date, a fixed value or the shared _lopenummer counter. It is passed to
 * ApplyFieldFormat or ApplyRowFieldFormat together with the setup's format settings. Flat methods
 * pass fixed length, adjustment and fill character, while XML methods pass only a format string.
 * An id that matches no case yields null.
 */
using System;
using System.Globalization;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Felles;
using SupportLibrary.Extensions;

namespace Calmeria.Service.Integration.Export
{
  public partial class ExportService : IntegrationBase
  {
    /// <summary>
    /// with the fieldId we determine what value the caller gets. This is the main method for mustering
    /// </summary>
    public string GetFormattedValueFromMusteringExportByFieldId(ExportSetupFormatCargo eCargo, VariousExportCargo cargo)
    {
      // Flat mustering field. Every case passes FixedLength, Adjustment and FillCharacter as the
      // second to fourth arguments, and the format goes into one of four trailing slots. The fifth
      // slot takes dates, country code and birth date, the sixth takes Result, and the seventh
      // takes identifiers, wage type and week number. Person number, free text and the sequence
      // number fill no trailing slot.
      switch (eCargo.FieldID)
      {
        case (int)MusteringExportFieldEnum.EmployeePositionId:
          return ApplyFieldFormat(cargo.PositionIdString, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.EmployeeWageNumber:
          return ApplyFieldFormat(cargo.EmployeeWageNumber, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.FirmId:
          return ApplyFieldFormat(cargo.FirmId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.DepartmentId:
          return ApplyFieldFormat(cargo.DepartmentId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.DepartmentIdAlfa:
          return ApplyFieldFormat(cargo.DepartmentAlfaId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.Date:
          // When no date format is configured, the application-wide DatoFormat is fetched and
          // assigned onto eCargo.FieldFormat itself rather than a local. Date, StartDatePeriod,
          // EndDatePeriod and CurrentDate in this method repeat the same fallback before
          // formatting.
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyFieldFormat(cargo.DateString, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)MusteringExportFieldEnum.StartDatePeriod:
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyFieldFormat(cargo.StartDatePeriod, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)MusteringExportFieldEnum.EndDatePeriod:
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyFieldFormat(cargo.EndDatePeriod, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)MusteringExportFieldEnum.WageType:
          return ApplyFieldFormat(cargo.WageType, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.Result:
          // Result's format goes into the sixth slot. When the cargo exports results in days,
          // string.Empty is passed instead of the configured format, so a FieldFormat set on this
          // field takes effect only for the other result options.
          return ApplyFieldFormat(cargo.Result, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, cargo.ExportResultOption == ExportResultIn.Days ? string.Empty : eCargo.FieldFormat, null, null);
        case (int)MusteringExportFieldEnum.JobCategoryId:
          return ApplyFieldFormat(cargo.JobCategoryId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.EmployeePersonNumber:
          // Person number passes no format at all, so any FieldFormat configured for this field is
          // ignored. Only length, adjustment and fill are passed.
          return ApplyFieldFormat(cargo.EmployeePersonNumber, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)MusteringExportFieldEnum.FreeText:
          // For free text the configured FieldFormat is not used as a format. It is the argument
          // to cargo.GetFritekst, and the returned text is passed on with no trailing slot filled.
          return ApplyFieldFormat(cargo.GetFritekst(eCargo.FieldFormat), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)MusteringExportFieldEnum.AutomaticSequenceNumber:
          // _lopenummer is a field of ExportService, not of the row cargo, so every row formatted
          // by this instance gets the same value until the field changes. The XML variants read
          // the same field.
          return ApplyFieldFormat(_lopenummer, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)MusteringExportFieldEnum.ExternalEmployeeId:
          return ApplyFieldFormat(cargo.ExternalEmployeeId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.WeekNr:
          return ApplyFieldFormat(cargo.WeekNr, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.CurrentDate:
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          // DateTime.Today is midnight of the local date, and ToString() with no arguments uses
          // the current culture's general pattern. The string handed over therefore carries a
          // midnight time part as well as the date, with the configured or default DatoFormat in
          // the fifth slot.
          return ApplyFieldFormat(DateTime.Today.ToString(), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)MusteringExportFieldEnum.EmployeeDateOfBirth:
          // Unlike Date, a missing FieldFormat here gets no DatoFormat fallback, and the empty or
          // null format is passed on as is. CountryCode below also uses the fifth slot without a
          // fallback.
          return ApplyFieldFormat(cargo.EmployeeDateOfBirth, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)MusteringExportFieldEnum.CountryCode:
          return ApplyFieldFormat(cargo.CountryCode, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)MusteringExportFieldEnum.ExternalPositionId:
          return ApplyFieldFormat(cargo.ExternalPositionId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)MusteringExportFieldEnum.CorrelationId:
          return ApplyFieldFormat(cargo.CorrelationId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
      }

      // An id with no case here returns null rather than an empty string. This includes RowNumber,
      // TransactionCounter and FixedValue, which only the XML mustering variant handles.
      return null;
    }

    /// <summary>
    /// with the fieldId we determine what value the caller gets. This is the main method for mustering
    /// </summary>
    public string GetFormattedValueForXmlFromExportByFieldId(ExportSetupCargo esc, ExportSetupXMLFormatCargo eCargo, VariousExportCargo cargo, int rowNumber, bool isPreview = false)
    {
      // XML mustering field. ApplyRowFieldFormat takes the value and three format slots: the
      // second for dates, country code and birth date, the third for Result, and the fourth for
      // identifiers and free text. esc supplies SumLevel, which decides which date fields are
      // written, and isPreview lifts that restriction.
      switch (eCargo.FieldID)
      {
        case (int)MusteringExportFieldEnum.RowNumber:
          // rowNumber comes from the caller rather than the cargo, so the same cargo gives
          // different output at different positions. It is rendered with the current culture,
          // which for a non-negative int such as 7 gives "7".
          return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture), null, null, null);
        case (int)MusteringExportFieldEnum.TransactionCounter:
          return ApplyRowFieldFormat(cargo.TransactionId.ToString(CultureInfo.CurrentCulture), null, null, null);
        case (int)MusteringExportFieldEnum.EmployeePositionId:
          return ApplyRowFieldFormat(cargo.PositionIdString, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.EmployeeWageNumber:
          return ApplyRowFieldFormat(cargo.EmployeeWageNumber, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.FirmId:
          return ApplyRowFieldFormat(cargo.FirmId, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.DepartmentId:
          return ApplyRowFieldFormat(cargo.DepartmentId, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.DepartmentIdAlfa:
          return ApplyRowFieldFormat(cargo.DepartmentAlfaId, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.Date:
          // Outside preview the single Date is written only when esc.SumLevel is 1; at any other
          // level this field returns null. For example, SumLevel 0 with isPreview false gives null
          // here, while StartDatePeriod and EndDatePeriod below produce values. In preview the
          // Date is always produced.
          if (!isPreview && esc.SumLevel != 1)
            return null;
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyRowFieldFormat(cargo.DateString, eCargo.Format, null, null);
        case (int)MusteringExportFieldEnum.StartDatePeriod:
          // The period start and end are the counterpart of Date and, outside preview, appear only
          // at SumLevel 0. At SumLevel 1 a row carries Date and no period, and at any other level
          // none of the three is produced.
          if (!isPreview && esc.SumLevel != 0)
            return null;
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyRowFieldFormat(cargo.StartDatePeriod, eCargo.Format, null, null);

        case (int)MusteringExportFieldEnum.EndDatePeriod:
          if (!isPreview && esc.SumLevel != 0)
            return null;
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyRowFieldFormat(cargo.EndDatePeriod, eCargo.Format, null, null);

        case (int)MusteringExportFieldEnum.WageType:
          return ApplyRowFieldFormat(cargo.WageType, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.Result:
          // As in the flat variant, exporting results in days replaces the configured format with
          // string.Empty, here in the third slot.
          return ApplyRowFieldFormat(cargo.Result, null, cargo.ExportResultOption == ExportResultIn.Days ? string.Empty : eCargo.Format, null);
        case (int)MusteringExportFieldEnum.JobCategoryId:
          return ApplyRowFieldFormat(cargo.JobCategoryId, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.FixedValue:
          // The fixed value is returned straight from eCargo.FieldValue without going through
          // ApplyRowFieldFormat, so no format is applied to it.
          return eCargo.FieldValue;
        case (int)MusteringExportFieldEnum.EmployeePersonNumber:
          // Person number is the only XML case here that calls ApplyFieldFormat. It uses the
          // constant arguments int.MinValue, 0 and "0" instead of values from eCargo, so
          // eCargo.Format has no effect on it.
          return ApplyFieldFormat(cargo.EmployeePersonNumber, int.MinValue, 0, "0", null, null, null, null);
        case (int)MusteringExportFieldEnum.FreeText:
          // The configured Format is used twice: as the argument to GetFritekst, and again in the
          // fourth slot when the returned text is formatted.
          return ApplyRowFieldFormat(cargo.GetFritekst(eCargo.Format), null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.AutomaticSequenceNumber:
          return ApplyRowFieldFormat(_lopenummer, null, null, null);
        case (int)MusteringExportFieldEnum.ExternalEmployeeId:
          return ApplyRowFieldFormat(cargo.ExternalEmployeeId, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.WeekNr:
          return ApplyRowFieldFormat(cargo.WeekNr, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.CurrentDate:
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          // CurrentDate ignores SumLevel and isPreview, so it is written at every sum level,
          // unlike Date and the period fields.
          return ApplyRowFieldFormat(DateTime.Today.ToString(), eCargo.Format, null, null);
        case (int)MusteringExportFieldEnum.EmployeeDateOfBirth:
          return ApplyRowFieldFormat(cargo.EmployeeDateOfBirth, eCargo.Format, null, null);
        case (int)MusteringExportFieldEnum.CountryCode:
          return ApplyRowFieldFormat(cargo.CountryCode, eCargo.Format, null, null);
        case (int)MusteringExportFieldEnum.ExternalPositionId:
          return ApplyRowFieldFormat(cargo.ExternalPositionId, null, null, eCargo.Format);
        case (int)MusteringExportFieldEnum.CorrelationId:
          return ApplyRowFieldFormat(cargo.CorrelationId, null, null, eCargo.Format);
      }

      // Ids not handled above return null, so callers must expect null as well as the
      // SumLevel-driven nulls of the date cases.
      return null;
    }

    /// <summary>
    /// with the fieldId we determine what value the caller gets. This is the main method for production
    /// </summary>
    public string GetFormattedValueFromProductonExportByFieldId(ExportSetupFormatCargo eCargo, VariousExportCargo cargo)
    {
      // Flat production field, using the same slot layout as the flat mustering method: dates in
      // the fifth slot, numbers in the sixth and identifiers in the seventh. It adds job number,
      // invoice text, five PField values, produced and defective counts, job status and the
      // transaction counter, and has no sequence number case.
      switch (eCargo.FieldID)
      {
        case (int)ProductionExportFieldEnum.EmployeePositionId:
          return ApplyFieldFormat(cargo.PositionIdString, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.EmployeeWageNumber:
          return ApplyFieldFormat(cargo.EmployeeWageNumber, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.FirmId:
          return ApplyFieldFormat(cargo.FirmId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.DepartmentId:
          return ApplyFieldFormat(cargo.DepartmentId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.DepartmentIdAlfa:
          return ApplyFieldFormat(cargo.DepartmentAlfaId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.Date:
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyFieldFormat(cargo.DateString, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)ProductionExportFieldEnum.StartDatePeriod:
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyFieldFormat(cargo.StartDatePeriod, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)ProductionExportFieldEnum.EndDatePeriod:
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyFieldFormat(cargo.EndDatePeriod, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)ProductionExportFieldEnum.Result:
          // Unlike the mustering Result, the production Result always passes FieldFormat in the
          // sixth slot with no days check. NumberOfItemsProduced and NumberOfDefectsProduced use
          // the same sixth slot.
          return ApplyFieldFormat(cargo.Result, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, eCargo.FieldFormat, null, null);
        case (int)ProductionExportFieldEnum.JobCategoryId:
          return ApplyFieldFormat(cargo.JobCategoryId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.WageType:
          return ApplyFieldFormat(cargo.WageType, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.JobNumber:
          return ApplyFieldFormat(cargo.JobbNr, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.Pfield1:
          // The five PField cases pass eCargo.DisplayFilter as the last argument alongside
          // FieldFormat. They are the only cases in this document that fill the eighth slot.
          return ApplyFieldFormat(cargo.PField1, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, eCargo.DisplayFilter);
        case (int)ProductionExportFieldEnum.Pfield2:
          return ApplyFieldFormat(cargo.PField2, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, eCargo.DisplayFilter);
        case (int)ProductionExportFieldEnum.Pfield3:
          return ApplyFieldFormat(cargo.PField3, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, eCargo.DisplayFilter);
        case (int)ProductionExportFieldEnum.Pfield4:
          return ApplyFieldFormat(cargo.PField4, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, eCargo.DisplayFilter);
        case (int)ProductionExportFieldEnum.Pfield5:
          return ApplyFieldFormat(cargo.PField5, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, eCargo.DisplayFilter);
        case (int)ProductionExportFieldEnum.EmployeePersonNumber:
          return ApplyFieldFormat(cargo.EmployeePersonNumber, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)ProductionExportFieldEnum.InvoiceText:
          return ApplyFieldFormat(cargo.InvoiceText, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.FreeText:
          return ApplyFieldFormat(cargo.GetFritekst(eCargo.FieldFormat), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)ProductionExportFieldEnum.TransactionCounter:
          // The transaction id is converted to text with the current culture and gets no format
          // slot, so only length, adjustment and fill are passed.
          return ApplyFieldFormat(cargo.TransactionId.ToString(CultureInfo.CurrentCulture), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)ProductionExportFieldEnum.NumberOfItemsProduced:
          return ApplyFieldFormat(cargo.NumberOfItemsProduced, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, eCargo.FieldFormat, null, null);
        case (int)ProductionExportFieldEnum.NumberOfDefectsProduced:
          return ApplyFieldFormat(cargo.NumberOfDefectsProduced, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, eCargo.FieldFormat, null, null);
        case (int)ProductionExportFieldEnum.ExternalEmployeeId:
          return ApplyFieldFormat(cargo.ExternalEmployeeId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.WeekNr:
          // Production WeekNr passes no format, so a FieldFormat set for it is ignored here. The
          // flat mustering WeekNr, by contrast, passes FieldFormat in the seventh slot.
          return ApplyFieldFormat(cargo.WeekNr, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)ProductionExportFieldEnum.CurrentDate:
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyFieldFormat(DateTime.Today.ToString(), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)ProductionExportFieldEnum.JobStatus:
          return ApplyFieldFormat(cargo.JobStatus, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.EmployeeDateOfBirth:
          // As in mustering, birth date and country code put FieldFormat in the fifth slot without
          // the DatoFormat fallback the date cases above apply.
          return ApplyFieldFormat(cargo.EmployeeDateOfBirth, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)ProductionExportFieldEnum.CountryCode:
          return ApplyFieldFormat(cargo.CountryCode, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)ProductionExportFieldEnum.ExternalPositionId:
          return ApplyFieldFormat(cargo.ExternalPositionId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)ProductionExportFieldEnum.CorrelationId:
          return ApplyFieldFormat(cargo.CorrelationId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
      }

      // Unmatched production ids return null.
      return null;
    }

    /// <summary>
    /// with the fieldId we determine what value the caller gets. This is the main method for production
    /// </summary>
    public string GetFormattedValueForXmlFromProductionExportByFieldId(ExportSetupCargo esc, ExportSetupXMLFormatCargo eCargo, VariousExportCargo cargo, int rowNumber, bool isPreview = false)
    {
      // XML production field, with the same SumLevel rule as XML mustering. Date is written only
      // at SumLevel 1 and the period start and end only at SumLevel 0; all three appear in
      // preview, and CurrentDate always appears. The production-only fields pass eCargo.Format in
      // the fourth slot.
      switch (eCargo.FieldID)
      {
        case (int)ProductionExportFieldEnum.RowNumber:
          return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture), null, null, null);
        case (int)ProductionExportFieldEnum.TransactionCounter:
          // Here the transaction counter passes eCargo.Format in the fourth slot, whereas the XML
          // mustering variant passes no format for it.
          return ApplyRowFieldFormat(cargo.TransactionId.ToString(CultureInfo.CurrentCulture), null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.InvoiceText:
          return ApplyRowFieldFormat(cargo.InvoiceText, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.EmployeePositionId:
          return ApplyRowFieldFormat(cargo.PositionIdString, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.EmployeeWageNumber:
          return ApplyRowFieldFormat(cargo.EmployeeWageNumber, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.FirmId:
          return ApplyRowFieldFormat(cargo.FirmId, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.DepartmentId:
          return ApplyRowFieldFormat(cargo.DepartmentId, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.DepartmentIdAlfa:
          return ApplyRowFieldFormat(cargo.DepartmentAlfaId, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.Date:
          // Same rule as XML mustering: outside preview, Date is returned only at SumLevel 1 and
          // is otherwise null.
          if (!isPreview && esc.SumLevel != 1)
            return null;
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyRowFieldFormat(cargo.DateString, eCargo.Format, null, null);
        case (int)ProductionExportFieldEnum.StartDatePeriod:
          // Outside preview the period start and end, here and below, are returned only at
          // SumLevel 0.
          if (!isPreview && esc.SumLevel != 0)
            return null;
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyRowFieldFormat(cargo.StartDatePeriod, eCargo.Format, null, null);
        case (int)ProductionExportFieldEnum.EndDatePeriod:
          if (!isPreview && esc.SumLevel != 0)
            return null;
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyRowFieldFormat(cargo.EndDatePeriod, eCargo.Format, null, null);
        case (int)ProductionExportFieldEnum.WageType:
          return ApplyRowFieldFormat(cargo.WageType, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.Result:
          // Result always passes eCargo.Format in the third slot; there is no days check as in the
          // XML mustering variant.
          return ApplyRowFieldFormat(cargo.Result, null, eCargo.Format, null);
        case (int)ProductionExportFieldEnum.FixedValue:
          // The fixed value comes straight from FieldValue with no formatting.
          return eCargo.FieldValue;
        case (int)ProductionExportFieldEnum.JobNumber:
          return ApplyRowFieldFormat(cargo.JobbNr, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.Pfield1:
          return ApplyRowFieldFormat(cargo.PField1, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.Pfield2:
          return ApplyRowFieldFormat(cargo.PField2, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.Pfield3:
          return ApplyRowFieldFormat(cargo.PField3, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.Pfield4:
          return ApplyRowFieldFormat(cargo.PField4, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.Pfield5:
          return ApplyRowFieldFormat(cargo.PField5, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.JobCategoryId:
          return ApplyRowFieldFormat(cargo.JobCategoryId, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.EmployeePersonNumber:
          // As in XML mustering, person number goes through ApplyFieldFormat with the constants
          // int.MinValue, 0 and "0", ignoring eCargo.Format.
          return ApplyFieldFormat(cargo.EmployeePersonNumber, int.MinValue, 0, "0", null, null, null, null);
        case (int)ProductionExportFieldEnum.FreeText:
          return ApplyRowFieldFormat(cargo.GetFritekst(eCargo.Format), null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.ExternalEmployeeId:
          return ApplyRowFieldFormat(cargo.ExternalEmployeeId, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.WeekNr:
          return ApplyRowFieldFormat(cargo.WeekNr, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.CurrentDate:
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyRowFieldFormat(DateTime.Today.ToString(), eCargo.Format, null, null);
        case (int)ProductionExportFieldEnum.EmployeeDateOfBirth:
          return ApplyRowFieldFormat(cargo.EmployeeDateOfBirth, eCargo.Format, null, null);
        case (int)ProductionExportFieldEnum.CountryCode:
          return ApplyRowFieldFormat(cargo.CountryCode, eCargo.Format, null, null);
        case (int)ProductionExportFieldEnum.ExternalPositionId:
          return ApplyRowFieldFormat(cargo.ExternalPositionId, null, null, eCargo.Format);
        case (int)ProductionExportFieldEnum.CorrelationId:
          return ApplyRowFieldFormat(cargo.CorrelationId, null, null, eCargo.Format);
      }

      // Unmatched ids return null.
      return null;
    }

    /// <summary>
    /// Flat schema-time field, reading SchematimeExportCargo rather than VariousExportCargo.
    /// isFixedFormat matters only for FixedValue, and rowNumber comes from the caller. There is no
    /// SumLevel check, so Date is produced whenever it is configured.
    /// </summary>
    public string GetFormattedValueFromSchemaExportByFieldId(ExportSetupFormatCargo eCargo, SchematimeExportCargo cargo, bool isFixedFormat, int rowNumber)
    {
      switch (eCargo.FieldID)
      {
        case (int)SchemaTimeExportFieldEnum.EmployeePositionId:
          // Position id here puts FieldFormat in the fifth slot, the one the date cases use,
          // whereas the schema-time XML variant puts its format in the fourth slot for this field.
          return ApplyFieldFormat(cargo.PositionId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)SchemaTimeExportFieldEnum.EmployeeWageNumber:
          return ApplyFieldFormat(cargo.EmployeeWageNumber, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)SchemaTimeExportFieldEnum.Date:
          // A missing date format gets the DatoFormat fallback, written onto eCargo.FieldFormat,
          // as in the other flat methods.
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyFieldFormat(cargo.Date, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)SchemaTimeExportFieldEnum.WorkHours:
          // Work hours use the sixth slot, the one Result uses in the other exports.
          return ApplyFieldFormat(cargo.Workhours, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, eCargo.FieldFormat, null, null);
        case (int)SchemaTimeExportFieldEnum.FromTime:
          // From and to times pass no format; only length, adjustment and fill are passed with the
          // cargo text.
          return ApplyFieldFormat(cargo.FromTime, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)SchemaTimeExportFieldEnum.ToTime:
          return ApplyFieldFormat(cargo.ToTime, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)SchemaTimeExportFieldEnum.ExternalEmployeeId:
          return ApplyFieldFormat(cargo.ExternalEmployeeId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)SchemaTimeExportFieldEnum.EmployeePersonNumber:
          // Person number reads EmployeeSocialSecurityNumber and, unlike the mustering and
          // production variants, passes FieldFormat in the seventh slot.
          return ApplyFieldFormat(cargo.EmployeeSocialSecurityNumber, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)SchemaTimeExportFieldEnum.FixedValue:
          // For FixedValue, FieldFormat holds the literal text itself. Without fixed format it is
          // returned untouched. With fixed format it goes through ApplyFieldFormat using length,
          // adjustment and fill, with no trailing slot filled.
          var text = eCargo.FieldFormat;
          if (isFixedFormat)
            text = ApplyFieldFormat(eCargo.FieldFormat, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
          return text;
        case (int)SchemaTimeExportFieldEnum.RowNumber:
          // Row number uses the invariant culture, whereas the XML variants use the current
          // culture. For a non-negative row such as 12, both give "12".
          return ApplyFieldFormat(rowNumber.ToString(CultureInfo.InvariantCulture), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
        case (int)SchemaTimeExportFieldEnum.CurrentDate:
          if (eCargo.FieldFormat.IsNullOrEmpty()) eCargo.FieldFormat = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyFieldFormat(DateTime.Today.ToString(), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
        case (int)SchemaTimeExportFieldEnum.ExportName:
          return ApplyFieldFormat(cargo.ExportName, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)SchemaTimeExportFieldEnum.ExternalPositionId:
          return ApplyFieldFormat(cargo.ExternalPositionId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
        case (int)SchemaTimeExportFieldEnum.CorrelationId:
          return ApplyFieldFormat(cargo.CorrelationId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
      }

      // Unmatched schema-time ids return null.
      return null;
    }

    /// <summary>
    /// XML schema-time field. It takes no esc or isPreview, so Date is never suppressed by sum
    /// level. Date and CurrentDate get the DatoFormat fallback in the second slot, work hours use
    /// the third slot and identifiers the fourth.
    /// </summary>
    public string GetFormattedValueForXmlFromSchemaExportByFieldId(ExportSetupXMLFormatCargo eCargo, SchematimeExportCargo cargo, int rowNumber)
    {
      switch (eCargo.FieldID)
      {
        case (int)SchemaTimeExportFieldEnum.EmployeePositionId:
          return ApplyRowFieldFormat(cargo.PositionId, null, null, eCargo.Format);
        case (int)SchemaTimeExportFieldEnum.EmployeeWageNumber:
          return ApplyRowFieldFormat(cargo.EmployeeWageNumber, null, null, eCargo.Format);
        case (int)SchemaTimeExportFieldEnum.Date:
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyRowFieldFormat(cargo.Date, eCargo.Format, null, null);
        case (int)SchemaTimeExportFieldEnum.WorkHours:
          // Work hours pass the configured Format in the third slot, matching the slot Result uses
          // in the other XML methods.
          return ApplyRowFieldFormat(cargo.Workhours, null, eCargo.Format, null);
        case (int)SchemaTimeExportFieldEnum.FromTime:
          // From and to times pass no format slot at all.
          return ApplyRowFieldFormat(cargo.FromTime, null, null, null);
        case (int)SchemaTimeExportFieldEnum.ToTime:
          return ApplyRowFieldFormat(cargo.ToTime, null, null, null);
        case (int)SchemaTimeExportFieldEnum.ExternalEmployeeId:
          return ApplyRowFieldFormat(cargo.ExternalEmployeeId, null, null, eCargo.Format);
        case (int)SchemaTimeExportFieldEnum.EmployeePersonNumber:
          return ApplyRowFieldFormat(cargo.EmployeeSocialSecurityNumber, null, null, eCargo.Format);
        case (int)SchemaTimeExportFieldEnum.FixedValue:
          // The XML fixed value reads eCargo.FieldValue, not the format property the flat
          // schema-time method uses for its literal text.
          return eCargo.FieldValue;
        case (int)SchemaTimeExportFieldEnum.RowNumber:
          // The row number is rendered with the current culture, unlike the invariant culture in
          // the flat schema-time method.
          return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture), null, null, null);
        case (int)SchemaTimeExportFieldEnum.CurrentDate:
          if (eCargo.Format.IsNullOrEmpty()) eCargo.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
          return ApplyRowFieldFormat(DateTime.Today.ToString(), eCargo.Format, null, null);
        case (int)SchemaTimeExportFieldEnum.ExternalPositionId:
          return ApplyRowFieldFormat(cargo.ExternalPositionId, null, null, eCargo.Format);
        case (int)SchemaTimeExportFieldEnum.CorrelationId:
          return ApplyRowFieldFormat(cargo.CorrelationId, null, null, eCargo.Format);
      }

      // Unmatched ids return null.
      return null;
    }
  }
}
