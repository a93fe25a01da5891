/*
 * Lists three SQL filter forms: IN, NOT IN and join.
 */
namespace Calmeria.DataAccess.Shared
{
    public enum SqlInPartHelperQueryType
    {
        InPart=0,
        NotInPart=1,
        JoinPart=2
    }
}
