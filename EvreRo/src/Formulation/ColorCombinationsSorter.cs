/*
 * Reorders formulation results using colorant-combination rules loaded from a database. Results
 * that match PreferredFormulas rules come first, unmatched results keep their order in the middle,
 * and results that match AvoidFormulas rules go last. Matches of NoFormulas rules are kept out of
 * the output. SortFormulationResults pairs bases with assignments for the given colorant file and
 * builds one cloned BaseToAssignment per pair for each result, carrying that result's pigment
 * names. It then runs each entry against the rule table its assignment names. ProcessNoResults and
 * ProcessResults fill three lists with rule-tagged clones, and AssembleFinalResults settles
 * results found in more than one list before joining the groups.
 */
using System;
using System.Collections.Generic;
using SoldaTix;
using SoldaTix.Formulation;
using EvreRo.Formulation.CombinationRules;
using System.Linq;

namespace EvreRo.Formulation
{
    public class ColorCombinationsSorter
    {
        /// <summary>
        /// Source of the combination data (base assignments, available bases, rule tables,
        /// messages), read again on every call to SortFormulationResults.
        /// </summary>
        private readonly CombinationRules.ColorantCombinationsFactory _colorantCombinationsFactory;

        public ColorCombinationsSorter()
        {
            _colorantCombinationsFactory = new CombinationRules.ColorantCombinationsFactory();
        }

        /// <summary>
        /// Returns a new list built from results. colorantFile must contain a dot and each
        /// available base a pipe, or the Substring calls throw ArgumentOutOfRangeException.
        /// </summary>
        public virtual List<FormulationResult> SortFormulationResults(string databasePath, string colorantFile, List<FormulationResult> results)
        {
            var colorantCombinations = _colorantCombinationsFactory.GetColorantCombinations(databasePath);

            // Keeps the text before the first dot, so "abc.def.ghi" gives "abc". With no dot,
            // IndexOf returns -1 and Substring throws.
            var strippedColorantFilename = colorantFile.Substring(0, colorantFile.IndexOf(".", StringComparison.InvariantCulture));

            var baseAssignments = colorantCombinations.BaseAssignments;
            var availableBases = colorantCombinations.AvailableBases;

            // i tracks the position in availableBases because that list runs parallel to
            // baseAssignments: the base at index i belongs to the assignment at index i.
            var i = 0;
            var list = new List<BaseToAssignment>();

            foreach (var possibleBase in availableBases)
            {
                // Each entry is split at its last pipe, and its prefix at its last dash.
                // "P-Q-abc|B2" gives base value "B2" and file part "abc", which is compared with
                // the stripped colorant name. With no dash, LastIndexOf gives -1, so the whole
                // prefix is compared.
                var baseIndexofLastPipe = possibleBase.LastIndexOf("|", StringComparison.InvariantCulture) + 1;
                var baseAssignValue = possibleBase.Substring(baseIndexofLastPipe);
                var availableBase = possibleBase.Substring(0, baseIndexofLastPipe - 1);
                var availableBaseIndexOfLastDash = availableBase.LastIndexOf("-", StringComparison.InvariantCulture) + 1;
                if (availableBase.Substring(availableBaseIndexOfLastDash).Equals(strippedColorantFilename))
                {
                    // Uses the same index, so baseAssignments must have an item at every matched
                    // position or ElementAt throws.
                    var assignment = baseAssignments.ElementAt(i);
                    var baseToAssignment = new BaseToAssignment(baseAssignValue, assignment, strippedColorantFilename);
                    list.Add(baseToAssignment);
                }
                i++;
            }
            var formulaResultToBase = new Dictionary<string, List<BaseToAssignment>>();
            List<BaseToAssignment> newList = null;
            foreach (var formulationResult in results)
            {
                foreach (var formulaResult in formulationResult.FormulaCanResults)
                {
                    var baseName = formulaResult.FormulaBase.Name;
                    // newList is replaced for every can, so the list stored under a result's ID is
                    // the one built for its last can.
                    newList = new List<BaseToAssignment>();
                    foreach (var baseAssignemnt in list)
                    {
                        var pigNames = new List<string>();
                        // Pigment names are filled only when the entry's base equals this can's
                        // base. Other entries keep an empty list, so no rule that names a pigment
                        // can match them later.
                        if (baseAssignemnt.GetColorantFileStr().Equals(strippedColorantFilename) && baseAssignemnt.GetBaseValue().Equals(baseName))
                        {
                            pigNames.AddRange(formulaResult.GetPigmentList().Select(pigmentQty => pigmentQty.PigmentName));
                        }
                        // Every entry of list is cloned for every can, whether or not it matched,
                        // and tagged with its pigment names and the owning result.
                        var newItem = (BaseToAssignment)baseAssignemnt.Clone();
                        newItem.SetPigmentNames(pigNames);
                        newItem.SetFormulationResult(formulationResult);
                        newList.Add(newItem);
                    }

                }
                // Dictionary.Add throws ArgumentException if two results share an ID.
                formulaResultToBase.Add(formulationResult.ID, newList);
            }

            var preferredFormulationResults = new List<FormulationResult>();
            var avoidFormulationResults = new List<FormulationResult>();
            var noFormulationResults = new List<FormulationResult>();
            // Each entry looks up the table whose Name equals its assignment value. Entries with
            // no such table add nothing to any list.
            foreach (var keyValuePair in formulaResultToBase)
            {
                foreach (var formulaBaseToAssign in keyValuePair.Value)
                {
                    var noCombinationsForTable = colorantCombinations.Tables.FirstOrDefault(tbl => tbl.Name == formulaBaseToAssign.GetAssignmentValue());
                    // The list passed here as preferredFormulationResults collects NoFormulas
                    // matches, and noFormulationResults below collects PreferredFormulas matches.
                    // AssembleFinalResults takes them in swapped positions, so PreferredFormulas
                    // matches lead the output and NoFormulas matches are never added to it.
                    ProcessNoResults(results, noCombinationsForTable, formulaBaseToAssign, preferredFormulationResults);
                    if (noCombinationsForTable == null)
                    {
                        continue;
                    }
                    ProcessResults(colorantCombinations, formulaBaseToAssign, avoidFormulationResults, noCombinationsForTable.Database.AvoidFormulas);
                    ProcessResults(colorantCombinations, formulaBaseToAssign, noFormulationResults, noCombinationsForTable.Database.PreferredFormulas);
                }
            }
            return AssembleFinalResults(results, noFormulationResults, avoidFormulationResults, preferredFormulationResults);
        }

        /// <summary>
        /// Runs the cross-group duplicate check first so each duplicate sits in only one group. It
        /// then joins the preferred, normal and avoid results. NoResults entries only take part in
        /// that check and in excluding results from the normal group.
        /// </summary>
        private static List<FormulationResult> AssembleFinalResults(List<FormulationResult> allResults, List<FormulationResult> preferredFormulationResults, List<FormulationResult> avoidFormulationResults, List<FormulationResult> NoResults)
        {
            CheckForResultsThatShouldBeInADifferentGroup(preferredFormulationResults, avoidFormulationResults, NoResults);
            var formulationResultsSortedByPreferenceLevel = new List<FormulationResult>();

            // Groups by SortCategory and takes the highest category first. GroupBy keeps
            // first-seen order inside a group, so categories 3, 1, 3 give both 3s in their
            // original order, then the 1.
            foreach (var result in preferredFormulationResults.GroupBy(result => result.SortCategory)
                                                              .OrderByDescending(result => result.Key))
            {
                formulationResultsSortedByPreferenceLevel.AddRange(result);
            }

            // Normal results keep their order in allResults. A result is left out when any of the
            // three lists Contains it, which depends on how FormulationResult defines equality,
            // since the lists hold Clone results.
            var normalResults = from formulationResult in allResults
                                where !preferredFormulationResults.Contains(formulationResult) && !avoidFormulationResults.Contains(formulationResult) && !NoResults.Contains(formulationResult)
                                select formulationResult;

            formulationResultsSortedByPreferenceLevel.AddRange(normalResults);

            foreach (var result in avoidFormulationResults.GroupBy(result => result.SortCategory)
                                                          .OrderByDescending(result => result.Key))
            {
                formulationResultsSortedByPreferenceLevel.AddRange(result);
            }

            return formulationResultsSortedByPreferenceLevel;
        }

        /// <summary>
        /// Order matters: preferred entries are checked against both other groups before avoid
        /// entries are checked against no entries. An avoid entry removed in the first step no
        /// longer competes in the second.
        /// </summary>
        private static void CheckForResultsThatShouldBeInADifferentGroup(List<FormulationResult> preferredFormulationResults, List<FormulationResult> avoidFormulationResults, List<FormulationResult> noResults)
        {
            ComparePreferredsToAvoidsAndNos(preferredFormulationResults, avoidFormulationResults, noResults);
            CompareAvoidsToNos(avoidFormulationResults, noResults);
        }

        /// <summary>
        /// Two results count as duplicates when the pigment quantity lists of their first cans are
        /// equal element by element, in order. Each result needs at least one can or the [0] index
        /// throws.
        /// </summary>
        private static void ComparePreferredsToAvoidsAndNos(List<FormulationResult> preferredFormulationResults, List<FormulationResult> avoidFormulationResults, List<FormulationResult> noResults)
        {
            var resultsToBeRemoved = new List<FormulationResult>();
            foreach (var result in preferredFormulationResults)
            {
                var dupAvoid = avoidFormulationResults.FirstOrDefault(avoidResult => avoidResult.FormulaCanResults[0].PigmentQuantityList.SequenceEqual(result.FormulaCanResults[0].PigmentQuantityList));
                if (dupAvoid != null)
                {
                    // Ties go to the other group. A preferred result at match level 2 is dropped
                    // against a duplicate at level 2 or 3, while a duplicate at level 1 is removed
                    // instead.
                    if (dupAvoid.PreferenceMatchLevel >= result.PreferenceMatchLevel)
                    {
                        resultsToBeRemoved.Add(result);
                    }
                    else
                    {
                        // Removing from avoidFormulationResults is allowed here because the loop
                        // enumerates preferredFormulationResults.
                        avoidFormulationResults.Remove(dupAvoid);
                    }
                }
                var dupNo = noResults.FirstOrDefault(avoidResult => avoidResult.FormulaCanResults[0].PigmentQuantityList.SequenceEqual(result.FormulaCanResults[0].PigmentQuantityList));
                if (dupNo != null)
                {
                    if (dupNo.PreferenceMatchLevel >= result.PreferenceMatchLevel)
                    {
                        resultsToBeRemoved.Add(result);
                    }
                    else
                    {
                        noResults.Remove(dupNo);
                    }
                }
            }
            // Preferred removals wait until after the loop, because removing from the list being
            // enumerated would make the foreach throw InvalidOperationException.
            foreach (var result in resultsToBeRemoved)
            {
                preferredFormulationResults.Remove(result);
            }
        }

        /// <summary>
        /// Same rule as the preferred check, one level down: an avoid result loses to a duplicate
        /// no result of equal or higher match level, otherwise the no result is removed.
        /// </summary>
        private static void CompareAvoidsToNos(List<FormulationResult> avoidFormulationResults, List<FormulationResult> noResults)
        {
            var resultsToBeRemoved = new List<FormulationResult>();
            foreach (var result in avoidFormulationResults)
            {
                var dupNo = noResults.FirstOrDefault(noResult => noResult.FormulaCanResults[0].PigmentQuantityList.SequenceEqual(result.FormulaCanResults[0].PigmentQuantityList));
                if (dupNo != null)
                {
                    if (dupNo.PreferenceMatchLevel >= result.PreferenceMatchLevel)
                    {
                        resultsToBeRemoved.Add(result);
                    }
                    else
                    {
                        noResults.Remove(dupNo);
                    }
                }
            }
            foreach (var result in resultsToBeRemoved)
            {
                avoidFormulationResults.Remove(result);
            }
        }

        /// <summary>
        /// Adds at most one snapshot per call: the one from the best NoFormulas rule whose pigments
        /// all appear in the entry's pigment names.
        /// </summary>
        private static void ProcessNoResults(List<FormulationResult> results, TableSerializationData noCombinationsForTable, BaseToAssignment formulaBaseToAssign, List<FormulationResult> noFormulationResults)
        {
            if (noCombinationsForTable != null)
            {
                var formulaPreferences = noCombinationsForTable.Database.NoFormulas;
                var formulaPrefResults = new List<FormulationResult>();
                foreach (var rule in formulaPreferences)
                {
                    var pigs = rule.Formula;
                    var formNames = formulaBaseToAssign.GetPigmentNames();
                    // A rule matches only if every one of its pigments is present, and sumPigs
                    // then equals the rule's pigment count. An empty formula leaves foundAllPigs
                    // false and never matches.
                    var foundAllPigs = false;
                    var sumPigs = 0;
                    foreach (var pigName in pigs)
                    {
                        if (formNames.Contains(pigName))
                        {
                            foundAllPigs = true;
                            sumPigs++;
                        }
                        else
                        {
                            foundAllPigs = false;
                            break;
                        }
                    }
                    if (foundAllPigs)
                    {
                        // The result is tagged with category 100 and the match level before Clone,
                        // so each snapshot keeps the values of the rule that produced it.
                        formulaBaseToAssign.GetFormulationResult().SortCategory = 100;
                        formulaBaseToAssign.GetFormulationResult().PopupMessage = "";
                        formulaBaseToAssign.GetFormulationResult().PreferenceMatchLevel = sumPigs;
                        formulaPrefResults.Add(formulaBaseToAssign.GetFormulationResult().Clone() as FormulationResult);
                    }
                }
                if (formulaPrefResults.Any())
                {
                    // The highest match level wins, and OrderByDescending is stable, so among
                    // equal levels the earliest rule wins. Rules {A,B} and {A,B,C} against
                    // pigments A, B, C give levels 2 and 3, and the level-3 snapshot is added.
                    var result = formulaPrefResults.OrderByDescending(result2 => result2.PreferenceMatchLevel).First();
                    noFormulationResults.Add(result);
                }
            }
        }

        /// <summary>
        /// Serves both the avoid and the preferred rules, and adds at most one snapshot to
        /// formulationResults per call.
        /// </summary>
        private static void ProcessResults(CombinatorSerializationData colorantCombinations, BaseToAssignment formulaBaseToAssign, List<FormulationResult> formulationResults, FormulaPreference[] rules)
        {
            var foundPrefResults = new List<FormulationResult>();
            foreach (var rule in rules)
            {
                var pigs = rule.Formula;
                var formNames = formulaBaseToAssign.GetPigmentNames();
                var foundAllPigs = false;
                var sumPigs = 0;
                foreach (var pigName in pigs)
                {
                    if (formNames.Contains(pigName))
                    {
                        foundAllPigs = true;
                        sumPigs++;
                    }
                    else
                    {
                        foundAllPigs = false;
                        break;
                    }
                }

                if (foundAllPigs)
                {
                    // With messages active, the rule's PreferenceLevel must have a MessageLevels
                    // entry, or First throws InvalidOperationException.
                    if (colorantCombinations.Messages.MessagesActive)
                    {
                        formulaBaseToAssign.GetFormulationResult().PopupMessage = colorantCombinations.Messages.MessageLevels.First(msgLvl => msgLvl.PreferenceLevel == rule.PreferenceLevel).Message;
                    }
                    else
                    {
                        formulaBaseToAssign.GetFormulationResult().PopupMessage = "";
                    }
                    formulaBaseToAssign.GetFormulationResult().SortCategory = rule.PreferenceLevel;
                    formulaBaseToAssign.GetFormulationResult().PreferenceMatchLevel = sumPigs;
                    foundPrefResults.Add(formulaBaseToAssign.GetFormulationResult().Clone() as FormulationResult);
                }
            }

            if (foundPrefResults.Any())
            {
                // Picks the clone with the highest match level and, within that group, the largest
                // absolute SortCategory, taking the first on ties. Clones (level 2, category -3),
                // (2, 1) and (1, 5) give the level-2 clone with category -3.
                var preferredResults = foundPrefResults.GroupBy(result => result.PreferenceMatchLevel)
                                                       .OrderByDescending(group => group.Key).First()
                                                       .OrderByDescending(result => Math.Abs(result.SortCategory)).First();

                formulationResults.Add(preferredResults);
            }
        }
    }
}
