/*
 * Maps the reserved correlation id "__default" to a display text from PublicConstants. Every other
 * id, null included, is returned unchanged.
 */
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Integration
{
    [System.Serializable]
    public class ExportCargoHelper
    {
        public static string GetCorrelationIdDisplayValue(string correlationId)
        {
            if (correlationId == "__default")
            {
                return PublicConstants.DefaultPositionChainCorrelationIdTranslation;
            }
            return correlationId;
        }
    }
}
