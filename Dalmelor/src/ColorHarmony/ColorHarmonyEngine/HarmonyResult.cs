/*
 * Steps through the colors matched for one harmony target, starting at the best match. The list is
 * kept in the order given, which the factory sorts by ascending lightness, so Lighten moves toward
 * higher L and Darken toward lower, both clamped at the ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalmelor.ColorHarmony.ColorHarmonyEngine
{
    public class HarmonyResult : IHarmonyResult
    {
        private readonly IEnumerable<IHarmonyColor> _results;
        private readonly IHarmonyColor _bestResult;
        private int _currentIndex;
        private readonly int _bestResultIndex;

        public HarmonyResult(IEnumerable<IHarmonyColor> results, IHarmonyColor bestResult)
        {
            _results = results;
            _bestResult = bestResult;

            _bestResultIndex = GetIndexOfBestResult();
            ResetToBestResult();
        }

        public IEnumerable<IHarmonyColor> GetResults()
        {
            return _results;
        }

        public IHarmonyColor GetBestResult()
        {
            return _bestResult;
        }

        public IHarmonyColor GetCurrentResult()
        {
            // With no results the index is -1, so the empty check keeps ElementAt from throwing.
            return !_results.Any() ? null : _results.ElementAt(_currentIndex);
        }

        public void Lighten()
        {
            // With three results at index 2, Min(3, 2) keeps the index at 2.
            _currentIndex = Math.Min(_currentIndex + 1, _results.Count() - 1);
        }

        public void Darken()
        {
            _currentIndex = Math.Max(_currentIndex - 1, 0);
        }

        public void ResetToBestResult()
        {
            _currentIndex = _bestResultIndex;
        }

        public bool IsLightenAvailable()
        {
            return _currentIndex < _results.Count() - 1;
        }

        public bool IsDarkenAvailable()
        {
            return _currentIndex > 0;
        }

        /// <summary>
        /// False while on the best match, including an empty result where both indexes are -1.
        /// </summary>
        public bool IsResetAvailable()
        {
            return !(_currentIndex == _bestResultIndex);
        }

        /// <summary>
        /// Finds the best result by reference; an empty list gives -1, and a best result missing
        /// from a non-empty list throws.
        /// </summary>
        private int GetIndexOfBestResult()
        {
            if (_results.Any())
            {
                for (var arrayIndex = 0; arrayIndex < _results.Count(); arrayIndex++)
                {
                    if (_results.ElementAt(arrayIndex) == _bestResult)
                    {
                        return arrayIndex;
                    }
                }
            }
            else
            {
                return -1;
            }
            throw new ApplicationException("This harmony does not have a best result");
        }
    }
}
