/*
 * Signals that an external link cannot be deleted while it is still in use, and carries that link
 * for the caller.
 */
using Calmeria.Cargo.Konfigurasjon;
using SupportLibrary.Exceptions;

namespace Calmeria.Service.Konfigurasjon
{
    public class ExternalLinkInUseException : WinTidApplicationException
    {
        public ExternalLinkInUseException(ExternalLinkCargo externalLink, string message) : base(message)
        {
            ExternalLink = externalLink;
        }

        public ExternalLinkCargo ExternalLink { get; }
    }
}
