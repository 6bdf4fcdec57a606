/*
 * Lists part number check outcomes: none, empty, too long, or not a match.
 */
namespace SoldaTix.NamingRules
{
    public enum DatabaseNamingValidationError
    {
        None,

        PartNumberWasEmpty,

        PartNumberWasTooLong,

        PartNumberWasNotAMatch,
    }
}
