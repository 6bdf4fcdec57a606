/*
 * Drives the customer files screen end to end through its view model and model, checking each
 * result both on the screen and by reading rows back through the customer files DAO. Every test
 * gets its own Screens set from the shared fixture and disposes it afterwards, and each test names
 * its customers with random names so that tests sharing the database do not find each other's
 * rows. Most tests first look up a stock formula on the formula screen and save it to a new
 * customer with SaveShownFormulaToNewCustomer. That leaves the screen on a customer with one
 * formula, which the copy, delete, edit, rematch and correction steps then act on. Prompts and
 * errors are read from the Shower recorder, and its Answer is set beforehand to choose the reply
 * to a confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmelor;
using Dalmelor.Correction.Formula;
using Dalmelor.CustomerFiles.CustomerFilesCorrection;
using Dalmelor.LookupColor;
using Dalmelor.MeasureColor;
using Dalmelor.Measurement;
using Dalmelor.Navigation;
using Dalmelor.PaletteSearch;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.MessageBox;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor.CustomerFiles
{
    /// <summary>
    /// The customer files screen (CustomerFilesViewModel on CustomerFilesModel) on the CUSTOMER
    /// database of the SQL Server stand-in.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class CustomerFilesTests : IDisposable
    {
        /// <summary>
        /// Built from the shared fixture in the constructor and disposed in Dispose; xUnit creates
        /// a new instance of the class for every test, so no screen state carries over from one
        /// test to the next.
        /// </summary>
        private readonly Screens _screens;

        public CustomerFilesTests(DalmelorFixture fixture)
        {
            _screens = new Screens(fixture);
        }

        public void Dispose() => _screens.Dispose();

        /// <summary>
        /// "Cust" followed by the first eight hex digits of a new Guid (the "N" format has no
        /// hyphens), which gives 12 characters such as "Cust3f9a01bc"; the tests also search on its
        /// first 6 or 10 characters.
        /// </summary>
        private static string NewName() => "Cust" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void SavesAFormulaToANewCustomerThenFindsAndModifiesTheCustomer()
        {
            var vm = _screens.ViewModel;
            var lastName = NewName();
            _screens.LookUpFormula("Sand");

            // The formula screen's Save: the customer files open to choose the customer, here a new one.
            _screens.Helper.OnSaveFormula(EViewModelHelperSource.Expert);
            // Only a last name and a phone number are typed, so the new customer's full name is a
            // space followed by the last name, as the assertion below expects.
            vm.SearchLastName = lastName;
            vm.SearchPhoneNumber = "555-0101";
            vm.NewCustomerCommand.Execute(null);

            Assert.Empty(_screens.Shower.Errors);
            Assert.True(vm.DisplayCustomerFilesVisible);
            Assert.Equal(" " + lastName, vm.CustomerFullName);
            var saved = Assert.Single(vm.FormulaList);
            Assert.Equal(("Sand", "SA-2"), (saved.ColorName, saved.ColorNumber));
            // Reads the saved formula back by its ID into a fresh CustomerFiles container, so the
            // check covers what reached the database rather than the view model's copy; the
            // pigment names are sorted so the order of storage does not matter.
            var stored = _screens.Fixture.Wombat.CustomerFilesDao.GetFormula(saved.FormulaID, new global::GalsaRio.CustomerFiles.CustomerFiles());
            Assert.Equal(new[] { "KX", "YE" }, stored.PigmentQuantityList.Select(p => p.PigmentName).OrderBy(n => n));

            // Search by the start of the name, then modify the customer found.
            _screens.CustomerFilesModel.InitializeNavigationMode();
            // Only the first six characters are typed ("Cust" plus two hex digits), so other
            // tests' customers can match as well; the predicate picks this test's customer out of
            // the results by its exact last name.
            vm.SearchLastName = lastName.Substring(0, 6);
            var found = Assert.Single(vm.SearchCustomerResultsList, c => c.LastName == lastName);
            // Choosing it in the list selects it on WPF's dispatcher; this is the model call it makes.
            _screens.CustomerFilesModel.SetSelectedFilteredCustomer(found, true);
            // Only the street is changed in the modify view; reading the row afterwards shows the
            // new street saved and the phone number given at creation still there.
            vm.ModifyCustomerCommand.Execute(null);
            Assert.True(vm.CreateModifyCustomerVisible);
            vm.StreetAddress = "1 Harbour Road";
            vm.SaveCustomerInfoCommand.Execute(null);

            Assert.True(vm.DisplayCustomerFilesVisible);
            var row = _screens.Fixture.Wombat.CustomerFilesDao.GetCustomerForCustomerID(found.Guid);
            Assert.Equal(("1 Harbour Road", "555-0101"), (row.STREET, row.PHONENUMBER));
        }

        /// <summary>
        /// Saves the formula the formula screen shows to a new customer, as its Save does, and
        /// leaves the screen on that customer.
        /// </summary>
        private string SaveShownFormulaToNewCustomer()
        {
            var lastName = NewName();
            _screens.Helper.OnSaveFormula(EViewModelHelperSource.Expert);
            _screens.ViewModel.SearchLastName = lastName;
            _screens.ViewModel.NewCustomerCommand.Execute(null);
            // Checking for errors here makes a failed save stop the test at its cause, rather than
            // at a later assertion in the caller.
            Assert.Empty(_screens.Shower.Errors);
            return lastName;
        }

        /// <summary>
        /// Reads every formula stored for the customer into a new CustomerFiles container and
        /// returns their color names, so tests can compare the database with the screen.
        /// </summary>
        private IList<string> StoredColorNames(Guid customerId)
        {
            var files = new global::GalsaRio.CustomerFiles.CustomerFiles();
            _screens.Fixture.Wombat.CustomerFilesDao.GetFormulasForCustomer(customerId, files);
            return files.CustomerFormulaView.Select(f => f.COLORNAME).ToList();
        }

        /// <summary>
        /// A copy takes the customer formula shown, not the formula the screen showed before the
        /// customer files were opened.
        /// </summary>
        [Fact]
        public void CopiesTheShownCustomerFormulaToAnotherCustomer()
        {
            var vm = _screens.ViewModel;
            _screens.LookUpFormula("Sand");
            SaveShownFormulaToNewCustomer();
            // Looking up Snow changes what the formula screen shows, so a copy that took the
            // screen's formula would store Snow; selecting index 0 puts the customer's Sand
            // formula back on display, which the next assertion checks.
            _screens.LookUpFormula("Snow");

            vm.SelectedFormulaIndex = 0;
            Assert.Equal("Sand", _screens.FormulaModel.DisplayedFormulaColorItem.ColorCollectionItem.Name);
            vm.CopyFormulaCommand.Execute(null);
            // Copy first opens the search view to choose the target customer; creating a new
            // customer there completes the copy and leaves the screen on that customer.
            Assert.True(vm.SearchVisible);
            vm.SearchLastName = NewName();
            vm.NewCustomerCommand.Execute(null);

            Assert.Equal(new[] { "Sand" }, vm.FormulaList.Select(f => f.ColorName));
            // SelectedCustomerID is now the target customer's ID, so the list holds only the
            // copied formula.
            Assert.Equal(new[] { "Sand" }, StoredColorNames(_screens.CustomerFilesModel.SelectedCustomerID));
        }

        /// <summary>
        /// Closing the search view cancels a copy, so the customer chosen next gets no formula.
        /// </summary>
        [Fact]
        public void ACopyCancelledByClosingTheSearchAddsNoFormulaToTheNextCustomer()
        {
            var vm = _screens.ViewModel;
            _screens.LookUpFormula("Sand");
            SaveShownFormulaToNewCustomer();
            vm.SelectedFormulaIndex = 0;
            vm.CopyFormulaCommand.Execute(null);
            // Closing the search view returns to the customer display without a target; the new
            // customer made next must then store nothing, which would fail if the pending copy
            // were still waiting.
            vm.CloseCommand.Execute(null);
            Assert.True(vm.DisplayCustomerFilesVisible);

            vm.SearchLastName = NewName();
            vm.NewCustomerCommand.Execute(null);

            Assert.Empty(StoredColorNames(_screens.CustomerFilesModel.SelectedCustomerID));
        }

        /// <summary>
        /// With Yes the formula is deleted and none is left; with No both the list and the stored
        /// rows keep the one formula. Either way exactly one confirmation message is shown.
        /// </summary>
        [Theory]
        [InlineData(MessageBoxResult.Yes, 0)]
        [InlineData(MessageBoxResult.No, 1)]
        public void DeletesTheSelectedFormulaOnlyWhenConfirmed(MessageBoxResult answer, int formulasLeft)
        {
            _screens.LookUpFormula("Sand");
            SaveShownFormulaToNewCustomer();
            _screens.Shower.Answer = answer;

            _screens.ViewModel.DeleteFormulaCommand.Execute(null);

            Assert.Equal(Strings.ConfirmDeleteFormula, Assert.Single(_screens.Shower.Messages));
            Assert.Equal(formulasLeft, _screens.ViewModel.FormulaList.Count);
            Assert.Equal(formulasLeft, StoredColorNames(_screens.CustomerFilesModel.SelectedCustomerID).Count);
        }

        /// <summary>
        /// Edit opens the formula editor (a window, which cannot open here, so its launch error is
        /// shown) after putting the formula view back to the formula's own can; the edited formula
        /// then goes to the model and, confirmed, to the database, as the editor's FormulaUpdated does.
        /// </summary>
        [Fact]
        public void EditsAFormulaAndStoresTheEditedAmounts()
        {
            _screens.LookUpFormula("Sand");
            SaveShownFormulaToNewCustomer();
            _screens.ViewModel.SelectedFormulaIndex = 0;
            var model = _screens.CustomerFilesModel;

            // Scaling to Quart first gives Edit a different can to put back, so the assertion
            // after it can see DisplayedCanSize return to the formula's DefaultCanSize.
            _screens.FormulaModel.ScaleFormulaValuesForCansize("Quart");
            _screens.ViewModel.EditFormulaCommand.Execute(null);
            Assert.StartsWith(Strings.ErrorLaunchingEditFormula, Assert.Single(_screens.Shower.Errors));
            Assert.Equal(_screens.FormulaModel.DisplayedFormulaColorItem.DefaultCanSize, _screens.FormulaModel.DisplayedCanSize);

            // Works on a clone, so the model's formula is untouched until the update calls. KX
            // gets two more major units, and its Amount is recomputed from the parts so that both
            // values agree when stored.
            var edited = (FormulaColorItem)model.FormulaColorItem.Clone();
            var kx = edited.PigmentQuantityList.Single(p => p.PigmentName == "KX");
            kx.MajorAmount += 2;
            kx.Amount = kx.CalculateVolumeFromParts();
            model.UpdateFormulaToEdited(edited);
            model.UpdateFormulaToDatabase(edited);

            // Reads the edited formula back by the selected formula's ID and compares the KX major
            // amount with the edited value.
            var stored = _screens.Fixture.Wombat.CustomerFilesDao.GetFormula(model.SelectedFormulaItem.FormulaID, new global::GalsaRio.CustomerFiles.CustomerFiles());
            Assert.Equal(kx.MajorAmount, stored.PigmentQuantityList.Single(p => p.PigmentName == "KX").MajorAmount);
        }

        [Fact]
        public void FindsAFormulaByItsCodeAndDeletesTheFormulaOfThatCode()
        {
            var vm = _screens.ViewModel;
            var code = NewName();
            _screens.LookUpFormula("Sand");
            var lastName = SaveShownFormulaToNewCustomer();
            // Gives the formula a unique code and a job description through the details view. The
            // formula-code search below types the code's first ten characters ("Cust" plus six hex
            // digits), and choosing the single result opens that formula's customer together with
            // these details.
            vm.ModifyFormulaDetailsCommand.Execute(null);
            vm.FormulaCode = code;
            vm.JobDescription = "Kitchen";
            vm.SaveFormulaDetailsCommand.Execute(null);

            vm.InitView();
            vm.CustomerNameSearchMode = false;
            vm.SearchFormulaCode = code.Substring(0, 10);
            vm.SelectedFormulaCode = Assert.Single(vm.FormulaCodeResultsList);
            Assert.True(vm.DisplayCustomerFilesVisible);
            Assert.Equal(" " + lastName, vm.CustomerFullName);
            Assert.Equal(("Kitchen", code), (_screens.CustomerFilesModel.JobDescription, _screens.CustomerFilesModel.FormulaCode));

            // Deleting the code returns to the search view, and afterwards searching for the full
            // code finds nothing.
            vm.DeleteFormulaCodeCommand.Execute(null);

            Assert.True(vm.SearchVisible);
            Assert.Empty(_screens.CustomerFilesModel.FindMatchingFormulaCodes(code));
        }

        /// <summary>
        /// A formula code already given to another formula is reported; the formula is saved all the same.
        /// </summary>
        [Fact]
        public void ReportsADuplicateFormulaCodeAndSavesIt()
        {
            var vm = _screens.ViewModel;
            var code = NewName();
            // Each pass saves a different color to its own new customer and gives it the same
            // code. Only the second pass finds the code already taken, so exactly one duplicate
            // message is recorded, yet both formulas keep the code.
            foreach (var color in new[] { "Sand", "Snow" })
            {
                _screens.LookUpFormula(color);
                SaveShownFormulaToNewCustomer();
                vm.ModifyFormulaDetailsCommand.Execute(null);
                vm.FormulaCode = code;
                vm.SaveFormulaDetailsCommand.Execute(null);
            }

            Assert.Equal(new[] { Strings.DuplicateFormulaCodeMessage }, _screens.Shower.Messages);
            Assert.Equal(2, _screens.CustomerFilesModel.FindMatchingFormulaCodes(code).Count);
        }

        /// <summary>
        /// A formula saved from a Virtual instrument reading keeps its reflectances.
        /// </summary>
        private void SaveMeasuredFormulaToNewCustomer()
        {
            // Turns a reading from the fixture's instrument into a reflectance set and attaches
            // it, with the D65 illuminant and a gallon can size, to the looked-up Snow formula.
            // The saved formula therefore carries the reflectances that Rematch and Correct need.
            var reflectances = new ReflectanceSetFactory().CreateReflectanceSet(_screens.Measure());
            _screens.LookUpFormula("Snow").FormulaFormulationInfo =
                new FormulaFormulationInfo("A.XC", null, EMelbezaIlluminant.D65, new CanSize("Gallon", "GAL", 128, 1), reflectances);
            SaveShownFormulaToNewCustomer();
        }

        /// <summary>
        /// Rematch sends the saved reflectances to the expert screen when the customer files are
        /// open there, and otherwise to the screen the formula search option chooses.
        /// </summary>
        [Theory]
        [InlineData(ENavigationMode.Expert, EFormulaSearchOptions.SearchOnly, ENavigationMode.Expert)]
        [InlineData(ENavigationMode.CustomerFiles, EFormulaSearchOptions.FormulaOnly, ENavigationMode.MeasureColor)]
        [InlineData(ENavigationMode.CustomerFiles, EFormulaSearchOptions.SearchAlwaysFormulate, ENavigationMode.PaletteSearch)]
        public void RematchesInTheModeTheScreenAndSettingsChoose(ENavigationMode openedIn, EFormulaSearchOptions searchOption, ENavigationMode rematchedIn)
        {
            // Builds the measure color and palette search models the way the program does and
            // registers them as rematch consumers, so a rematch into either mode has a receiver
            // whose state can be checked.
            var w = _screens.Fixture.Wombat;
            var helper = new LookupColorModelHelper(w.DaoFactory, w.PaintLineFactory, w.Linker, w.FormulatorFactory, w.SettingsWrapper, new FandeckLookupModelConstants());
            var measureColorModel = new MeasureColorModel(helper, w.ColorLib, w.SettingsWrapper, _screens.FormulaResultsModel);
            var paletteSearchModel = new PaletteSearchModel(w.DaoFactory, w.ColorCollectionFactory, w.Linker, w.ColorLib,
                new PaletteSearchHelper(w.ColorMath, w.ColorLib, w.SettingsWrapper), new PaletteSearchLookupFormulaModelHelper(w.DaoFactory.CreateFormulaBookDao()), helper,
                _screens.FormulaResultsModel, w.SettingsWrapper, new ReflectanceSetFactory(),
                new PaletteFormulationHelper(new LookupColorModelHelper(w.DaoFactory, w.PaintLineFactory, w.Linker, w.FormulatorFactory, w.SettingsWrapper, new PaletteSearchModelConstants()),
                    w.DaoFactory.CreateGalsaRio(true), w.PaintLineFactory, w.Linker, w.SettingsWrapper));
            _screens.MeasureColorRematch.SetRematchConsumer(measureColorModel);
            _screens.PaletteSearchRematch.SetRematchConsumer(paletteSearchModel);
            w.SettingsWrapper.FormulaSearchOption = searchOption;
            // Passing through HomeMenu first puts the shared navigation model in a known mode
            // before it enters openedIn, whatever mode an earlier test left it in.
            w.NavigationModel.SetCurrentMode(ENavigationMode.HomeMenu);
            w.NavigationModel.SetCurrentMode(openedIn);
            SaveMeasuredFormulaToNewCustomer();
            _screens.ViewModel.SelectedFormulaIndex = 0;
            // Rematch is offered because the selected formula carries the saved reflectances.
            Assert.True(_screens.ViewModel.RematchVisible);

            _screens.ViewModel.RematchCommand.Execute(null);

            Assert.Empty(_screens.Shower.Errors);
            Assert.Equal(rematchedIn, w.NavigationModel.CurrentMode);
            // Exactly one receiver must hold the measurement: the expert model, the measure color
            // model or the palette search Lab, whichever matches the mode rematched in. For
            // PaletteSearch, for example, the expected array is false, false, true.
            Assert.Equal(new[] { rematchedIn == ENavigationMode.Expert, rematchedIn == ENavigationMode.MeasureColor, rematchedIn == ENavigationMode.PaletteSearch },
                new[] { _screens.ExpertModel.IsMeasurementInformationAvailable(), measureColorModel.HasMeasurementData(), paletteSearchModel.MeasurementLab != null });
        }

        /// <summary>
        /// Correct is not offered without the licence (the licence stand-in refuses); behind it,
        /// the correction dialog's session measures the mistint on the Virtual instrument and asks
        /// the correction model, whose answer for a formula whose database is no installed paint
        /// database is the error the dialog shows.
        /// </summary>
        [Fact]
        public void CorrectsACustomerFormulaOnlyForAnInstalledPaintDatabase()
        {
            var w = _screens.Fixture.Wombat;
            SaveMeasuredFormulaToNewCustomer();
            _screens.ViewModel.SelectedFormulaIndex = 0;
            Assert.False(_screens.ViewModel.CorrectVisible);

            // Wires the correction dialog's parts by hand. A measurement model uses the launcher's
            // mode determiner and passes each completed reading to the mistint model, and the
            // correction model works over the customer files model.
            var mistint = new MeasureMistintModel();
            var measurementModel = new MeasurementModel(w.SpotSizeModel, w.SettingsWrapper, w.DriverManager, w.MeasurementConditionsValidator);
            measurementModel.SetCurrentMeasurementModeDeterminer(CustomerFilesCorrectionLauncher.CreateMeasurementDeterminer());
            measurementModel.MeasurementCompleted += mistint.OnMeasurementCompleted;
            var model = new CustomerFilesCorrectionModel(_screens.CustomerFilesModel, w.FormulatorFactory, w.InstalledDatabasesDao, w.FormulaCostCalc,
                Strings.Quart, Strings.Cost, Strings.PriceBand);
            // Measures through this measurement model so that the mistint model receives the
            // reading.
            _screens.Measure(measurementModel);

            // The ApplicationException's message contains the formula's Part followed by "] is not
            // installed".
            var error = Assert.Throws<ApplicationException>(() => model.Correct(mistint.GetMeasuredMistintReflectances(), w.SettingsWrapper.SelectedPriceBandUnit));
            Assert.Contains(_screens.CustomerFilesModel.Part + "] is not installed", error.Message);
        }

        /// <summary>
        /// The correction chosen in the dialog is stored for the customer as a new formula named
        /// Correction, with the chosen amounts.
        /// </summary>
        [Fact]
        public void StoresTheChosenCorrectionAsANewFormula()
        {
            var w = _screens.Fixture.Wombat;
            _screens.LookUpFormula("Sand");
            SaveShownFormulaToNewCustomer();
            _screens.ViewModel.SelectedFormulaIndex = 0;
            // The pigments are cloned, so raising KX by one major unit leaves the displayed
            // formula unchanged until the chosen correction is stored.
            var pigments = _screens.CustomerFilesModel.FormulaColorItem.PigmentQuantityList.Select(p => (IPigment)p.Clone()).ToList();
            var kx = (IPigmentQuantity)pigments.Single(p => p.PigmentName == "KX");
            kx.MajorAmount += 1;
            var model = new CustomerFilesCorrectionModel(_screens.CustomerFilesModel, w.FormulatorFactory, w.InstalledDatabasesDao, w.FormulaCostCalc,
                Strings.Quart, Strings.Cost, Strings.PriceBand);

            // The correction is saved as a second formula for the customer and becomes the
            // selected one. The check therefore finds it by the selected FormulaID and expects two
            // formulas, the Correction name and the raised KX amount.
            model.AddSelectedFormula(new GeneratedFormulaItem(1.2, pigments, "", EGeneratedFormulaType.Correction, false, ""));

            var files = new global::GalsaRio.CustomerFiles.CustomerFiles();
            w.CustomerFilesDao.GetFormulasForCustomer(_screens.CustomerFilesModel.SelectedCustomerID, files);
            var correction = files.CustomerFormulaView.Single(f => f.FORMULAID == _screens.CustomerFilesModel.SelectedFormulaItem.FormulaID);
            Assert.Equal(2, files.CustomerFormulaView.Count);
            Assert.Equal((Strings.Correction, kx.MajorAmount), (correction.COLORNAME, _screens.CustomerFilesModel.FormulaColorItem.PigmentQuantityList.Single(p => p.PigmentName == "KX").MajorAmount));
        }

        /// <summary>
        /// A first name alone does not enable creating a customer; a last name or a phone number on
        /// its own does.
        /// </summary>
        [Theory]
        [InlineData("Ann", "", "", false)]
        [InlineData("", "Lee", "", true)]
        [InlineData("", "", "555", true)]
        public void OffersANewCustomerOnceALastNameOrAPhoneNumberIsTyped(string firstName, string lastName, string phoneNumber, bool offered)
        {
            var vm = _screens.ViewModel;
            vm.SearchFirstName = firstName;
            vm.SearchLastName = lastName;
            vm.SearchPhoneNumber = phoneNumber;

            Assert.Equal(offered, vm.CreateNewCustomerEnabled);
        }
    }
}
