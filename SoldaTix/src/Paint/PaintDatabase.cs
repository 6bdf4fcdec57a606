/*
 * Stores paint product data as three linked lookups, filled in by the Add methods and then queried
 * to drive choices: a full set of category selections maps to a colorant file name, that file maps
 * to its can sizes, and each file name with a can volume maps to the bases offered for it. Queries
 * first resolve the user's selection strings to that file by matching each string against the
 * option names of the category at the same position. They then filter can sizes or bases through
 * the other two maps. Bases whose display name is "n/a" are dropped by most of the base and
 * can-size queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaTix.CanSizes;
using SoldaTix.ProductOptions;

namespace SoldaTix.Paint
{
    public class PaintDatabase : IPaintDatabase
    {
        #region constructors
        public PaintDatabase(string name, string path, string partNumber, string version)
        {
            DatabaseName = name;
            DatabasePath = path;
            DatabasePartNumber = partNumber;
            DatabaseVersion = version;
            // Each map keeps the first value added for a key; later adds with an equal key are
            // ignored.
            _optionSelectionsToColorantFile = new Dictionary<CategorySelections, string>();
            _colorantFileToCanSizes = new Dictionary<string, List<ICanSize>>();
            _colorantCanSizeToBases = new Dictionary<CanSizeXC, List<IBase>>();
            _categories = new List<Category>(4);
            _productLines = new List<Option>();
        }

        #endregion

        #region member variables
        /// <summary>
        /// Categories stay in the order they were added, because a selection string at position i
        /// is matched against the options of category i.
        /// </summary>
        private readonly List<Category> _categories;
        private readonly List<Option> _productLines;
        private readonly Dictionary<CategorySelections, string> _optionSelectionsToColorantFile;
        private readonly Dictionary<string, List<ICanSize>> _colorantFileToCanSizes;
        private readonly Dictionary<CanSizeXC, List<IBase>> _colorantCanSizeToBases;
        #endregion

        #region properties

        public string DatabaseName { get; private set; }
        public string DatabasePath { get; private set; }
        public string DatabasePartNumber { get; private set; }
        public string DatabaseVersion { get; private set; }

        #endregion

        #region methods

        public void AddCategory(Category category)
        {
            _categories.Add(category);
            if (category.Type == ECategoryType.ProductLine)
            {
                // Each product-line category's options go in front of those added before, but
                // GetProductLines sorts the names, so this order never reaches its callers.
                _productLines.InsertRange(0, category.Options);
            }
        }

        public List<string> GetProductLines()
        {
            var productLines = _productLines.Select(productLine => productLine.Name).ToList();
            productLines.Sort();
            return productLines;
        }

        /// <summary>
        /// A duplicate selection key is ignored silently, so the first colorant file registered for
        /// a combination wins.
        /// </summary>
        public void AddColorantFileOptionPath(CategorySelections categorySelections, string colorantFile)
        {
            if (!_optionSelectionsToColorantFile.ContainsKey(categorySelections))
            {
                _optionSelectionsToColorantFile.Add(categorySelections, colorantFile);
            }
        }

        public void AddCanSizesForColorantFile(string colorantXcFileName, List<ICanSize> canSizes)
        {
            if (!_colorantFileToCanSizes.ContainsKey(colorantXcFileName))
            {
                _colorantFileToCanSizes.Add(colorantXcFileName, canSizes);
            }
        }

        /// <summary>
        /// The key is built from the file name and the can's volume rather than the can object, so
        /// any can with the same volume finds these bases.
        /// </summary>
        public void AddBasesForColorantAndCan(string colorantXcFileName, ICanSize can, List<IBase> bases)
        {
            var colorantCan = new CanSizeXC(colorantXcFileName, can.Volume);
            if (!_colorantCanSizeToBases.ContainsKey(colorantCan))
            {
                _colorantCanSizeToBases.Add(colorantCan, bases);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it changes the categories used
        /// for matching.
        /// </summary>
        public List<Category> GetOptionCategories()
        {
            return _categories;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when no file was registered for these
        /// selections.
        /// </summary>
        public string GetColorantFileForCategorySelections(CategorySelections selections)
        {
            return _optionSelectionsToColorantFile[selections];
        }

        public string GetColorantFileFor(IList<string> selections)
        {
            return GetColorantFileForCategorySelections(selections);
        }

        public string GetColorantFileFor(IList<string> selections, ICanSize canSize)
        {
            var colorantFile = GetColorantFileForCategorySelections(selections);
            if (colorantFile != null && _colorantFileToCanSizes.ContainsKey(colorantFile) && _colorantFileToCanSizes[colorantFile].Any(size => size.Volume == canSize.Volume))
            {
                return colorantFile;
            }
            return "";
        }

        public string GetColorantFileFor(IList<string> selections, IBase canBase)
        {
            var colorantFile =  GetColorantFileForCategorySelections(selections);
            // Tries every known can volume across all files, paired with this file's name, and
            // returns the file at the first volume whose base list contains canBase by IBase
            // equality.
            foreach (var canSize in GetAllCanSizes())
            {
                var colorantCan = new CanSizeXC(colorantFile, canSize.Volume);
                if (_colorantCanSizeToBases.ContainsKey(colorantCan) && _colorantCanSizeToBases[colorantCan].Contains(canBase))
                {
                    return colorantFile;
                }
            }
            return "";
        }

        public string GetColorantFileFor(IList<string> selections, ICanSize canSize, IBase canBase)
        {
            var colorantFile = GetColorantFileForCategorySelections(selections);
            var colorantCan = new CanSizeXC(colorantFile, canSize.Volume);
            if (_colorantCanSizeToBases.ContainsKey(colorantCan) && _colorantCanSizeToBases[colorantCan].Contains(canBase))
            {
                return colorantFile;
            }
            return "";
        }

        /// <summary>
        /// Returns "" for null or empty input, but null when no string matches an option or when
        /// the matched combination has no file; callers such as GetBasesFor and
        /// GetCanSizesForSelectionsUnsorted tell these cases apart.
        /// </summary>
        public string GetColorantFileForCategorySelections(IEnumerable<string> selections)
        {
            var selectionList = selections != null ? selections.ToList() : new List<string>();
            if (selections == null || !selectionList.Any())
            {
                return "";
            }
            var options = new List<Option>();
            for (var i = 0; i < selectionList.Count(); i++)
            {
                // A string that matches no option in its category is skipped, so the key is built
                // only from the options that did match.
                var option = GetOptionForCategory(selectionList.ElementAt(i), i);
                if (option != null)
                {
                    options.Add(option);
                }
            }

            if (options.Count == 0)
            {
                return null;
            }

            var categorySelections = new CategorySelections(options);
            // The lookup succeeds only if the new CategorySelections compares equal to a stored
            // key.
            return !_optionSelectionsToColorantFile.ContainsKey(categorySelections) ? null : _optionSelectionsToColorantFile[categorySelections];
        }

        private Option GetOptionForCategory(string selection, int categoryIndex)
        {
            if (categoryIndex >= _categories.Count())
            {
                return null;
            }
            // The name match is case-sensitive, unlike GetFilteredSelectionCategory, which ignores
            // case.
            return _categories[categoryIndex].Options.Where(option => option.Name.Equals(selection)).FirstOrDefault();
        }

        public int GetNumberOfColorantFiles()
        {
            return _optionSelectionsToColorantFile.Count();
        }

        public List<ICanSize> GetAllCanSizes()
        {
            return GetAllCanSizesUnsorted().OrderBy(x => x.Volume).ToList();
        }

        public List<ICanSize> GetAllCanSizesUnsorted()
        {
            var allCans = new List<ICanSize>();
            // Deferred execution lets the Where test see cans already added in the loop body, so a
            // can listed under two files is added once.
            foreach (var canSizeOption in from colorantFile in _colorantFileToCanSizes.Values from canSizeOption in colorantFile.Where(canSize => !allCans.Contains(canSize)) select canSizeOption)
            {
                allCans.Add(canSizeOption);
            }
            return allCans;
        }

        public List<ICanSize> GetCanSizesForSelections(IList<string> selections)
        {
            return GetCanSizesForSelectionsUnsorted(selections).OrderBy(x => x.Volume).ToList();
        }

        public List<ICanSize> GetCanSizesForSelectionsUnsorted(IList<string> selections)
        {
            if (selections == null || selections.Count == 0)
            {
                return new List<ICanSize>();
            }

            var colorantFile = GetColorantFileForCategorySelections(selections);
            var allCans = new List<ICanSize>();
            // Selections that resolve to no file fall back to every known can size, sorted by
            // volume.
            if (colorantFile == null)
            {
                return GetAllCanSizes();
            }
            // Indexing _colorantFileToCanSizes throws if the file has no can sizes registered. A
            // can is kept only if its file-and-volume key has at least one base that is not "n/a".
            var options = from canSizeOption in _colorantFileToCanSizes[colorantFile].Select(canSize => new 
                { 
                    canSize, 
                    canSizeXc = new CanSizeXC(colorantFile, canSize.Volume) 
                })
                                    .Where(a => _colorantCanSizeToBases.ContainsKey(a.canSizeXc) && HasValidBase(_colorantCanSizeToBases[a.canSizeXc]))
                                    .Where(a => !allCans.Contains(a.canSize)) 
                select canSizeOption.canSize;
            allCans.AddRange(options);
            
            return allCans;
        }

        private static bool HasValidBase(IEnumerable<IBase> bases)
        {
            return bases.Any(IsValidBase);
        }

        /// <summary>
        /// Trimming and lower-casing make " N/A " and "n/a" both invalid.
        /// </summary>
        private static bool IsValidBase(IBase @base)
        {
            return !@base.DisplayName.ToLower().Trim().Equals("n/a");
        }

        public List<IBase> GetAllBases()
        {
            var allBases = new List<IBase>();
            // An invalid base is never added, so the Where test checks it again each time it
            // appears; the result is ordered by DisplayName.
            foreach (var paintBase in from colorantFile in _colorantCanSizeToBases.Values from paintBase in colorantFile.Where(paintBase => !allBases.Contains(paintBase)) select paintBase)
            {
                if (IsValidBase(paintBase))
                {
                    allBases.Add(paintBase);
                }
            }

            return allBases.OrderBy(x => x.DisplayName).ToList();
        }

        public List<IBase> GetBasesForCanSizeAndAllProductLines(ICanSize canSize)
        {
            var allBases = new List<IBase>();
            // Walks the file of every selection combination; a file shared by several combinations
            // is walked again, and the Contains test keeps its bases from repeating. The bases
            // index throws if a matching can volume has no bases entry, and "n/a" bases are kept
            // here.
            foreach (var paintBase in from colorantFile in _optionSelectionsToColorantFile.Values from basesForColorantAndCan in @_colorantFileToCanSizes[colorantFile].Where(canSizeOption => canSize.Volume == canSizeOption.Volume).Select(canSizeOption => _colorantCanSizeToBases[new CanSizeXC(colorantFile, canSize.Volume)]) from paintBase in basesForColorantAndCan.Where(paintBase => !allBases.Contains(paintBase)) select paintBase)
            {
                allBases.Add(paintBase);
            }

            return allBases.OrderBy(x => x.DisplayName).ToList();
        }

        /// <summary>
        /// Treats two bases as duplicates when both DisplayName and Name are equal, even if they
        /// are different objects.
        /// </summary>
        private static bool ListContainsBaseWithSameNames(IBase theBase, IEnumerable<IBase> list)
        {
            return list.Any(@base => @base.DisplayName.Equals(theBase.DisplayName) && @base.Name.Equals(theBase.Name));
        }

        public List<IBase> GetBasesFor(IList<string> selections, ICanSize canSize)
        {
            var colorantFile = GetColorantFileForCategorySelections(selections);
            var allBases = new List<IBase>();
            // With no file for the selections, bases are collected from every file for this can
            // volume, with duplicates dropped by name.
            if (colorantFile == null)
            {
                foreach (var pair in _colorantCanSizeToBases)
                {
                    // Volumes count as equal within 0.00001, so 3.785 and 3.785000004 match while
                    // 3.785 and 3.78502 do not.
                    if (Math.Abs(pair.Key.CanSizeVolume - canSize.Volume) >= 0.00001)
                    {
                        continue;
                    }

                    foreach (var @base in pair.Value)
                    {
                        if (!ListContainsBaseWithSameNames(@base, allBases) && IsValidBase(@base))
                        {
                            allBases.Add(@base);
                        }
                    }
                }
            }
            else
            {
                // Empty selections give "" rather than null, so they take this branch and look up
                // the key for an empty file name.
                var canSizeXc = new CanSizeXC(colorantFile, canSize.Volume);
                if (_colorantCanSizeToBases.ContainsKey(canSizeXc))
                {
                    foreach (var @base in _colorantCanSizeToBases[canSizeXc].Where(@base => !allBases.Contains(@base)))
                    {
                        if (IsValidBase(@base))
                        {
                            allBases.Add(@base);
                        }
                    }
                }
            }

            return allBases;
        }

        public IList<IBase> GetBasesForColorantFileAndCanSize(string colorantFile, ICanSize canSize)
        {
            var allBases = new List<IBase>();

            foreach (var pair in _colorantCanSizeToBases)
            {
                // Unlike GetBasesForColorantAndCan lookups, this scans every key, comparing volume
                // with tolerance and the file name exactly, so equal volumes stored as slightly
                // different doubles still match.
                if (Math.Abs(pair.Key.CanSizeVolume - canSize.Volume) >= 0.00001 || !pair.Key.ColorantFile.Equals(colorantFile))
                {
                    continue;
                }
                
                foreach (var @base in pair.Value.Where(@base => !ListContainsBaseWithSameNames(@base, allBases)))
                {
                    if (IsValidBase(@base))
                    {
                        allBases.Add(@base);
                    }
                }
            }
            return allBases;
        }

        public List<IBase> GetBasesForProductAndAllCanSizes(IList<string> selections)
        {
            // A null file from unresolved selections matches no key, giving an empty list.
            return GetBasesForColorantFile(GetColorantFileFor(selections));
        }

        public List<IBase> GetBasesForColorantFile(string colorantFile)
        {
            var allBases = new List<IBase>();
            foreach (var pair in _colorantCanSizeToBases)
            {
                if (!pair.Key.ColorantFile.Equals(colorantFile))
                {
                    continue;
                }
                foreach (var @base in pair.Value.Where(@base => !ListContainsBaseWithSameNames(@base, allBases)))
                {
                    if (IsValidBase(@base))
                    {
                        allBases.Add(@base);
                    }
                }
            }
            return allBases;
        }

        public List<Option> GetFilteredOptionsForCategorySelections(List<string> categorySelections)
        {
            var optionList = new List<Option>();
            if (categorySelections == null || categorySelections.Count == 0)
            {
                // With nothing selected yet, the first category's options are offered; this
                // returns that category's own list.
                return GetOptionCategories().Count > 0 ? GetOptionCategories()[0].Options : optionList;
            }

            // Narrows the stored combinations position by position, comparing names without regard
            // to case; if a selection would leave no combination, narrowing stops and the last
            // non-empty set is kept.
            var filteredCategorySelections = _optionSelectionsToColorantFile.Keys.AsEnumerable();
            for (var i = 0; i < categorySelections.Count; i++)
            {
                var filteredSelections = GetFilteredSelectionCategory(filteredCategorySelections, i, categorySelections[i]);
                if (filteredSelections.ToList().Count == 0)
                {
                    break;
                }
                filteredCategorySelections = filteredSelections;
            }
            if (filteredCategorySelections != null)
            {
                // Offers the distinct options at the position just after the last selection. For
                // example, with selections ["Interior"], the combinations whose first option is
                // "interior" give their second options, each listed once.
                var nextCategoryIndex = categorySelections.Count;
                foreach (var categorySelection in filteredCategorySelections.Where(categorySelection => !optionList.Contains(categorySelection.GetOption(nextCategoryIndex))))
                {
                    optionList.Add(categorySelection.GetOption(nextCategoryIndex));
                }
            }
            return optionList;
        }

        public List<CategorySelections> ProductOptions
        {
            // Returns a new list of the keys, so changing it does not affect the map.
            get { return _optionSelectionsToColorantFile.Keys.ToList(); }
        }

        public Category GetProductLineCategory()
        {
            // Throws InvalidOperationException when no category has the ProductLine type.
            return _categories.First(cat => cat.Type == ECategoryType.ProductLine);
        }

        private static IEnumerable<CategorySelections> GetFilteredSelectionCategory(IEnumerable<CategorySelections> filteredCategorySelections, int optionIndex, string selection)
        {
            // ToList fixes each step's result, so the next step filters this list rather than
            // rebuilding the earlier filters.
            return filteredCategorySelections.Where(categorySelection => categorySelection.GetOption(optionIndex).Name.ToLower().Equals(selection.ToLower())).ToList();
        }
        #endregion
    }
}
