/*
 * Checks FormulaScaler, which splits a colorant's amount into major, minor and sub-minor parts and
 * scales it to another can size or by a factor. It reports whether the scaled amount was kept
 * exactly. With units 1, 48, 2 and 0, an ounce holds 48 minor parts of 2 shots each, which is 96
 * shots. It also covers the shot count from Delimiters, the removal of results with the same
 * colorants, and the failure when there is no default can result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvreRo.Formulation;
using SoldaTix;
using SoldaTix.Formulation;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// Formula amounts in major/minor/sub-minor units (here ounces, 48ths and 96ths) and their
    /// scaling to other can sizes.
    /// </summary>
    public class FormulaScalingTests
    {
        /// <summary>
        /// Amount is in major units (ounces here) for a can of canVolume. Scaling by volume works
        /// from that original volume.
        /// </summary>
        private static PigmentQuantity Colorant(string name, double ounces, double canVolume)
        {
            return new PigmentQuantity { PigmentName = name, Amount = ounces, OriginalCanVolume = canVolume };
        }

        [Fact]
        public void ScalingAFormulaToABiggerCanMultipliesItsShots()
        {
            var scaler = new FormulaScaler(1f, 48f, 2f, 0f);
            var colorant = Colorant("KX", 1.5, 32);

            // Going from a 32 can to a 128 can is a factor of 4, so 1.5 oz becomes 6 oz. That is
            // exactly six major parts, giving 6, 0, 0.
            bool exact = scaler.ScaleByVol(128, colorant);

            Assert.True(exact);
            Assert.Equal(6.0, colorant.Amount, 6);
            Assert.Equal(new[] { 6f, 0f, 0f }, new[] { colorant.MajorAmount, colorant.MinorAmount, colorant.SubMinorAmount });
        }

        [Theory]
        [InlineData(3, 0, 1, 1)]
        [InlineData(12.5, 0, 6, 1)]
        [InlineData(98, 1, 1, 0)]
        public void VolumesSplitIntoWholeShots(double shots, int expectedMajor, int expectedMinor, int expectedSubMinor)
        {
            // Dividing by 96 turns shots into ounces. 3 shots give one minor part (2 shots) and
            // one sub-minor part. 12.5 shots give six minor parts, and the half shot left still
            // counts as one sub-minor part. 98 shots give one ounce (96 shots) and one minor part.
            var parts = new FormulaScaler(1f, 48f, 2f, 0f).GetPartsFromVolume(shots / 96);

            Assert.Equal(new[] { expectedMajor, expectedMinor, expectedSubMinor },
                new[] { (int)parts.MajorAmount, (int)parts.MinorAmount, (int)parts.SubMinorAmount });
        }

        [Theory]
        [InlineData(0.6, 1, 2)]
        [InlineData(0.5, 1, 1)]
        public void ScalingBetweenShotsRoundsDownOrByTheStoreRules(double scale, int expectedPlainShots, int expectedStoreShots)
        {
            // Both colorants start at 3 shots, so 0.6 makes 1.8 shots and 0.5 makes 1.5. Plain
            // scaling keeps 1 shot both times and reports inexact. With IsUsingFormulaRounding,
            // the store rules give 2 and 1 and report exact.
            var plainColorant = Colorant("KX", 3.0 / 96, 32);
            var storeColorant = Colorant("KX", 3.0 / 96, 32);

            bool plainExact = new FormulaScaler(1f, 48f, 2f, 0f).ScaleBy(scale, plainColorant);
            bool storeExact = new FormulaScaler(1f, 48f, 2f, 0f) { IsUsingFormulaRounding = true }.ScaleBy(scale, storeColorant);

            Assert.False(plainExact);
            Assert.Equal(expectedPlainShots / 96.0, plainColorant.Amount, 9);
            Assert.True(storeExact);
            Assert.Equal(expectedStoreShots / 96.0, storeColorant.Amount, 9);
        }

        [Fact]
        public void AColorantScaledBelowOneShotIsReportedDropped()
        {
            var colorant = Colorant("KX", 1.0 / 96, 32);

            // One shot times 0.25 is a quarter shot, less than the smallest part, so the amount
            // becomes 0 and false is returned.
            Assert.False(new FormulaScaler(1f, 48f, 2f, 0f).ScaleBy(0.25, colorant));
            Assert.Equal(0.0, colorant.Amount);
        }

        [Fact]
        public void WithoutAMinorUnitOnlyWholeMajorUnitsAreKept()
        {
            var colorant = Colorant("KX", 2.6, 32);

            // With minor unit 0, only the major unit 0.5 counts. 2.6 / 0.5 = 5.2, so only the 5
            // whole parts are kept and every smaller part is 0.
            new FormulaScaler(0.5f, 0f, 0f, 0f).GetPartsFromVolume(colorant);

            Assert.Equal(new[] { 5f, 0f, 0f, 0f }, new[] { colorant.MajorAmount, colorant.MinorAmount, colorant.SubMinorAmount, colorant.SubSubMinorAmount });
        }

        [Fact]
        public void WithoutAMinorUnitAMajorUnitAboveOneScalesInWholeMajorUnits()
        {
            var colorant = Colorant("KX", 4, 32);

            // Doubling 4 gives 8, which is exactly four major parts of 2, so the result is exact.
            Assert.True(new FormulaScaler(2f, 0f, 0f, 0f).ScaleByVol(64, colorant));
            Assert.Equal(8.0, colorant.Amount, 6);
            Assert.Equal(4f, colorant.MajorAmount);
        }

        [Fact]
        public void ShotSizeIsTheNumberOfSmallestUnitsPerMajorUnit()
        {
            // 1 × 48 × 2 = 96, and with a sub-sub-minor unit of 4 it is 96 × 4 = 384.
            Assert.Equal(96, ShotSizeUtility.CalculateSmallestDispensibleUnit(new Delimiters { MajorUnit = 1f, MinorUnit = 48f, SubMinorUnit = 2f }));
            Assert.Equal(384, ShotSizeUtility.CalculateSmallestDispensibleUnit(new Delimiters { MajorUnit = 1f, MinorUnit = 48f, SubMinorUnit = 2f, SubSubMinorUnit = 4f }));
        }

        [Fact]
        public void ResultsWithTheSameColorantsKeepOnlyTheBestOne()
        {
            var best = Result("best", 0.5, "KX", "WH");
            var sameColorants = Result("same", 0.9, "WH", "KX");
            var other = Result("other", 1.2, "KX", "RD");

            // sameColorants lists the same two colorants in another order and is dropped. other
            // differs in one colorant and stays. The kept results keep their input order.
            var kept = FormulaResultUtility.RemoveDuplicatePigmentLists(new[] { best, sameColorants, other });

            Assert.Equal(new[] { "best", "other" }, kept.Select(result => result.ID));
        }

        [Fact]
        public void AResultWithoutADefaultCanHasNoDefaultCanResult()
        {
            var result = new FormulationResult("r", 1, 0, 0, 0, null, 0, 1, EMelbezaIlluminant.Daylight);
            // The only can result is built with false as its first argument, unlike those in
            // Result, so the lookup throws instead of returning one.
            result.AddFormulaCanResult(new FormulaCanResult(false, null, null, "", 0, 0, new List<IPigmentQuantity>()));

            Assert.Throws<ApplicationException>(() => result.GetDefaultCanResult());
        }

        /// <summary>
        /// matchRating fills both the second and the eighth constructor argument. Each named
        /// colorant is 1 oz for a 32 can, in one can result built with true.
        /// </summary>
        private static FormulationResult Result(string id, double matchRating, params string[] colorants)
        {
            var result = new FormulationResult(id, matchRating, 0, 0, 0, null, 0, matchRating, EMelbezaIlluminant.Daylight);
            result.AddFormulaCanResult(new FormulaCanResult(true, null, null, "", 0, 0,
                colorants.Select(name => (IPigmentQuantity)Colorant(name, 1, 32)).ToList()));
            return result;
        }
    }
}
