/*
 * Work order whose command is NYRAPPORT followed by the user id; for example "u1" gives "NYRAPPORT
 * u1", and a null id gives "NYRAPPORT " with a trailing space.
 */
namespace Calmeria.Cargo.Beregning
{
    using System;

    [Serializable]
    public class UpdateUserWorkOrder : WorkOrder
    {
        private const string Command = "NYRAPPORT";

        public UpdateUserWorkOrder(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; private set; }

        public override string GetCommand()
        {
            return $"{Command} {UserId}";
        }
    }
}
