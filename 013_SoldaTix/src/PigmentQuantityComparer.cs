using System.Collections.Generic;
using System.Linq;

namespace SoldaTix
{
    /// <summary>
    /// Compares two colorant lists as unordered sets of name and all amount fields.
    /// </summary>
    public class PigmentQuantityComparer
    {
        public virtual bool ArePigmentQuantityListEqual(IList<IPigmentQuantity> pigmentQuantitiesA, IList<IPigmentQuantity> pigmentQuantitiesB)
        {                
            if (ReferenceEquals(pigmentQuantitiesA, pigmentQuantitiesB))
                return true;

            if (pigmentQuantitiesA == null)
                return false;

            if (pigmentQuantitiesB == null)
                return false;

            if (pigmentQuantitiesA.Count != pigmentQuantitiesB.Count)
                return false;

            // Each item in A must match some item in B; with equal counts, duplicates in A can
            // still match a single item in B.
            return pigmentQuantitiesA.All(pigmentQuantity => DoAnyPigmentsMatch(pigmentQuantity, pigmentQuantitiesB));
        }


        private static bool DoAnyPigmentsMatch(IPigmentQuantity pigment, IEnumerable<IPigmentQuantity> pigmentList)
        {
            return pigmentList.Any(quantity => ArePigmentQuantitiesEqual(pigment, quantity));
        }

        private static bool ArePigmentQuantitiesEqual(IPigmentQuantity pigA, IPigmentQuantity pigB)
        {
            // Throws if a PigmentName is null; amounts are compared exactly, with no tolerance.
            return pigA.PigmentName.Equals(pigB.PigmentName) &&
                   pigA.MajorAmount == pigB.MajorAmount &&
                   pigA.MinorAmount == pigB.MinorAmount &&
                   pigA.SubMinorAmount == pigB.SubMinorAmount &&
                   pigA.SubSubMinorAmount == pigB.SubSubMinorAmount &&
                   pigA.Amount == pigB.Amount;
        }
    }
}
