/*
 * Checks, without opening WPF, that every data binding in the program's XAML views names public
 * properties on the view models the Contexts table says each view receives. The test finds the
 * checkout, gathers the Dalmelor views and the listed SoldaTix views, and hands each to a
 * ViewReader, which finds every binding in attribute or element form, works out the DataContext
 * types at that spot (the view's own, a named element's, or a list's item type) and walks the path
 * through them. Each problem is one line in a sorted set; lines in Allowed are dropped and any
 * that remain fail the test, all listed in its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Dalmelor;
using SoldaTix.BusyIndicator;
using Xunit;

namespace Enterprise.Tests.Dalmelor.Views
{
    /// <summary>
    /// Every {Binding} path of the 006 views (and of the 013 views that 006 shows) names a public
    /// property of the view model that the program gives that view: ApplicationLoader.SetDataContexts,
    /// the launchers and the code-behind. WPF cannot open here, so the XAML is read as text.
    /// </summary>
    public class ViewBindingTests
    {
        /// <summary>
        /// View (path under the part's src/, without .xaml) = the view model types that become its
        /// DataContext; a view shown with several has each. "View#Element" = the DataContext that
        /// the program sets on that named element (and so on all inside it). Nothing after "=":
        /// no DataContext.
        /// </summary>
        private static readonly string[] Contexts =
        {
            "MainWindow = NavigationViewModel",
            "MainWindow#BusyUserControl = BusyIndicatorViewModel",
            "MainWindow#FormulaView = FormulaViewModel",
            "MainWindow#CustomerView = CustomerFilesViewModel",
            "MainWindow#HomeMenuView = HomeMenuViewModel",
            "MainWindow#FlyInMenusView = FlyinMenusViewModel",
            "MainWindow#ExpertMenuActionView = MenuActionsViewModel",
            "MainWindow#ExpertView = ExpertViewModel",
            "MainWindow#NoviceView = NoviceViewModel",
            "MainWindow#ColorHarmonyView = NoviceColorHarmonyViewModel",
            "MainWindow#HousekeepingView = HousekeepingViewModel",
            "HomeMenuView = HomeMenuViewModel",
            "FlyinMenus/FlyInMenusView = FlyinMenusViewModel",
            "Novice/NoviceView = NoviceViewModel",
            "Novice/NoviceView#CustomerFilesView = CustomerFilesViewModel",
            "Novice/NoviceView#LookupColorView = LookupColorViewModel",
            "Novice/NoviceView#MeasureColorView = MeasureColorViewModel",
            "Novice/NoviceView#PaletteSearchView = PaletteSearchViewModel",
            "Novice/NoviceView#CorrectionView = CorrectionViewModel",
            "Novice/NoviceView#ManualEntryView = ManualEntryViewModel",
            "Novice/ChoicesView = LookupColorViewModel, MeasureColorViewModel, PaletteSearchViewModel, CorrectionViewModel, ManualEntryViewModel, NoviceColorHarmonyViewModel",
            "Novice/OptionsView = LookupColorViewModel, MeasureColorViewModel, PaletteSearchViewModel, CorrectionViewModel, ManualEntryViewModel, NoviceColorHarmonyViewModel",
            "Novice/SearchColorView = LookupColorViewModel, PaletteSearchViewModel, HarmonySearchColorViewModel",
            "LookupColor/LookupColorView = LookupColorViewModel",
            "MeasureColor/MeasureColorView = MeasureColorViewModel",
            "MeasureColor/MeasureColorView#MeasurementView = MeasurementViewModel",
            "PaletteSearch/PaletteView = PaletteSearchViewModel",
            "PaletteSearch/PaletteView#MeasurementView = MeasurementViewModel",
            "Correction/CorrectionView = CorrectionViewModel",
            "Correction/CorrectionView#MeasurementView = MeasurementViewModel",
            "Correction/Formula/MeasureMistintWindow = MeasureMistintBusyViewModel",
            "Correction/Formula/MeasureMistintWindow#MeasurementView = MeasurementViewModel",
            "Measurement/MeasurementView = MeasurementViewModel",
            "Measurement/RetrieveSampleView = MeasurementViewModel",
            "ManualEntry/ManualEntryView = ManualEntryViewModel",
            "ManualEntry/ManualEntryView#FormulaEditorControl = FormulaEditorControlViewModel",
            "ManualEntry/CustomItemsView = ManualEntryViewModel",
            "ManualEntry/FormulaEditorControl = FormulaEditorControlViewModel",
            "ManualEntry/EditFormulaControl = FormulaEditorControlViewModel, ExpertEditColorantsViewModel",
            "ManualEntry/FormulaEditorWindow = FormulaEditorWindowViewModel",
            "ManualEntry/FormulaEditorWindow#FormulaEditorControl = FormulaEditorControlViewModel",
            "ManualEntry/ColorantSetChooserWindow = ColorantSetChooserWindowViewModel",
            "ManualEntry/ColorCombo =",
            "ColorHarmony/NoviceColorHarmonyView = NoviceColorHarmonyViewModel",
            "ColorHarmony/NoviceColorHarmonyView#MeasureColorView = MeasurementViewModel",
            "ColorHarmony/NoviceColorHarmonyView#LookupColorView = HarmonySearchColorViewModel",
            "ColorHarmony/NoviceColorHarmonyView#HarmonyView = ColorHarmonyViewModel",
            "ColorHarmony/ColorHarmonyView = ColorHarmonyViewModel",
            "ColorHarmony/ColorHarmonyWindow =",
            "ColorHarmony/ColorHarmonyWindow#ColorHarmonyView = ColorHarmonyViewModel",
            "ColorHarmony/ColorHarmonyWindow#BusyIndicatorControl = BusyIndicatorViewModel",
            "ColorHarmony/FullColorHarmonyWindow =",
            "ColorHarmony/FullColorHarmonyWindow#ColorHarmonyView = NoviceColorHarmonyViewModel",
            "ColorHarmony/FullColorHarmonyWindow#BusyIndicatorControl = BusyIndicatorViewModel",
            "Formula/formulaview = FormulaViewModel",
            "Formula/formulaview#tintPaintButton = DispenseViewModel",
            "Formula/CustomCanSizeChooser = CustomCansizeChooserViewModel",
            "FormulaResults/FormulaResultsView = FormulaResultsViewModel",
            "CustomerFiles/CustomerFilesView = CustomerFilesViewModel",
            "CustomerFiles/SearchCustomerFilesView = CustomerFilesViewModel, SaveFormulaToCustomerFileViewModel",
            "CustomerFiles/ModifyCustomerView = CustomerFilesViewModel",
            "CustomerFiles/CustomerFilesCorrection/CustomerFilesCorrectionView = CustomerFilesCorrectionViewModel",
            "CustomerFiles/CustomerFilesCorrection/CustomerFilesCorrectionView#MeasurementView = MeasurementViewModel",
            "Expert/ExpertView = ExpertViewModel",
            "Expert/ExpertView#CustomerFilesView = CustomerFilesViewModel",
            "Expert/ExpertView#FormulaResultsView = FormulaResultsViewModel",
            "Expert/ExpertView#ExpertMeasurementView = ExpertMeasurementViewModel",
            "Expert/ExpertView#RetrieveSamplesView = ExpertRetrieveSamplesViewModel",
            "Expert/MenuActions/ExpertMenuView = MenuActionsViewModel",
            "Expert/Measurement/ExpertMeasurementView = ExpertMeasurementViewModel",
            "Expert/Measurement/ExpertRetrieveSamplesView = ExpertRetrieveSamplesViewModel",
            "Expert/Measurement/PortableSamplesListWindow =",
            "Expert/Measurement/PortableSamplesListWindow#MainGrid = PortableSamplesViewModel",
            "Expert/Measurement/PortableSamplesListWindow#BusyIndicatorControl = PortableSamplesBusyIndicator",
            "Expert/Measurement/Averaging/MeasurementAveragingWindow =",
            "Expert/Measurement/Averaging/MeasurementAveragingWindow#MeasurementView = MeasurementViewModel",
            "Expert/Measurement/Averaging/MeasurementAveragingWindow#BusyUserControl = ExpertMeasurementAveragingBusyViewModel",
            "Expert/Correction/ExpertCorrectionView =",
            "Expert/Correction/ExpertCorrectionView#TheView = ExpertCorrectionViewModel",
            "Expert/Correction/ExpertCorrectionView#MeasureView = MeasurementViewModel",
            "Expert/Correction/ExpertCorrectionView#BusyIndicatorControl = BusyIndicatorViewModel",
            "Expert/Correction/CorrectionMeasurementView = MeasurementViewModel",
            "Expert/ManualEntry/ManualEntryExpertView = ManualEntryExpertViewModel",
            "Expert/ManualEntry/ManualEntryExpertView#editFormulaControl1 = ExpertEditColorantsViewModel",
            "Expert/ManualEntry/ManualEntryExpertView#dispenseButton = DispenseViewModel",
            "Expert/ManualEntry/ManualEntryExpertView#SearchCustomerFilesView = SaveFormulaToCustomerFileViewModel",
            "Tinter/TinterSelection/TinterSelectionView = TinterSelectionViewModel",
            "Tinter/BaseBarcodeScan/BaseBarcodeScanView = BaseBarcodeScanViewModel",
            "Capsure/CapsureView = CapsureViewModel",
            "Capsure/AudioPlayer = CapsureViewModel",
            "PaintTips/PaintTipsView = PaintTipsViewModel",
            "Activation/LicenseStatusView = LicenseStatusViewModel",
            "LabelPrinter/LabelPrinterView = LabelPrinterViewModel, HarmonyLabelPrinterViewModel",
            "LabelPrinter/NumericUpDown = LabelPrinterViewModel, HarmonyLabelPrinterViewModel",
            "Housekeeping/HousekeepingView = HousekeepingViewModel",
            "Housekeeping/HousekeepingView#SetupOptionsView = SetupOptionsViewModel",
            "Housekeeping/HousekeepingView#WorkingOptionsView = WorkingOptionsViewModel",
            "Housekeeping/HousekeepingView#InstrumentView = InstrumentViewModel",
            "Housekeeping/HousekeepingView#DispenserSetupView = DispenserSetupViewModel",
            "Housekeeping/HousekeepingView#PrinterSetupView = PrinterSetupViewModel",
            "Housekeeping/HousekeepingView#ColorMatchSetupView = ColorMatchSetupViewModel",
            "Housekeeping/HousekeepingView#ColorHarmonySetupView = ColorHarmonySetupViewModel",
            "Housekeeping/HousekeepingView#BarcodesSetupView = BarCodesSetupViewModel",
            "Housekeeping/HousekeepingView#FormulaCostView = FormulaCostViewModel",
            "Housekeeping/HousekeepingView#CustomerFilesMaintenanceView = CustomerFilesMaintenanceViewModel",
            "Housekeeping/HousekeepingView#BackupRestoreView = BackupRestoreViewModel",
            "Housekeeping/HousekeepingView#ImportExportView = ImportExportViewModel",
            "Housekeeping/HousekeepingView#CustomerFilesOptionsView = CustomerFilesOptionsViewModel",
            "Housekeeping/HousekeepingView#AboutWombatView = AboutWombatViewModel",
            "Housekeeping/HousekeepingView#UpdateConfigurationView = UpdatesConfigurationViewModel",
            "Housekeeping/HousekeepingView#ColorCollectionSetupView = ColorCollectionSetupViewModel",
            "Housekeeping/SetupOptions/SetupOptionsView = SetupOptionsViewModel",
            "Housekeeping/WorkingOptions/WorkingOptionsView = WorkingOptionsViewModel",
            "Housekeeping/Instruments/InstrumentView = InstrumentViewModel",
            "Housekeeping/DispenserSetupView = DispenserSetupViewModel",
            "Housekeeping/Printer/PrinterSetupView = PrinterSetupViewModel",
            "Housekeeping/ColorMatchSetupView = ColorMatchSetupViewModel",
            "Housekeeping/ColorHarmony/ColorHarmonySetupView = ColorHarmonySetupViewModel",
            "Housekeeping/BarCodes/BarCodesSetupView = BarCodesSetupViewModel",
            "Housekeeping/FormulaCost/FormulaCostView = FormulaCostViewModel",
            "Housekeeping/CustomerFiles/CustomerFilesMaintenanceView = CustomerFilesMaintenanceViewModel",
            "Housekeeping/CustomerFiles/BackupRestoreView = BackupRestoreViewModel",
            "Housekeeping/CustomerFiles/ImportExportView = ImportExportViewModel",
            "Housekeeping/CustomerFiles/CustomerFilesOptionsView = CustomerFilesOptionsViewModel",
            "Housekeeping/About/AboutWombatView = AboutWombatViewModel",
            "Housekeeping/About/AboutWombatViewPanel = AboutWombatViewModel",
            "Housekeeping/About/AboutWombatViewPanel#InstalledOptionsView = InstalledOptionsViewModel",
            "Housekeeping/About/InstalledOptions/InstalledOptionsView = InstalledOptionsViewModel",
            "Housekeeping/Configuration/UpdateConfigurationView = UpdatesConfigurationViewModel",
            "Housekeeping/ColorCollectionSetupView = ColorCollectionSetupViewModel",
            "Housekeeping/Dispenser/ColorantSetCombo = ManualEntryExpertViewModel, ItaltintoCanisterSetupViewModel, FormulaCostViewModel, ColorantSetChooserWindowViewModel",
            "Housekeeping/Dispenser/ItaltintoCanisterSetupView = ItaltintoCanisterSetupViewModel",
            "Housekeeping/Dispenser/DispenserMaintenanceView = DispenserMaintenanceViewModel",
            "Housekeeping/Instruments/CalibrateInstrumentView = CalibrateInstrumentViewModel",
            "Housekeeping/Instruments/MeasureXYZLab/MeasureXYZLabView =",
            "Housekeeping/Instruments/MeasureXYZLab/MeasureXYZLabView#BusyIndicator = BusyIndicatorViewModel",
            "Housekeeping/Instruments/MeasureXYZLab/MeasureXYZLabView#InstrumentCalibrateGrid = MeasureXYZLabViewModel",
            "Housekeeping/Instruments/Diagnostics/InstrumentDiagnostics = InstrumentDiagnosticsViewModel",
            "Housekeeping/ImportMessageBox = ImportMessageBoxViewModel",
            "Housekeeping/LoginWindowView = LoginWindowViewModel",
            // SoldaTix views that 006 shows.
            "BusyIndicator/BusyUserControl = BusyIndicatorViewModel, MeasureMistintBusyViewModel, PortableSamplesBusyIndicator, ExpertMeasurementAveragingBusyViewModel, CustomerFilesCorrectionViewModel",
            "DynamicSplashScreen/SplashScreenProgress = MessageListener",
            "MessageDialogs/MessageBoxWithButtons =",
        };

        /// <summary>
        /// "View: path" of the bindings that no view model offers under any name (README, "What
        /// does not run under Mono").
        /// </summary>
        private static readonly string[] Allowed =
        {
            "Novice/OptionsView: SelectedCategory",
            "Novice/OptionsView: ApplyChangesCommand",
            "Novice/OptionsView: SaveOptionsCommand",
            "Novice/OptionsView: ResetOptionsCommand",
            "Novice/OptionsView: SearchIcon",
            "Novice/OptionsView: SaveIcon",
            "Novice/OptionsView: CancelIcon",
            "Novice/SearchColorView: SearchResultList",
            "Novice/SearchColorView: ResultsSearchIcon",
            "Novice/SearchColorView: ResultsSearch",
            "Novice/SearchColorView: SearchIcon",
            "Novice/SearchColorView: HelpIcon",
            "Housekeeping/Instruments/MeasureXYZLab/MeasureXYZLabView: IsUserDirect",
            "BusyIndicator/BusyUserControl: CancelCommand",
            "BusyIndicator/BusyUserControl: IsCancelable",
        };

        /// <summary>
        /// The XAML language namespace, used to read x:Name and x:Key attributes.
        /// </summary>
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>Elements inside which the DataContext is an item of a list.</summary>
        private static readonly Regex ItemScope = new Regex("^(DataTemplate|HierarchicalDataTemplate|GridView)$");

        /// <summary>WPF's assemblies: stand-ins under Mono, so their types' members are not looked at.</summary>
        private static readonly string[] Wpf = { "PresentationCore", "PresentationFramework", "WindowsBase", "System.Xaml" };

        [Fact]
        public void EveryBindingPathNamesAPropertyOfTheViewModelTheProgramGivesItsView()
        {
            // Types are looked up by simple name across the program's assembly and SoldaTix's,
            // since the table gives names without namespaces.
            var types = new[] { typeof(ApplicationLoader).Assembly, typeof(BusyIndicatorViewModel).Assembly }.SelectMany(Types).ToLookup(t => t.Name);
            // Each entry splits at its '=': the left side is the key, the right a comma list whose
            // empty entries are dropped, so "ManualEntry/ColorCombo =" maps to an empty array. A
            // name matching no type or more than one throws ArgumentException, and a key given
            // twice makes ToDictionary throw, both before any XAML is read.
            var contexts = Contexts.Select(c => c.Split('=')).ToDictionary(c => c[0].Trim(), c => c[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => types[n.Trim()].Count() == 1 ? types[n.Trim()].Single() : throw new ArgumentException("no single type named " + n)).ToArray());
            var root = Checkout();
            // All Dalmelor views except App.xaml and AppResources.xaml, plus a SoldaTix/src file
            // for each table key where one exists; keys with '#' never name a file.
            var views = Directory.GetFiles(Path.Combine(root, "Dalmelor", "src"), "*.xaml", SearchOption.AllDirectories)
                .Where(f => !new[] { "App.xaml", "AppResources.xaml" }.Contains(Path.GetFileName(f)))
                .Concat(contexts.Keys.Select(k => Path.Combine(root, "SoldaTix", "src", k + ".xaml")).Where(File.Exists));

            // Starts with a "no such view" line for every view key (named-element keys left out);
            // each file found removes its own, so what remains names table entries with no file.
            var missing = new SortedSet<string>(contexts.Keys.Where(k => !k.Contains("#")).Select(k => k + ": no such view"));
            foreach (var file in views)
            {
                // Turns a file path into a table key: backslashes become slashes, and everything
                // up to Dalmelor/src/ or SoldaTix/src/ and the .xaml ending are cut, so
                // .../Dalmelor/src/Novice/NoviceView.xaml gives Novice/NoviceView. Matching is
                // case-sensitive, so a key must keep the file name's casing.
                var view = Regex.Replace(file.Replace('\\', '/'), @"^.*/(Dalmelor|SoldaTix)/src/|\.xaml$", "");
                // A file with no table entry is reported and not read, since there are no
                // DataContext types to check it against.
                if (!missing.Remove(view + ": no such view"))
                {
                    missing.Add(view + ": not in the table of view models");
                    continue;
                }
                // The reader adds its problems to the same set.
                new ViewReader(view, XDocument.Load(file), contexts, missing).Check();
            }
            // Allowed lines are removed last, after every view has been read.
            missing.ExceptWith(Allowed);

            // The message lists every problem, one per line, in sorted order.
            Assert.True(missing.Count == 0, string.Join(Environment.NewLine, missing));
        }

        /// <summary>
        /// Returns every type that loads; when some do not, GetTypes throws
        /// ReflectionTypeLoadException, whose Types array holds null in their places, and those are
        /// skipped.
        /// </summary>
        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static string Checkout()
        {
            // Climbs from the test's base folder through each parent until one holds Dalmelor/src;
            // that folder is the root for both the Dalmelor and the SoldaTix paths.
            for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
            {
                if (Directory.Exists(Path.Combine(folder.FullName, "Dalmelor", "src")))
                {
                    return folder.FullName;
                }
            }
            throw new DirectoryNotFoundException("Dalmelor/src not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>One view's XAML: each binding's path resolved on the DataContext types where it sits.</summary>
        private sealed class ViewReader
        {
            private readonly string _view;
            private readonly XDocument _xaml;
            private readonly Dictionary<string, Type[]> _contexts;
            /// <summary>
            /// Shared with the test and the other readers; a set, so the same problem found twice
            /// is one line.
            /// </summary>
            private readonly ISet<string> _missing;

            public ViewReader(string view, XDocument xaml, Dictionary<string, Type[]> contexts, ISet<string> missing)
            {
                _view = view;
                _xaml = xaml;
                _contexts = contexts;
                _missing = missing;
            }

            /// <summary>
            /// Three passes over one view: every named-element key for the view must match an
            /// x:Name or Name in it; then every element's attributes are searched for markup
            /// bindings and element-form Binding nodes are checked against their parent; and each
            /// DisplayMemberPath is resolved on the item types of that element's own ItemsSource.
            /// </summary>
            public void Check()
            {
                foreach (var named in _contexts.Keys.Where(k => k.StartsWith(_view + "#")))
                {
                    // Substring drops the view name and the '#', leaving the element name.
                    if (Named(named.Substring(_view.Length + 1)) == null)
                    {
                        _missing.Add(named + ": no such element");
                    }
                }
                foreach (var element in _xaml.Root.DescendantsAndSelf())
                {
                    foreach (var attribute in element.Attributes())
                    {
                        foreach (var binding in Bindings(attribute.Value))
                        {
                            Check(element, binding);
                        }
                    }
                    if (element.Name.LocalName == "Binding")
                    {
                        // Element form: the Binding's attributes become its settings, so only a
                        // Path written as an attribute is checked, and the DataContext is taken
                        // where the parent element sits.
                        Check(element.Parent, element.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value));
                    }
                    if (element.Attribute("DisplayMemberPath") != null)
                    {
                        // Null when the items' type is not plainly known, and then the member path
                        // is not checked.
                        var items = ItemTypes(element);
                        if (items != null)
                        {
                            Resolve(element.Attribute("DisplayMemberPath").Value, items);
                        }
                    }
                }
            }

            /// <summary>
            /// The source settings decide which types the path is read on: with none, the
            /// DataContext types where the element sits; with ElementName or a UserControl or
            /// Window ancestor, the view's DataContext reached through DataContext.; anything else
            /// is not checked.
            /// </summary>
            private void Check(XElement element, Dictionary<string, string> binding)
            {
                binding.TryGetValue("Path", out var path);
                // Nothing to check: no path, the whole DataContext ("."), or a path starting with
                // an attached property in parentheses.
                if (string.IsNullOrEmpty(path) || path == "." || path.StartsWith("("))
                {
                    return;
                }
                Type[] types;
                // In the condition below && binds before ||, so it skips any path not through
                // DataContext., any Source binding, and a RelativeSource whose AncestorType is not
                // UserControl or Window, written with or without {x:Type }. An ElementName binding
                // with a DataContext. path goes on.
                if (binding.ContainsKey("ElementName") || binding.ContainsKey("RelativeSource") || binding.ContainsKey("Source"))
                {
                    // Only a view's own DataContext reached through a named element or its root.
                    if (!path.StartsWith("DataContext.") || binding.ContainsKey("Source")
                        || binding.TryGetValue("RelativeSource", out var relative) && !Regex.IsMatch(relative, @"AncestorType=(\{x:Type )?(UserControl|Window)\b"))
                    {
                        return;
                    }
                    path = path.Substring("DataContext.".Length);
                    // ElementName reads the DataContext where the named element sits (if the name
                    // is not found, TypesAt of null falls back to the view's own types); a
                    // UserControl or Window ancestor is taken to be the view's root.
                    types = binding.TryGetValue("ElementName", out var name) ? TypesAt(Named(name)) : _contexts[_view];
                }
                else
                {
                    types = TypesAt(element);
                }
                // Null means a template's item type could not be worked out, so the path is left
                // unchecked rather than reported.
                if (types != null)
                {
                    Resolve(path, types);
                }
            }

            /// <summary>
            /// The path on each type (none: the element has no DataContext), segment by segment as far as
            /// the segments' types are the project's.
            /// </summary>
            private void Resolve(string path, Type[] types)
            {
                // A view with no DataContext, or a path that some listed type lacks, adds one line
                // in the "View: Path" form the Allowed list uses, such as "Novice/OptionsView:
                // SaveIcon".
                if (types.Length == 0 || !Resolve(path, types, out _))
                {
                    _missing.Add(_view + ": " + path);
                }
            }

            /// <summary>
            /// Walks the path on each type separately, after cutting indexers, so "Items[0].Name"
            /// becomes Items.Name. A walk stops without failing on object or a WPF type, whose
            /// members are not examined. all turns false once any segment is missing on any one
            /// type, so a view shown with several view models needs the path on every one; found
            /// holds the end types of the walks that reached the last segment.
            /// </summary>
            private static bool Resolve(string path, Type[] types, out Type[] found)
            {
                var all = true;
                var ends = new List<Type>();
                foreach (var type in types)
                {
                    var t = type;
                    foreach (var segment in Regex.Replace(path, @"\[[^\]]*\]", "").Split('.'))
                    {
                        // Stops before looking at t's members, so the rest of the path under such
                        // a property is not checked.
                        if (t == typeof(object) || Wpf.Contains(t.Assembly.GetName().Name))
                        {
                            t = null;
                            break;
                        }
                        // Properties declared on the type or any interface it has, matched by
                        // exact name; interfaces are added because GetProperties on an interface
                        // type does not list the members of the interfaces it extends.
                        var property = new[] { t }.Concat(t.GetInterfaces())
                            .SelectMany(i => i.GetProperties(BindingFlags.Public | BindingFlags.Instance)).FirstOrDefault(p => p.Name == segment);
                        all &= property != null;
                        // A property whose type cannot be loaded counts as found but ends the walk
                        // with no end type.
                        t = property == null ? null : TypeOf(property);
                        if (t == null)
                        {
                            break;
                        }
                    }
                    // Only walks that reach the last segment with a known type give an end type;
                    // ItemTypes uses these as the collection types.
                    if (t != null)
                    {
                        ends.Add(t);
                    }
                }
                found = ends.ToArray();
                return all;
            }

            /// <summary>The property's type, or null where it is a WPF type that the stand-ins lack.</summary>
            private static Type TypeOf(PropertyInfo property)
            {
                try
                {
                    return property.PropertyType;
                }
                catch (TypeLoadException)
                {
                    return null;
                }
            }

            /// <summary>
            /// The DataContext types where the element sits: the nearest element the program gives its
            /// own, or the item type of the nearest item template (null when it is not plainly known).
            /// </summary>
            private Type[] TypesAt(XElement element)
            {
                // Walks up from the element itself. An item template, or the direct child of an
                // ...ItemContainerStyle property element, switches to the item types of the list
                // that shows it, ahead of any name on that same element; otherwise the nearest
                // element named in the table for this view wins, and with neither the view's own
                // types are used.
                for (var e = element; e != null; e = e.Parent)
                {
                    if (ItemScope.IsMatch(e.Name.LocalName) || e.Parent != null && e.Parent.Name.LocalName.EndsWith(".ItemContainerStyle"))
                    {
                        return ItemTypes(Owner(e));
                    }
                    // Both x:Name and a plain Name attribute count.
                    var name = (string)e.Attribute(Xaml + "Name") ?? (string)e.Attribute("Name");
                    if (name != null && _contexts.TryGetValue(_view + "#" + name, out var types))
                    {
                        return types;
                    }
                }
                return _contexts[_view];
            }

            /// <summary>The element whose items a template shows: its ...ItemTemplate/ListView.View owner, or the user of its key.</summary>
            private XElement Owner(XElement template)
            {
                // Property-element form: the template sits in, for example, ListView.View or
                // ListBox.ItemTemplate, and the owner is the grandparent, the ListView or ListBox
                // itself.
                if (Regex.IsMatch(template.Parent.Name.LocalName, @"\.(ItemTemplate|View|ItemContainerStyle)$"))
                {
                    return template.Parent.Parent;
                }
                // Resource form: the first element whose ItemTemplate is a StaticResource or
                // DynamicResource of the key, with or without ResourceKey=; an unkeyed template or
                // a key used nowhere gives null.
                var key = (string)template.Attribute(Xaml + "Key");
                return key == null ? null : _xaml.Descendants().FirstOrDefault(e =>
                    Regex.IsMatch((string)e.Attribute("ItemTemplate") ?? "", @"^\{(Static|Dynamic)Resource (ResourceKey=)?" + Regex.Escape(key) + @"\}$"));
            }

            /// <summary>The element types of the collections that an element's ItemsSource binding names.</summary>
            private Type[] ItemTypes(XElement owner)
            {
                // Only the first binding in ItemsSource is used, and only when it has a path and
                // reads the DataContext; sources through ElementName, RelativeSource or Source
                // give null.
                var source = owner == null ? null : Bindings((string)owner.Attribute("ItemsSource") ?? "").FirstOrDefault();
                if (source == null || !source.TryGetValue("Path", out var path) || source.Keys.Any(k => k == "ElementName" || k == "RelativeSource" || k == "Source"))
                {
                    return null;
                }
                // The owner's own DataContext, which for a list inside another template comes from
                // the outer list's items.
                var types = TypesAt(owner);
                if (types == null)
                {
                    return null;
                }
                // The bool result is not used: the ItemsSource attribute's binding is checked and
                // reported where its element is read, so only the end types matter here.
                Resolve(path, types, out var collections);
                // Each collection type's element type from IEnumerable<T>, looked for on the type
                // itself first and then on its interfaces: an ObservableCollection<Foo> property
                // gives Foo. Non-generic collections give nothing, and the same element type from
                // several view models is kept once.
                var items = collections
                    .Select(t => new[] { t }.Concat(t.GetInterfaces()).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)))
                    .Where(e => e != null).Select(e => e.GetGenericArguments()[0]).Distinct().ToArray();
                // No element type known gives null, so bindings inside the template are skipped.
                return items.Length == 0 ? null : items;
            }

            private XElement Named(string name)
            {
                // The first element whose x:Name or Name equals the name, or null.
                return _xaml.Descendants().FirstOrDefault(e => (string)e.Attribute(Xaml + "Name") == name || (string)e.Attribute("Name") == name);
            }

            /// <summary>The {Binding ...} markup in an attribute value, as its settings ("Path" for the unnamed first).</summary>
            private static IEnumerable<Dictionary<string, string>> Bindings(string value)
            {
                // Reads each {Binding in the value by hand rather than as XAML: characters gather
                // into a part until a comma at brace depth 0, or the brace that closes the
                // binding, where depth drops below 0. A part splits at its first '=' into key and
                // value; a part with no '=' is the positional path, stored as Path. Example:
                // {Binding Items, RelativeSource={RelativeSource AncestorType=Window}} gives Path
                // = Items and RelativeSource = {RelativeSource AncestorType=Window}, the nested
                // braces kept whole.
                foreach (Match match in Regex.Matches(value, @"\{Binding\b"))
                {
                    var settings = new Dictionary<string, string>();
                    var depth = 0;
                    var part = "";
                    for (var i = match.Index + match.Length; i < value.Length && depth >= 0; i++)
                    {
                        var c = value[i];
                        depth += c == '{' ? 1 : c == '}' ? -1 : 0;
                        // A comma inside nested braces belongs to a value, not the binding,
                        // because depth is above 0 there.
                        if (depth < 0 || depth == 0 && c == ',')
                        {
                            var pair = part.Split(new[] { '=' }, 2);
                            // An empty part is dropped, so {Binding} yields no Path and Check
                            // skips it.
                            if (pair[0].Trim().Length > 0)
                            {
                                // A later setting with the same key overwrites an earlier one.
                                settings[pair.Length == 1 ? "Path" : pair[0].Trim()] = pair[pair.Length - 1].Trim();
                            }
                            part = "";
                        }
                        else
                        {
                            part += c;
                        }
                    }
                    yield return settings;
                }
            }
        }
    }
}
