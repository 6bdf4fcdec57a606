/*
 * Chooses one formulation result list from several, one list per base tried, after a full
 * automatic base selection. Each list is judged only by its first entry: the lower SortCategory
 * wins, and on a tie the lower or equal MatchRating wins, which keeps the earlier list. The lists
 * are folded pairwise from left to right, and an empty list loses to any non-empty one. Null or
 * empty input is logged and raised as an ApplicationException carrying the localized
 * cannot-generate message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SoldaTix.Formulation;
using EvreRo.Properties;

namespace EvreRo.Formulation
{
    public class FullAutoBaseFormulationSelector
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FullAutoBaseFormulationSelector));

        public virtual List<FormulationResult> SelectBestFormulationResults(List<List<FormulationResult>> results)
        {
            // A null list and an empty list both mean no base produced results, so both end in the
            // same error.
            if ((results == null) || (results.Count == 0))
            {
                Log.Error("Full Auto Base Select failed for all available bases, returning error to user.");
                throw new ApplicationException(Strings.FormulaCannotBeGenerated);
            }

            Log.Info(string.Format("Full Auto Base Select Formulation returned results for {0} Bases.", results.Count));

            if (results.Count == 1)
            {
                return (results[0]);
            }

            List<FormulationResult> bestResults = results[0];

            // Example: first entries (SortCategory 2, MatchRating 1.0), (1, 3.0), (1, 0.5). Step
            // one keeps the second list because its category is lower. Step two has equal
            // categories and keeps the third list because 0.5 is less than 3.0.
            for (int i = 1; i < results.Count; ++i)
            {
                bestResults = GetBestFormulationResults(bestResults, results[i]);
            }

            return (bestResults);
        }

        private static List<FormulationResult> GetBestFormulationResults(List<FormulationResult> results1, List<FormulationResult> results2)
        {
            // When both lists are empty, results1 is returned, so an all-empty input yields an
            // empty list rather than an error.
            if (results2.Count < 1)
            {
                return (results1);
            }

            if (results1.Count < 1)
            {
                return (results2);
            }

            if (results1[0].SortCategory != results2[0].SortCategory)
            {
                return (GetResultsWithBestSortCategory(results1, results2));
            }

            return (GetResultsWithBestDeltaE(results1, results2));
        }

        private static List<FormulationResult> GetResultsWithBestSortCategory(List<FormulationResult> results1, List<FormulationResult> results2)
        {
            if (results1[0].SortCategory > results2[0].SortCategory)
            {
                return (results2);
            }

            return (results1);
        }

        private static List<FormulationResult> GetResultsWithBestDeltaE(List<FormulationResult> results1, List<FormulationResult> results2)
        {
            // Equal ratings keep results1, which is the list already chosen, so on a full tie the
            // earliest list wins.
            if (results1[0].MatchRating <= results2[0].MatchRating)
            {
                return (results1);
            }

            return (results2);
        }
    }
}
