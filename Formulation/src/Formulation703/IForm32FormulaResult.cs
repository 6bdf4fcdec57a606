/*
 * Describes one candidate formula from a run: its expected Lab, pigment quantities, volume,
 * category, current and original match ratings, three RealDE values and an ID.
 */
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;

namespace Formulation.Formulation703
{
    public interface IForm32FormulaResult
    {
        Lab ExpectedLab { get; }
        List<IForm32PigmentQuantity> PigmentQuantities { get; }
        double Volume { get; }
        int FormulaCategory { get; }
        double MatchRating { get; }
        double OriginalMatchRating { get; }
        double RealDE1 { get; }
        double RealDE2 { get; }
        double RealDE3 { get; }
        string ID { get; }
    }
}
