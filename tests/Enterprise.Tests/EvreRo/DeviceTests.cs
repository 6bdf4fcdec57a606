/*
 * Drives the tinter, dispenser and label-printer wrappers end to end and checks their side
 * effects: the tinter's job file, a canister level after a dispense, and the XML of the last
 * printed label. Each test builds its own wrapper, and files it needs go into a per-test
 * TestFolder that Dispose removes. Printed labels are read back from the static DymoEL60.Printed
 * list, and only its last entry is checked.
 */
using System;
using System.IO;
using System.Linq;
using EvreRo.Printer;
using EvreRo.Tinters;
using MR_PRINTERLib;
using MR_TINTERLib;
using Xunit;

namespace Enterprise.Tests.EvreRo
{
    /// <summary>Tinter, dispenser and label-printer calls through the program's wrappers, answered by the stand-ins.</summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own folder,
        /// which Dispose below removes.
        /// </summary>
        private readonly TestFolder _folder = new TestFolder();

        public void Dispose() => _folder.Dispose();

        [Fact]
        public void TintsAFormulaThroughTheTinterServer()
        {
            var tinter = new Tinter(new TinterComWrapper(new XRite_MR_Tinter()));
            Assert.Equal(new[] { "Simulator" }, tinter.Brands);

            // The protocol name is looked up from a brand and a display name rather than written
            // in, and Tint below expects that looked-up name.
            var protocol = tinter.GetProtocolNameFor("Simulator", "FM - XML");
            tinter.FilePath = _folder.Path;
            tinter.FileName = "job.txt";
            tinter.FormulaName = "Sky";
            tinter.SetColorantName("Red", 0);
            tinter.SetColorantOzAmount("1.5", 0);

            // Tint returns 0 here, and the job file it writes holds one "key=value" line per
            // field, with each colorant written as "Colorant <index>=<name>;<amount>".
            Assert.Equal(0, tinter.Tint(protocol));
            var job = File.ReadAllLines(Path.Combine(_folder.Path, "job.txt"));
            Assert.Contains("FormulaName=Sky", job);
            Assert.Contains("Colorant 0=Red;1.5", job);
            Assert.True(tinter.MixClariant());
        }

        [Fact]
        public void UnknownOrUnconfiguredTinterFails()
        {
            // Assert.Throws matches the exact type, so the second call must throw Exception itself
            // and not a subclass. It fails because this tinter has no file path, formula or
            // colorants set.
            var tinter = new Tinter(new TinterComWrapper(new XRite_MR_Tinter()));
            Assert.Throws<ArgumentException>(() => tinter.Tint("Corob"));
            Assert.Throws<Exception>(() => tinter.Tint("FM - XML"));
        }

        [Fact]
        public void TinterMadeWithoutAWrapperReachesTheTinterServer()
        {
            // The parameterless constructor must reach the same brand list as a tinter built
            // around an explicit TinterComWrapper.
            var tinter = new Tinter();
            Assert.Equal(new[] { "Simulator" }, tinter.Brands);
            Assert.Throws<ArgumentException>(() => tinter.Tint("Corob"));
        }

        [Fact]
        public void DispensesThroughTheDispenserDriver()
        {
            // Each line is one canister. Red sits at position 3 with 0.9 in its fourth field, and
            // that value is the level the dispense below draws from.
            var config = _folder.Write("idd.ini", "Canister=1;White;2;1.5;0.3;0.1\nCanister=3;Red;1;0.9;0.2;0.05\n");
            var dispenser = new IdexControllerWrapper();
            dispenser.StartInit(config);

            Assert.True(dispenser.IsInitialized);
            Assert.Equal(2, dispenser.CanisterCount);
            var job = dispenser.GetJob();
            job.Clear();
            var ingredient = job.AddIngredient();
            ingredient.ComponentId = "Red";
            ingredient.PreferredAmount = 0.25;
            dispenser.StartDispense();

            // The starting level 0.9 minus the 0.25 dispensed gives 0.65, compared to six
            // decimals.
            Assert.Equal(0.65, dispenser.GetCanisterById("Red").CurrentLevel, 6);
            // A lookup by position and id returns the same canister object as a lookup by id.
            // Position 2 does not hold Red, so that lookup gives null rather than throwing.
            Assert.Same(dispenser.GetCanisterById("Red"), dispenser.GetCanister(3, "Red"));
            Assert.Null(dispenser.GetCanister(2, "Red"));
        }

        /// <summary>
        /// Holds fixed printer settings in which only dispenser slot 1 is enabled, and that slot
        /// reports DispenserBrand, so a test switches dispenser tracking by setting that one
        /// property.
        /// </summary>
        private class PrinterSettings : IPrinterSettings
        {
            public string Printer { get; set; } = "Label printer";
            public string LabelTemplateDescription { get; set; }
            public ELabelTemplateType LabelTemplateType { get; set; } = ELabelTemplateType.Custom;
            public string CustomLabelTitle { get; set; } = "Notes";
            public string LabelPrinterLanguage => "English";
            public bool IsLabelFormatStrings() => true;
            public string DispenserBrand { get; set; } = "";
            public bool GetDispenserEnabledAt(int index) => index == 1;
            public string GetDispenserBrandAt(int index) => index == 1 ? DispenserBrand : "";
        }

        [Fact]
        public void PrintsACustomLabelOnTheTemplateSize()
        {
            // Only the RoundRectangle size in the template, 3960 by 3060, is given. The test
            // expects the printer to pick the HK_Wide label size from it.
            var template = _folder.Write("wide.label", "<DieCutLabel><DrawCommands><RoundRectangle X=\"0\" Y=\"0\" Width=\"3960\" Height=\"3060\" /></DrawCommands></DieCutLabel>");
            var printer = new Printer(null, new LabelTemplateUtility(), new global::SoldaTix.Utility.FileUtils());

            printer.PrintCustomLabel("Stir before use", 2, new PrinterSettings { LabelTemplateDescription = template });

            // Printed is a static list shared by every test that prints, so only its newest entry
            // belongs to this call.
            var label = DymoEL60.Printed.Last().Root;
            Assert.Equal("Stir before use", (string)label.Element("Text"));
            Assert.Equal("HK_Wide", (string)label.Element("PrintOptions").Element("LabelSize"));
            Assert.Equal("2", (string)label.Element("PrintOptions").Element("Quantity"));
        }

        [Fact]
        public void FormulaLabelTellsWhetherADispenserTracksTheColor()
        {
            var template = _folder.Write("wide.label", "<DieCutLabel><DrawCommands><RoundRectangle X=\"0\" Y=\"0\" Width=\"3960\" Height=\"3060\" /></DrawCommands></DieCutLabel>");
            var printer = new Printer(null, new LabelTemplateUtility(), new global::SoldaTix.Utility.FileUtils());
            var formula = new global::SoldaTix.FormulaColorItem
            {
                ColorCollectionItem = new global::SoldaTix.ColorCollectionItem { Name = "Sky", Number = "S-1" },
                Delimiters = new global::EvreRo.Formulation.Delimiters { MajorTitle = "oz", MinorTitle = "shot", SubMinorTitle = "half", SubSubMinorTitle = "none" },
                PigmentQuantityList = new global::SoldaTix.IPigmentQuantity[0],
                CanSize = "Gallon"
            };

            // With brand "Simulator" in slot 1 the label marks colour tracking true, and with
            // "None" it marks it false.
            printer.PrintLabel(formula, 1, new PrinterSettings { LabelTemplateDescription = template, DispenserBrand = "Simulator" });
            Assert.Equal("true", (string)DymoEL60.Printed.Last().Root.Element("PrintOptions").Element("ColorTracking"));
            printer.PrintLabel(formula, 1, new PrinterSettings { LabelTemplateDescription = template, DispenserBrand = "None" });
            Assert.Equal("false", (string)DymoEL60.Printed.Last().Root.Element("PrintOptions").Element("ColorTracking"));
        }

        [Fact]
        public void MissingTemplateOrNoLabelsIsRefused()
        {
            var printer = new Printer(null, new LabelTemplateUtility(), new global::SoldaTix.Utility.FileUtils());
            var settings = new PrinterSettings { LabelTemplateDescription = Path.Combine(_folder.Path, "none.label") };
            // The template file does not exist, which gives an exception of exactly type
            // Exception.
            Assert.Throws<Exception>(() => printer.PrintCustomLabel("x", 1, settings));
            // A quantity of 0 gives ArgumentException even though the template is missing, so the
            // label count is checked before the template is opened.
            Assert.Throws<ArgumentException>(() => printer.PrintCustomLabel("x", 0, settings));
        }
    }
}
