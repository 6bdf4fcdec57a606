/*
 * Turns measured reflectance data into paint formulas by driving a COM formulation engine through
 * XML strings, for two database kinds: IDatabase803 databases and databases whose part is typed
 * "703". Callers enter through Formulate or Correct. These build a PaintOptions request
 * (ToFormulaXmlString or ToCorrectionFormulaXmlString), send it to the engine in the private
 * Formulate, and parse the reply into FormulationResult objects with one FormulaCanResult per can.
 * Bases, can sizes and delimiters in the reply are matched against the database access objects.
 * Delimiters are cached per database on the first reply that carries them, and
 * GetDelimitersForPaintDatabase reads from that cache. Engine error texts are swapped for
 * localized resource strings before being rethrown.
 */
using ColorLibWrapper.ColorSpace;
using FORMULATIONLib;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using EvreRo.Properties;

namespace EvreRo.Formulation
{
    /// <summary>
    /// Stateful between calls only through the per-database delimiter cache; everything else is set
    /// once in the constructor and read afterwards.
    /// </summary>
    public class Formulator : IFormulator
    {
        #region Constructors

        /// <summary>
        /// Convenience constructor that supplies a new ColorCombinationsSorter,
        /// FullAutoBaseFormulationSelector and FormulatorHelper803, so callers only provide the two
        /// database access objects and the base selection method.
        /// </summary>
        public Formulator(IPaintDatabaseDao paintDatabaseDao, IPaintDatabaseDao803 paintDatabaseDao803, IBaseSelectionMethod baseSelectionMethod)
            : this(paintDatabaseDao, paintDatabaseDao803, new ColorCombinationsSorter(), baseSelectionMethod, new FullAutoBaseFormulationSelector(), new FormulatorHelper803())
        {
        }

        public Formulator(IPaintDatabaseDao paintDatabaseDao, IPaintDatabaseDao803 paintDatabaseDao803, ColorCombinationsSorter colorCombinationsSorter, IBaseSelectionMethod baseSelectionMethod,
            FullAutoBaseFormulationSelector formulationResultsSelector, IFormulatorHelper803 formulatorHelper803)
        {
            // Both database access objects are kept because every database lookup below dispatches
            // on whether the IDatabase is an IDatabase803, using the 803 object for those and the
            // other for the rest.
            _paintDatabaseDao = paintDatabaseDao;
            _paintDatabaseDao803 = paintDatabaseDao803;
            _colorCombinationsSorter = colorCombinationsSorter;
            _baseSelectionMethod = baseSelectionMethod;
            _formulationResultsSelector = formulationResultsSelector;
            _formulatorHelper803 = formulatorHelper803;
            // Starts empty; entries are added only by UpdateDelimiters after a formulation reply,
            // so GetDelimitersForPaintDatabase throws until a database has been formulated at
            // least once.
            _delimitersForPaintDatabases = new Dictionary<IDatabase, IDelimiters>();
			// The localized messages are read from the resources once, here, so later culture
			// changes do not affect the texts this instance throws.
			_errorMsgNoAvailableBases = Strings.FormulationFailedNoValidBases;
            _errorMsgFormulaCannotBeGenerated = Strings.FormulaCannotBeGenerated;
            _errorMsgFormulaWillNotFitInCan = Strings.FormulaWillNotFitInCan;
            Log.Info("Form err: "+_errorMsgFormulaWillNotFitInCan);
            _errorMsgCheckColorantsOutofStock = Strings.FormulaCannotBeGeneratedCheckOutOfStock;
            _errorMsgColorsTooCloseForCorrection = Strings.CorrectionFailedColorsTooClose;
            _errorMsgDatabaseCouldntBeOpened = Strings.DatabaseCouldntBeOpened;
            _errorMsgPaintDatabaseAndInstrumentDontMatch = Strings.PaintDatabaseAndInstrumentDontMatch;
        }

        /// <summary>
        /// Leaves every field unset, including the delimiter cache and the error messages, so only
        /// subclasses that override the virtual members can use it.
        /// </summary>
        protected Formulator()
        {
        }

        #endregion

        #region IFormulator interface members

        /// <summary>
        /// Runs a formulation, then re-resolves each result's default-can base against
        /// availableBases and drops results that end up with no base. Traditional selection is used
        /// unless both the request asks for auto base and the configured method is Full.
        /// </summary>
        public virtual List<FormulationResult> Formulate(IDatabase paintDatabase, IReflectanceSet reflectances, IList<string> productOptionSelections,
            string productLine, string colorantFile, ICanSize canSize, IBaseSelection baseSelection,
            IIlluminantSelection illuminantSelection, IList<IBase> availableBases)
        {
            List<FormulationResult> results;
            // Auto base with a non-Full method still goes the traditional way: for a 703 database
            // the request then carries an "Auto Base Select" option and the engine picks the base
            // itself.
            if (baseSelection.AutoBaseSelect && (_baseSelectionMethod.BaseSelectionMethod == EBaseSelectionMethod.Full))
            {
                results = FormulateFullAutoBaseSelection(paintDatabase, reflectances, productOptionSelections, productLine, colorantFile, canSize, illuminantSelection, availableBases);
            }
            else
            {
                results = FormulateTraditionalBaseSelect(paintDatabase, reflectances, productOptionSelections, productLine, colorantFile, canSize, baseSelection, illuminantSelection, availableBases);
            }

            // Only the default can of each result is updated; other FormulaCanResults keep the
            // base that GetBaseFor assigned during parsing.
            foreach (var formulaCanResult in results.Select(formulationResult => formulationResult.GetDefaultCanResult()))
            {
                formulaCanResult.FormulaBase = UpdateFormulationResultWithCorrectBase(paintDatabase, formulaCanResult.FormulaBase, availableBases);
            }
            // Must run after the base update above, because that update is what can set
            // FormulaBase to null for 703 databases.
            return FilterResultsForValidBases(results);
        }

        /// <summary>
        /// Keeps results whose default can has a base. An empty input returns an empty list; a
        /// non-empty input that filters down to nothing throws the "no valid bases" message, e.g. 3
        /// results all with null bases throw, 0 results return 0.
        /// </summary>
        private List<FormulationResult> FilterResultsForValidBases(List<FormulationResult> results)
        {
            List<FormulationResult> returnResults =
                results.Where(result => result.GetDefaultCanResult().FormulaBase != null).ToList();

            if ((returnResults.Count == 0) && (results.Count > 0))
            {
                throw new ApplicationException(_errorMsgNoAvailableBases);
            }
            return returnResults;
        }

        /// <summary>
        /// For 703 databases only, swaps the parsed base for the caller's own IBase instance: first
        /// a match on BaseNumber, else the first match on Name, else null. Other databases keep the
        /// parsed base unchanged.
        /// </summary>
        private static Base UpdateFormulationResultWithCorrectBase(IDatabase paintDatabase, Base formulaBase, IEnumerable<IBase> availableBases)
        {
            if (paintDatabase.IsDatabaseTypeOfPart("703"))
            {
                // The loop returns on its first iteration, so it acts as "first base with the same
                // number"; the name lookup below is reached only when no number matches.
                foreach (var baseResult in availableBases.Where(availableBase => availableBase.BaseNumber == formulaBase.BaseNumber))
                {
                    return (Base) baseResult;
                }
                return availableBases.Where(availableBase => availableBase.Name == formulaBase.Name).Cast<Base>().FirstOrDefault();
            }
            return formulaBase;
        }

        /// <summary>
        /// Runs the same correction as Correct with the mistint and target reflectances, passing
        /// the remaining arguments through.
        /// </summary>
        public List<FormulationResult> CorrectFromFormula(string origFormulaName, IDatabase paintDatabase,
            IReflectanceSet mistintReflectances, IReflectanceSet targetReflectances,
            IList<string> productOptionSelections,
            string productLine, string colorantFile, ICanSize canSize,
            BaseSelection baseSelection,
            IlluminantSelection illuminantSelection, IList<IPigmentQuantity> recipe)
        {
            return Correct(paintDatabase, mistintReflectances, targetReflectances,
                productOptionSelections, productLine,
                colorantFile, canSize, baseSelection, illuminantSelection);
        }

        /// <summary>
        /// Builds a correction request from mistint and target reflectances, keeps only results
        /// whose default can has at least one pigment, and throws the "formula cannot be generated"
        /// message when none remain.
        /// </summary>
        public virtual List<FormulationResult> Correct(IDatabase paintDatabase, IReflectanceSet mistintReflectances,
            IReflectanceSet targetReflectances,
            IList<string> productOptionSelections,
            string productLine, string colorantFile, ICanSize canSize,
            BaseSelection baseSelection,
            IlluminantSelection illuminantSelection)
        {
            // The correction request is built with an empty available-base list, so an 803 request
            // gets its base element from the helper with no alternatives to choose from.
            string formula = ToCorrectionFormulaXmlString(mistintReflectances, targetReflectances,
                paintDatabase, colorantFile, baseSelection, illuminantSelection, canSize, productLine,
                productOptionSelections, new List<IBase>());

            var readyMixFormulas = FilterReadyMixFormulas(Formulate(formula, (paintDatabase), colorantFile));
            if (readyMixFormulas.Count < 1)
            {
                throw new ApplicationException(_errorMsgFormulaCannotBeGenerated);
            }

            // The base is re-resolved against the selected base alone. For a 703 database a result
            // whose base matches neither its number nor its name gets a null FormulaBase, and no
            // valid-base filter runs after this loop.
            foreach (var formulaCanResult in readyMixFormulas.Select(formulationResult => formulationResult.GetDefaultCanResult()))
            {
                formulaCanResult.FormulaBase = UpdateFormulationResultWithCorrectBase(paintDatabase, formulaCanResult.FormulaBase, new List<IBase>{baseSelection.Base});
            }

            return readyMixFormulas;
        }

        /// <summary>
        /// One engine call with the caller's base selection as given, whether a specific base or
        /// auto.
        /// </summary>
        private List<FormulationResult> FormulateTraditionalBaseSelect(IDatabase paintDatabase, IReflectanceSet reflectances, IList<string> productOptionSelections,
            string productLine, string colorantFile, ICanSize canSize, IBaseSelection baseSelection,
            IIlluminantSelection illuminantSelection, IEnumerable<IBase> availableBases)
        {
            string formula = ToFormulaXmlString(reflectances, productOptionSelections, paintDatabase, colorantFile,
                baseSelection, illuminantSelection, canSize, productLine, availableBases);
            return Formulate(formula, paintDatabase, colorantFile);
        }

        /// <summary>
        /// Formulates color using Full Auto Base Select.  This means that we perform formulation using each base and select the best.
        /// </summary>
        private List<FormulationResult> FormulateFullAutoBaseSelection(IDatabase paintDatabase, IReflectanceSet reflectances, IList<string> productOptionSelections,
            string productLine, string colorantFile, ICanSize canSize,
            IIlluminantSelection illuminantSelection, IEnumerable<IBase> availableBases)
        {
            // One entry per base that formulated without an exception; a failing base adds
            // nothing, so this list can be shorter than availableBases or empty.
            var filteredFormulations = new List<List<FormulationResult>>();

            Log.Info($"Performing Full Auto Base Formulation for {availableBases.Count()} bases");

            // Each base gets its own request built around a BaseSelection for just that base,
            // while the full availableBases list is still passed for the 803 helper.
            foreach (IBase curBase in availableBases)
            {
                string formula = ToFormulaXmlString(reflectances, productOptionSelections, paintDatabase, colorantFile,
                    new BaseSelection(curBase), illuminantSelection, canSize, productLine,
                    availableBases);
                try
                {
                    Log.Info($"Performing Full Auto Base Formulation with Base '{curBase.DisplayName}'");
                    // The log line below reads only results[0], the first result after sorting and
                    // duplicate removal.
                    List<FormulationResult> results = Formulate(formula, paintDatabase, colorantFile);
                    if (results != null && results.Count > 0)
                    {
                        Log.Info($"Best Result from Formulation has Match Rating: [{results[0].MatchRating}] and Sort Category [{results[0].SortCategory}]");
                    }
                    filteredFormulations.Add(results);
                }
                catch (Exception ex)
                {
                    Log.Warn($"Exception '{ex.Message}' while Formulating using Full Auto Base Select for Base {curBase.DisplayName}");
                    // Just ignore exceptions at this point.  Ultimately we try out all available bases and then negotiate within the FormulationResultSelector
                }
            }

            // The selector receives the per-base lists and decides which results are returned.
            return _formulationResultsSelector.SelectBestFormulationResults(filteredFormulations);
        }

        /// <summary>
        /// A result counts as a ready-mix formula only when its default can has one or more pigment
        /// quantities; a default can with an empty list is dropped.
        /// </summary>
        private static List<FormulationResult> FilterReadyMixFormulas(IEnumerable<FormulationResult> results)
        {
            return results.Where(formulationResult => formulationResult.GetDefaultCanResult().PigmentQuantityList.Count > 0).ToList();
        }

        private static bool IsPaintDatabase803(IDatabase paintDatabase)
        {
            return paintDatabase is IDatabase803;
        }

        /// <summary>
        /// Core engine round trip: creates a new engine instance, sends the XML request, then
        /// parses each Formula element that has an ID into a FormulationResult with its can
        /// results. A reply with no root element yields an empty list.
        /// </summary>
        private List<FormulationResult> Formulate(string xmlInput, IDatabase paintDatabase, string colorantFile)
        {
            var returnList = new List<FormulationResult>();

            // create engine instance
            var t = Type.GetTypeFromCLSID(new Guid("DD3C3A4D-ED52-11D4-8787-00C04F394BAD"));
            // A fresh COM instance is created for every formulation call; none is cached on the
            // class.
            var formulation = (IMR_Formulation) Activator.CreateInstance(t);

            // do formulation
            var formulaXmlResult = XDocument.Parse(FormulaUsingStrings(xmlInput, formulation, IsPaintDatabase803(paintDatabase)));

            // Must run before the delimiter lookup below. If a database's first reply has no
            // Delimiters element nothing is cached and the dictionary indexer throws
            // KeyNotFoundException.
            UpdateDelimiters(paintDatabase, formulaXmlResult.Root);

            if (formulaXmlResult.Root != null)
            {
                IEnumerable<XElement> formulas = formulaXmlResult.Root.Elements("Formula");
                IDelimiters delimiters = _delimitersForPaintDatabases[paintDatabase];

                // Read once per reply and shared by every formula in it; a reply without
                // PrimaryIlluminate throws before any formula is parsed.
                var illuminant = GetPrimaryIlluminant(formulaXmlResult.Root);
                // Also shared by all formulas; -1 when the reply has no BaseNumber, which only
                // matters for 703 base matching.
                int baseNumber = GetBaseNumberResult(formulaXmlResult.Root);

                foreach (XElement curFormula in formulas)
                {
                    XAttribute formulaIdAttribute = curFormula.Attribute("ID");

                    // Formula elements without an ID attribute are skipped silently.
                    if (formulaIdAttribute != null)
                    {
                        string formulaId = formulaIdAttribute.Value;
                        double matchRating = XElementUtils.DoubleValue(curFormula.Element("MatchRating"));
                        double de1 = XElementUtils.DoubleValue(curFormula.Element("DE1"));
                        double de2 = XElementUtils.DoubleValue(curFormula.Element("DE2"));
                        double de3 = XElementUtils.DoubleValue(curFormula.Element("DE3"));
                        Lab lab = LabFromFormulaElement(curFormula);

                        XElement categoryElement = curFormula.Element("FormulaCategory");
                        // Defaults to category 0 when the FormulaCategory element is absent.
                        int formulaCategory = 0;
                        if (categoryElement != null)
                        {
                            formulaCategory = XElementUtils.IntValue(curFormula.Element("FormulaCategory"));
                        }
                        double originalMatchRating = GetOriginalMatchRating(curFormula, matchRating);

                        var formulationResult = new FormulationResult(formulaId, matchRating, de1, de2, de3, lab, formulaCategory, originalMatchRating, illuminant);
                        // Every can result is attached to the new result;
                        // CreateCanResultsForFormula throws when none can be built, which aborts
                        // the whole reply.
                        CreateCanResultsForFormula(curFormula, delimiters, paintDatabase, baseNumber).ForEach(formulationResult.AddFormulaCanResult);
                        // Duplicate detection relies on FormulationResult equality; a later equal
                        // result is dropped and the first kept.
                        if (!returnList.Contains(formulationResult))
                        {
                            returnList.Add(formulationResult);
                        }
                    }
                }
            }

            // 703 results are first ordered by the ColorCombinationsSorter, which is given the
            // database path and colorant file; both kinds then have duplicate pigment lists
            // removed.
            return paintDatabase.IsDatabaseTypeOfPart("703")
                ? FormulaResultUtility.RemoveDuplicatePigmentLists(_colorCombinationsSorter.SortFormulationResults(paintDatabase.Path, colorantFile, returnList))
                : FormulaResultUtility.RemoveDuplicatePigmentLists(returnList);
        }

        /// <summary>
        /// Calls the engine and translates its error message. An exception with a non-empty message
        /// is replaced by a plain Exception carrying the localized text, without the original
        /// attached; one with an empty message is rethrown unchanged with its stack.
        /// </summary>
        private string FormulaUsingStrings(string xmlInput, IMR_Formulation formulation, bool is803Formulation)
        {
            try
            {
                // The 803 status flag is set before the engine call, so it is already true when
                // FormulateUsingStrings runs for an 803 database.
                Update803FormulationEngineStatus(is803Formulation);
                return formulation.FormulateUsingStrings(xmlInput);
            }
            catch (Exception e)
            {
                if (!StringUtils.IsEmpty(e.Message))
                {
                    throw new Exception(GetLocalizedErrorMessage(e));
                }
                throw;
            }
        }

        /// <summary>
        /// Sets the static WombatConstants.IsXAdminStarted flag to true for 803 formulations; this
        /// class only ever sets it, never clears it.
        /// </summary>
        private static void Update803FormulationEngineStatus(bool is803Formulation)
        {
            if (is803Formulation)
            {
                WombatConstants.IsXAdminStarted = true;
            }
        }

        /// <summary>
        /// Maps known English engine messages to the localized strings loaded in the constructor.
        /// Matching is exact and case-sensitive except the database/instrument mismatch, which
        /// matches on a prefix that begins with two spaces; any other message is returned
        /// unchanged.
        /// </summary>
        private string GetLocalizedErrorMessage(Exception exception)
        {
            switch (exception.Message)
            {
                case "Formula cannot be generated.":
                    return _errorMsgFormulaCannotBeGenerated;
                case "Formula cannot be generated that will fit in the can.":
                    Log.Info("localized err: " + _errorMsgFormulaWillNotFitInCan);
                    return _errorMsgFormulaWillNotFitInCan;
                case "Formula cannot be generated.  Check colorants that are out of stock.":
                    return _errorMsgCheckColorantsOutofStock;
                case "Colors are too close to make correction.":
                    return _errorMsgColorsTooCloseForCorrection;
                case "Requested Database couldn't be opened.":
                    return _errorMsgDatabaseCouldntBeOpened;
                default:
                    if (exception.Message.StartsWith("  Paint Database and Instrument don't match."))
                    {
                        return _errorMsgPaintDatabaseAndInstrumentDontMatch;
                    }
                    break;
            }
            return exception.Message;
        }

        /// <summary>
        /// Reads the reply's top-level BaseNumber, returning -1 when the element is missing.
        /// </summary>
        private static int GetBaseNumberResult(XContainer root)
        {
            XElement baseNumberElement = root.Element("BaseNumber");
            if (baseNumberElement != null)
            {
                return StringUtils.ToInt(baseNumberElement.Value);
            }
            return -1;
        }

        /// <summary>
        /// The element name is spelled "PrimaryIlluminate" in the reply, and its text is converted
        /// by MelbezaIlluminant.ToIlluminant.
        /// </summary>
        private static EMelbezaIlluminant GetPrimaryIlluminant(XContainer root)
        {
            XElement mrIlluminantStringElement = root.Element("PrimaryIlluminate");
            if (mrIlluminantStringElement != null)
            {
                return MelbezaIlluminant.ToIlluminant(mrIlluminantStringElement.Value);
            }
            throw new ApplicationException("Formula result does not contain a 'PrimaryIlluminate' element");
        }

        /// <summary>
        /// Falls back to the current match rating, so a formula without OriginalMatchRating reports
        /// the same value for both.
        /// </summary>
        private static double GetOriginalMatchRating(XContainer formulaElement, double matchRating)
        {
            XElement originalMatchRatingElement = formulaElement.Element("OriginalMatchRating");
            if (originalMatchRatingElement != null)
            {
                return XElementUtils.DoubleValue(originalMatchRatingElement);
            }
            return matchRating;
        }

        /// <summary>
        /// Caches delimiters per database from the first reply that carries them; once cached,
        /// later Delimiters elements are ignored even if they differ. A reply without one leaves
        /// the cache untouched, so the next reply is tried again.
        /// </summary>
        private void UpdateDelimiters(IDatabase database, XContainer formulaInfoElement)
        {
            if (_delimitersForPaintDatabases.ContainsKey(database))
            {
                return;
            }

            XElement delimitersElement = formulaInfoElement.Element("Delimiters");
            if (delimitersElement != null)
            {
                DelimiterUnit major = CreateDelimiterUnit(delimitersElement.Element("Major"));
                DelimiterUnit minor = CreateDelimiterUnit(delimitersElement.Element("Minor"));
                DelimiterUnit subMinor = CreateDelimiterUnit(delimitersElement.Element("SubMinor"));
                DelimiterUnit subSubMinor = CreateDelimiterUnit(delimitersElement.Element("SubSubMinor"));

                string terminationString = delimitersElement.GetChildValue("TerminationString");
                // The cached Delimiters also carries the database path, part and version alongside
                // the four units and the termination string.
                _delimitersForPaintDatabases[database] = new Delimiters(major, minor, subMinor, subSubMinor, database.Path, terminationString, database.Part, database.Version);
            }
        }

        /// <summary>
        /// Builds one delimiter level from its Title, unit, prefix and suffix children; the unit is
        /// parsed with English number formatting, so "0.5" reads as one half regardless of the
        /// current culture.
        /// </summary>
        private static DelimiterUnit CreateDelimiterUnit(XElement delimitersElement)
        {
            string title = delimitersElement.GetChildValue("Title");
            float unit = delimitersElement.ChildFloatEnglish("unit");
            string prefix = delimitersElement.GetChildValue("prefix");
            string suffix = delimitersElement.GetChildValue("suffix");
            return new DelimiterUnit(title, unit, prefix, suffix);
        }

        /// <summary>
        /// Builds one FormulaCanResult per CanSize element that has a matching base. The query is
        /// deferred, so Any() and ToList() each evaluate it and every lookup runs twice.
        /// </summary>
        private List<FormulaCanResult> CreateCanResultsForFormula(XContainer formulaElement, IDelimiters delimiters, IDatabase paintDatabase, int baseNumber)
        {
            // Can size is resolved before the base filter, so an unknown can name throws even for
            // a can whose base would later be dropped.
            IEnumerable<FormulaCanResult> formulaCanResults =
                from canElement in formulaElement.Elements("CanSize")
                let isDefault = IsDefaultCan(canElement)
                let volume = canElement.ChildFloatEnglish("Volume")
                let canName = canElement.GetChildValue("Name")
                let canSize = GetCanSizeFor(paintDatabase, canName)
                let canBase = GetBaseFor(paintDatabase, canElement, baseNumber)
                let barCode = canElement.GetChildValue("Barcode")
                let cost = canElement.ChildDoubleEnglish("FormulaCost")
                let vol = canElement.ChildDoubleEnglish("FormulaVolume")
                let pigmentQuanityList = GetPigmentQuanity(canElement, delimiters)
                where canBase != null
                select new FormulaCanResult(isDefault, canSize, canBase, barCode, cost, vol, pigmentQuanityList);

            // Zero usable cans, whether from no CanSize elements or no matching bases, logs the
            // formula XML and throws the "no valid bases" message.
            if (formulaCanResults.Any())
            {
                return formulaCanResults.ToList();
            }
            Log.Error("Formulation returned results, but application failed to create any valid FormulaCanResults");
            Log.Info(formulaElement.ToString());
            throw new ApplicationException(_errorMsgNoAvailableBases);
        }

        /// <summary>
        /// Returns the first can size whose Name equals the reply's name exactly (case-sensitive)
        /// and throws when none does.
        /// </summary>
        private ICanSize GetCanSizeFor(IDatabase database, string name)
        {
            foreach (var canSize in GetCanSizesForDatabase(database).Where(canSize => canSize.Name.Equals(name)))
            {
                return canSize;
            }
            throw new ApplicationException("Can size in formulation result does not match any known can sizes in paint database");
        }

        private IEnumerable<ICanSize> GetCanSizesForDatabase(IDatabase database)
        {
            if (database is IDatabase803)
            {
                return _paintDatabaseDao803.GetCanSizesFor(database);
            }
            return _paintDatabaseDao.GetCanSizesFor(database);
        }

        /// <summary>
        /// Both paths read the Base and AlternateBaseName children of the can element; only the 703
        /// path also uses the reply-level base number.
        /// </summary>
        private Base GetBaseFor(IDatabase database, XElement canResultElement, int baseNumber)
        {
            return database is IDatabase803
                ? GetBaseResultFor803(database as IDatabase803, canResultElement.GetChildValue("Base"), canResultElement.GetChildValue("AlternateBaseName"))
                : GetBaseResultFor703(database, canResultElement.GetChildValue("Base"), canResultElement.GetChildValue("AlternateBaseName"), baseNumber);
        }

        /// <summary>
        /// 803 match needs both Name and DisplayName to be equal exactly, case-sensitive; the first
        /// such base is returned, or null.
        /// </summary>
        private Base GetBaseResultFor803(IDatabase database, string baseName, string baseDisplayName)
        {
            return GetBasesForDatabase(database).Where(@base => @base.Name.Equals(baseName) && @base.DisplayName.Equals(baseDisplayName)).Cast<Base>().FirstOrDefault();
        }

        /// <summary>
        /// 703 match: name equal ignoring case, display name either empty in the reply or equal
        /// ignoring case, and BaseNumber equal to the reply's. For example base "White"/number 2
        /// matches reply "WHITE" with number 2, but not when the reply lacked BaseNumber and -1 was
        /// used.
        /// </summary>
        private Base GetBaseResultFor703(IDatabase database, string baseName, string baseDisplayName, int baseNumber)
        {
            foreach (var @base in GetBasesForDatabase(database).Where(@base =>
            {
                if (@base.Name.EqualsIgnoreCase(baseName))
                {
                    if (StringUtils.IsEmpty(baseDisplayName) || @base.DisplayName.EqualsIgnoreCase(baseDisplayName))
                    {
                        return @base.BaseNumber == baseNumber;
                    }
                }
                return false;
            }))
            {
                return (Base)@base;
            }
            return null;
        }

        private IEnumerable<IBase> GetBasesForDatabase(IDatabase database)
        {
            return database is IDatabase803 ? _paintDatabaseDao803.GetBasesForDatabase(database) : _paintDatabaseDao.GetBasesForDatabase(database);
        }

        /// <summary>
        /// Reads every Pigment child into a PigmentQuantity sharing the formula's delimiters;
        /// pigments without an ID attribute are left out. Missing amount parts become 0.
        /// </summary>
        private static List<IPigmentQuantity> GetPigmentQuanity(XContainer canElement, IDelimiters delimiters)
        {
            var returnList = new List<IPigmentQuantity>();

            // Reversed iteration does not decide the output order, since the list is sorted by
            // name at the end.
            foreach (XElement curPigment in canElement.Elements("Pigment").Reverse())
            {
                var pigmentQuantity = new PigmentQuantity
                {
                    Amount = XElementUtils.ChildDoubleEnglish(curPigment, "Amount")
                };

                string curPigmentRgb = XElementUtils.GetChildValue(curPigment, "RGB");

                pigmentQuantity.Delimiters = delimiters;

                XAttribute idAttribute = curPigment.Attribute("ID");
                if (idAttribute != null)
                {
                    pigmentQuantity.PigmentName = idAttribute.Value;
                    pigmentQuantity.ARGB = curPigmentRgb;
                    pigmentQuantity.DispenserAmount = XElementUtils.GetChildValue(curPigment, "AmountString");
                    pigmentQuantity.DispenserVolume = XElementUtils.GetChildValue(curPigment, "VolumeString");
                    pigmentQuantity.MajorAmount = StringUtils.ToIntDefaultZero(XElementUtils.GetChildValue(curPigment, "MajorAmount"));
                    pigmentQuantity.MinorAmount = StringUtils.ToIntDefaultZero(XElementUtils.GetChildValue(curPigment, "MinorAmount"));
                    pigmentQuantity.SubMinorAmount = StringUtils.ToIntDefaultZero(XElementUtils.GetChildValue(curPigment, "SubMinorAmount"));
                    pigmentQuantity.SubSubMinorAmount = StringUtils.ToIntDefaultZero(XElementUtils.GetChildValue(curPigment, "SubSubMinorAmount"));

                    // An empty RGB text gives Color.Empty, and the colour square is shown only
                    // when the RGB text is non-empty.
                    pigmentQuantity.RGB = ColorTranslator.FromHtml(curPigmentRgb);
                    pigmentQuantity.IsColorSquareVisible = !string.IsNullOrEmpty(curPigmentRgb);

                    returnList.Add(pigmentQuantity);
                }
            }
            // Ordinal comparison orders by character code, so "B2" comes before "Y1" and any
            // uppercase name precedes a lowercase one; List.Sort is not stable, so equal names
            // keep no fixed order.
            returnList.Sort((pigment1, pigment2) => string.CompareOrdinal(pigment1.PigmentName, pigment2.PigmentName));

            return returnList;
        }

        /// <summary>
        /// True only when the "default" attribute is exactly "TRUE"; "true" or a missing attribute
        /// gives false.
        /// </summary>
        private static bool IsDefaultCan(XElement canElement)
        {
            var defaultAttribute = canElement.Attribute("default");
            return (defaultAttribute != null) && defaultAttribute.Value.Equals("TRUE");
        }

        /// <summary>
        /// Reads the formula's L, a and b child elements; the a and b names are lowercase.
        /// </summary>
        private static Lab LabFromFormulaElement(XContainer element)
        {
            double l = XElementUtils.DoubleValue(element.Element("L"));
            double a = XElementUtils.DoubleValue(element.Element("a"));
            double b = XElementUtils.DoubleValue(element.Element("b"));

            return new Lab(l, a, b);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(Formulator));

        /// <summary>
        /// Used for all lookups on non-803 databases.
        /// </summary>
        private readonly IPaintDatabaseDao _paintDatabaseDao;
        /// <summary>
        /// Used for all lookups on IDatabase803 databases.
        /// </summary>
        private readonly IPaintDatabaseDao803 _paintDatabaseDao803;
        /// <summary>
        /// Orders 703 results in the private Formulate before duplicates are removed.
        /// </summary>
        private readonly ColorCombinationsSorter _colorCombinationsSorter;
        /// <summary>
        /// Its BaseSelectionMethod decides, together with the request's auto flag, whether
        /// Formulate tries every base.
        /// </summary>
        private readonly IBaseSelectionMethod _baseSelectionMethod;
        /// <summary>
        /// Picks the returned results from the per-base lists built during full auto base
        /// formulation.
        /// </summary>
        private readonly FullAutoBaseFormulationSelector _formulationResultsSelector;
        /// <summary>
        /// Builds the base element of 803 requests from the selection and the available bases.
        /// </summary>
        private readonly IFormulatorHelper803 _formulatorHelper803;
        /// <summary>
        /// Per-database delimiter cache filled by UpdateDelimiters and read by the private
        /// Formulate and GetDelimitersForPaintDatabase.
        /// </summary>
        private readonly Dictionary<IDatabase, IDelimiters> _delimitersForPaintDatabases;
        /// <summary>
        /// Only these five geometries are sent, in this order; a reflectance set contributes one
        /// Spectral element per geometry it supports, so the element order in requests follows this
        /// list.
        /// </summary>
        private static readonly IEnumerable<EGeometry> SupportedGeometrys = new List<EGeometry>
        {
            EGeometry.Geometry045,
            EGeometry.GeometrySphereColorgen,
            EGeometry.GeometrySphereColorgenExcluded,
            EGeometry.GeometrySphereIncluded,
            EGeometry.GeometrySphereExcluded
        };

        #endregion

        #region formulation engine xml creation
        /// <summary>
        /// Builds a correction request: PaintOptions holding a Formulation with CorrectionMistint
        /// then CorrectionTarget, followed by the PaintDatabase element. Unlike ToFormulaXmlString
        /// it writes no Option3 element.
        /// </summary>
        private string ToCorrectionFormulaXmlString(IReflectanceSet mistintReflectances, IReflectanceSet targetReflectances,
            IDatabase paintDatabase, string colorantFile, IBaseSelection baseSelection,
            IIlluminantSelection illuminantSelection, ICanSize canSize, string productLine, IList<string> productOptionSelections,
            IEnumerable<IBase> availableBases)
        {
            var xDocument = new XDocument();

            var paintOptionsElement = new XElement("PaintOptions");
            var formulationElement = new XElement("Formulation");
            paintOptionsElement.Add(formulationElement);

            var mistintElement = CreateMistintReflectancesElement(mistintReflectances);
            var targetElement = CreateTargetReflectancesElement(targetReflectances);
            formulationElement.Add(mistintElement);
            formulationElement.Add(targetElement);

            var databaseElement = CreatePaintDatabaseElement(paintDatabase, colorantFile, baseSelection,
                illuminantSelection, canSize, productLine, productOptionSelections, availableBases);
            paintOptionsElement.Add(databaseElement);

            xDocument.Add(paintOptionsElement);

            return xDocument.ToString();
        }

        /// <summary>
        /// Returns the last non-empty product option, scanning backwards; ["A", "B", ""] gives "B".
        /// An empty list or one with only empty entries throws.
        /// </summary>
        private static string GetLastSelectedProduct(IList<string> selections)
        {
            for (int i = selections.Count - 1; i >= 0; i--)
            {
                if (!StringUtils.IsEmpty(selections[i]))
                {
                    return selections[i];
                }
            }
            throw new ApplicationException("The product option selections are empty.  You are required to select at least one product option to formulate");
        }

        /// <summary>
        /// Completes an 803 PaintDatabase element: engine settings, then the base element nested
        /// inside the can size option, which is nested inside the product line option. The
        /// illuminant follows only when it is not auto-selected.
        /// </summary>
        private XElement Create803PaintDatabaseElement(XElement paintDatabaseElement, IDatabase803 paintDatabase,
            IBaseSelection baseSelection, IIlluminantSelection illuminantSelection, ICanSize canSize, IList<string> productOptionSelections, IEnumerable<IBase> availableBases)
        {
            paintDatabaseElement.SetElementValue("VelocisName", paintDatabase.VelocisName);
            paintDatabaseElement.SetElementValue("ShotSize", paintDatabase.ShotSize);
            // Sort criteria are sent upper-cased.
            paintDatabaseElement.SetElementValue("SortCriteria", paintDatabase.SortCriteria.ToUpper());

            // The product line sent to an 803 engine is the last non-empty product option
            // selection, not the productLine argument.
            var productLineElement = CreateProductLine803(GetLastSelectedProduct(productOptionSelections));
            var canSizeElement = CreateCanSize(canSize, true);

            var baseElement = _formulatorHelper803.CreateBaseElement(baseSelection, availableBases);

            var optionElement = canSizeElement.Element("Option");
            if (optionElement == null)
            {
                throw new ApplicationException("Error building Formulation xml");
            }
            optionElement.Add(baseElement);

            var optionElementInner = productLineElement.Element("Option");
            if (optionElementInner == null)
            {
                throw new ApplicationException("Error building Formulation xml");
            }
            optionElementInner.Add(canSizeElement);

            paintDatabaseElement.Add(productLineElement);

            if (!illuminantSelection.AutoIlluminantSelect)
            {
                paintDatabaseElement.Add(CreateIlluminant(illuminantSelection, true));
            }
            return paintDatabaseElement;
        }

        /// <summary>
        /// Adds to a 703 PaintDatabase element, in order, the product line with its colorant file,
        /// a specified or auto base option, the illuminant when not auto-selected, and the can
        /// size, all as sibling elements.
        /// </summary>
        private static XElement Create703PaintDatabaseElement(XElement paintDatabaseElement, string colorantFile, IBaseSelection baseSelection,
            IIlluminantSelection illuminantSelection, ICanSize canSize, string productLine)
        {
            paintDatabaseElement.Add(CreateProductLine(productLine, colorantFile));

            if (!baseSelection.AutoBaseSelect)
            {
                paintDatabaseElement.Add(CreateSpecifiedBaseElement703(baseSelection));
            }
            else
            {
                paintDatabaseElement.Add(CreateAutoBaseElement703());
            }

            if (!illuminantSelection.AutoIlluminantSelect)
            {
                paintDatabaseElement.Add(CreateIlluminant(illuminantSelection, false));
            }

            paintDatabaseElement.Add(CreateCanSize(canSize, false));

            return paintDatabaseElement;
        }

        /// <summary>
        /// Writes the Name and PartNumber children and hands off to the 803 or 703 builder. The 703
        /// Name includes the part in brackets, so name "X" and part "P1" become "X (P1)"; 803 sends
        /// the bare name.
        /// </summary>
        private XElement CreatePaintDatabaseElement(IDatabase paintDatabase, string colorantFile, IBaseSelection baseSelection,
            IIlluminantSelection illuminantSelection, ICanSize canSize, string productLine, IList<string> productOptionSelections, IEnumerable<IBase> availableBases)
        {
            var paintDatabaseElement = new XElement("PaintDatabase");
            var database803 = paintDatabase as IDatabase803;

            if (database803 != null)
            {
                paintDatabaseElement.SetElementValue("Name", paintDatabase.Name);
                paintDatabaseElement.SetElementValue("PartNumber", paintDatabase.Part);
                return Create803PaintDatabaseElement(paintDatabaseElement, database803, baseSelection, illuminantSelection, canSize, productOptionSelections, availableBases);
            }
            string partNumber = paintDatabase.Part;
            paintDatabaseElement.SetElementValue("Name", string.Format("{0} ({1})", paintDatabase.Name, partNumber));
            paintDatabaseElement.SetElementValue("PartNumber", partNumber);
            return Create703PaintDatabaseElement(paintDatabaseElement, colorantFile, baseSelection, illuminantSelection, canSize, productLine);
        }

        /// <summary>
        /// Wraps each supported geometry's 16 reflectances of the mistinted sample in a
        /// CorrectionMistint element.
        /// </summary>
        private static XElement CreateMistintReflectancesElement(IReflectanceSet mistintReflectances)
        {
            var element = new XElement("CorrectionMistint");
            foreach (var g in SupportedGeometrys.Where(mistintReflectances.IsGeometrySupported))
            {
                element.Add(GetReflectanceElement(g, mistintReflectances.GetReflectances16(g)));
            }
            return element;
        }

        /// <summary>
        /// Same as the mistint element, for the target sample under CorrectionTarget.
        /// </summary>
        private static XElement CreateTargetReflectancesElement(IReflectanceSet targetReflectances)
        {
            var element = new XElement("CorrectionTarget");
            foreach (var g in SupportedGeometrys.Where(targetReflectances.IsGeometrySupported))
            {
                element.Add(GetReflectanceElement(g, targetReflectances.GetReflectances16(g)));
            }
            return element;
        }

        /// <summary>
        /// Builds a normal formulation request: PaintOptions holding Formulation with one
        /// ColorMatch, an Option3 element and the PaintDatabase element.
        /// </summary>
        private string ToFormulaXmlString(IReflectanceSet reflectances, IList<string> productOptionSelections,
            IDatabase paintDatabase, string colorantFile, IBaseSelection baseSelection,
            IIlluminantSelection illuminantSelection,
            ICanSize canSize, string productLine, IEnumerable<IBase> availableBases)

        {
            var xDocument = new XDocument();

            var paintOptionsElement = new XElement("PaintOptions");
            var formulationElement = new XElement("Formulation");
            var option3Element = new XElement("Option3");
            // Option3 holds the first product option selection, so an empty selection list throws
            // here, before any database element is built.
            option3Element.SetValue(productOptionSelections[0]);
            paintOptionsElement.Add(formulationElement);
            paintOptionsElement.Add(option3Element);

            var colorMatchElement = new XElement("ColorMatch");
            formulationElement.Add(colorMatchElement);
            foreach (var g in SupportedGeometrys.Where(reflectances.IsGeometrySupported))
            {
                colorMatchElement.Add(GetReflectanceElement(g, reflectances.GetReflectances16(g)));
            }

            var databaseElement = CreatePaintDatabaseElement(paintDatabase, colorantFile, baseSelection,
                illuminantSelection, canSize, productLine, productOptionSelections, availableBases);
            paintOptionsElement.Add(databaseElement);

            xDocument.Add(paintOptionsElement);

            return xDocument.ToString();
        }

        /// <summary>
        /// Can size menu option, always ID "5"; only its Name label differs between 803 ("Can
        /// Size") and 703 ("Can"). The Option carries the can's name, volume and number.
        /// </summary>
        private static XElement CreateCanSize(ICanSize canSize, bool is803)
        {
            var canSizeParentElement = new XElement("MenuOption");
            canSizeParentElement.SetAttributeValue("ID", "5");
            canSizeParentElement.SetElementValue("Name", is803 ? "Can Size" : "Can");

            var canSizeOptionElement = new XElement("Option");
            canSizeOptionElement.SetElementValue("value", canSize.Name);
            canSizeOptionElement.SetElementValue("Volume", canSize.Volume);
            canSizeOptionElement.SetElementValue("number", canSize.Number);
            canSizeParentElement.Add(canSizeOptionElement);

            return canSizeParentElement;
        }

        /// <summary>
        /// 803 product line menu option with ID "4": the label goes into Name and the product into
        /// the Option's value.
        /// </summary>
        private static XElement CreateProductLine803(string productLine)
        {
            var productLineParentElement = new XElement("MenuOption");
            productLineParentElement.SetAttributeValue("ID", "4");
            productLineParentElement.SetElementValue("Name", "Product Line");

            var productLineOptionElement = new XElement("Option");
            productLineOptionElement.SetElementValue("value", productLine);
            productLineParentElement.Add(productLineOptionElement);

            return productLineParentElement;
        }

        /// <summary>
        /// 703 product line menu option, also ID "4", but with the label written as a value child
        /// and the Option carrying the colorant file as well as the product line.
        /// </summary>
        private static XElement CreateProductLine(string productLine, string colorantFile)
        {
            var productLineParentElement = new XElement("MenuOption");
            productLineParentElement.SetAttributeValue("ID", "4");
            productLineParentElement.SetElementValue("value", "Product Line");

            var productLineOptionElement = new XElement("Option");
            productLineOptionElement.SetElementValue("File", colorantFile);
            productLineOptionElement.SetElementValue("value", productLine);

            productLineParentElement.Add(productLineOptionElement);
            return productLineParentElement;
        }

        /// <summary>
        /// Illuminant menu option with ID "7". The number is the 803 string form for 803 databases
        /// and the enum's integer for 703; value and AlternateValue both hold the enum's text.
        /// </summary>
        private static XElement CreateIlluminant(IIlluminantSelection illuminantSelection, bool is803)
        {
            var illuminantParentElement = new XElement("MenuOption");
            illuminantParentElement.SetAttributeValue("ID", "7");
            illuminantParentElement.SetElementValue("Name", "Illuminant");

            var illuminantOptionElement = new XElement("Option");
            if (is803)
            {
                illuminantOptionElement.SetElementValue("number", MelbezaIlluminant.To803String(illuminantSelection.Illuminant));
            }
            else
            {
                illuminantOptionElement.SetElementValue("number", (int) illuminantSelection.Illuminant);
            }
            illuminantOptionElement.SetElementValue("value", illuminantSelection.Illuminant);
            illuminantOptionElement.SetElementValue("AlternateValue", illuminantSelection.Illuminant);
            illuminantParentElement.Add(illuminantOptionElement);

            return illuminantParentElement;
        }

        /// <summary>
        /// Base menu option with ID "6" for a specific base; it rejects auto selection, which
        /// CreateAutoBaseElement703 covers. It carries no Name child.
        /// </summary>
        private static XElement CreateSpecifiedBaseElement703(IBaseSelection baseSelection)
        {
            if (baseSelection.AutoBaseSelect)
            {
                throw new ArgumentException("AutoBase select not supported");
            }
            
            var baseParentElement = new XElement("MenuOption");
            baseParentElement.SetAttributeValue("ID", "6");

            baseParentElement.Add(Create703BaseOptionElement(baseSelection));

            return baseParentElement;
        }

        /// <summary>
        /// Sends the selected base's number, name and display name as number, value and
        /// AlternateValue.
        /// </summary>
        private static XElement Create703BaseOptionElement(IBaseSelection baseSelection)
        {
            var baseOptionElement = new XElement("Option");
            baseOptionElement.SetElementValue("number", baseSelection.Base.BaseNumber);
            baseOptionElement.SetElementValue("value", baseSelection.Base.Name);
            baseOptionElement.SetElementValue("AlternateValue", baseSelection.Base.DisplayName);

            return baseOptionElement;
        }

        /// <summary>
        /// Base menu option with ID "6" and Name "Base" whose option asks the engine to choose the
        /// base, using the fixed text "Auto Base Select" for both value and AlternateValue.
        /// </summary>
        private static XElement CreateAutoBaseElement703()
        {
            var baseParentElement = new XElement("MenuOption");
            baseParentElement.SetAttributeValue("ID", "6");

            var menuElement2 = new XElement("Name") {Value = "Base"};
            baseParentElement.Add(menuElement2);

            var baseOptionElement = new XElement("Option");
            baseOptionElement.SetElementValue("value", "Auto Base Select");
            baseOptionElement.SetElementValue("AlternateValue", "Auto Base Select");
            baseParentElement.Add(baseOptionElement);

            return baseParentElement;
        }

        /// <summary>
        /// Turns 16 reflectance values into a Spectral element with one child per 20 nm step: index
        /// 0 becomes R400, index 1 R420, index 15 R700. Null or any other count throws.
        /// </summary>
        private static XElement GetReflectanceElement(EGeometry eGeometry, IList<double> reflectanceData)
        {
            if ( reflectanceData == null )
            {
                throw new ArgumentNullException("reflectanceData");
            }
            if ( reflectanceData.Count != 16 )
            {
                throw new ArgumentException("Expected 16 reflectance");
            }
            var spectral = new XElement("Spectral");
            spectral.SetAttributeValue("Type", GetReflectanceTypeFor(eGeometry));
            // Only GeometrySphereIncluded data carries the InstrumentType attribute; the other geometries send the
            // Type attribute alone.
            if ( eGeometry == EGeometry.GeometrySphereIncluded )
            {
                spectral.SetAttributeValue("InstrumentType", "CFS58");
            }

            for (int i = 0; i < reflectanceData.Count; i++)
            {
                var element = new XElement(string.Format("R{0}", 400 + (20*i)), reflectanceData[i]);
                spectral.Add(element);
            }
            return spectral;
        }

        /// <summary>
        /// Maps each geometry to the Type text the engine expects; any geometry not listed throws
        /// NotImplementedException.
        /// </summary>
        private static string GetReflectanceTypeFor(EGeometry geometry)
        {
            switch (geometry)
            {
                case EGeometry.Geometry045:
                {
                    return "Reflectance";
                }
                case EGeometry.GeometrySphereColorgen:
                {
                    return "Colorgen Included";
                }
                case EGeometry.GeometrySphereColorgenExcluded:
                {
                    return "Colorgen Excluded";
                }
                case EGeometry.GeometrySphereIncluded:
                {
                    return "XRite Included";
                }
                case EGeometry.GeometrySphereExcluded:
                {
                    return "XRite Excluded";
                }
                // GeometryDataColor has a type name but is not in SupportedGeometrys, so requests never
                // include it.
                case EGeometry.GeometryDataColor:
                {
                    return "DataColor";
                }
                default:
                {
                    throw new NotImplementedException("Unknown EGeometry");
                }
            }
        }

        /// <summary>
        /// Returns the delimiters cached for this database and throws when no reply for it has
        /// carried delimiters yet; it never triggers a formulation itself.
        /// </summary>
        public virtual IDelimiters GetDelimitersForPaintDatabase(IDatabase paintDatabase)
        {
            if (_delimitersForPaintDatabases.ContainsKey(paintDatabase))
            {
                return _delimitersForPaintDatabases[paintDatabase];
            }
            throw new ApplicationException(string.Format("Delimiters are not available for the database [{0}].  You must first formulate using this database in order to access the delimiters.", paintDatabase));
        }

        /// <summary>
        /// The error message fields are filled from the resource strings in the public constructor
        /// and returned by GetLocalizedErrorMessage or thrown directly.
        /// </summary>
        private readonly string _errorMsgNoAvailableBases;
        private readonly string _errorMsgFormulaCannotBeGenerated;
        private readonly string _errorMsgFormulaWillNotFitInCan;
        private readonly string _errorMsgCheckColorantsOutofStock;
        private readonly string _errorMsgColorsTooCloseForCorrection;
        private readonly string _errorMsgDatabaseCouldntBeOpened;
        private readonly string _errorMsgPaintDatabaseAndInstrumentDontMatch;
        #endregion

        public static void CleanupFMEngine()
        {
        }
    }
}
