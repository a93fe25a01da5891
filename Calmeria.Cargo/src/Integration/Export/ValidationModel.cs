/*
 * Carries one export validation result: a message, its type, and the order id of the row it
 * concerns, which is null when no row applies.
 */
using System;

namespace Calmeria.Cargo.Integration.Export
{
  [Serializable]
  public class ValidationModel
  {
    public string Message { get; set; }
    public ExportSetupValidationTypeEnum Type { get; set; }
    public int? RowOrderId { get; set; }

    public ValidationModel(string msg, ExportSetupValidationTypeEnum type, int? orderId = null)
    {
      Message = msg;
      Type = type;
      RowOrderId = orderId;
    }
  }
}
