using System.Collections.Generic;
using System.Linq;

namespace SoldaTix
{
    /// <summary>
    /// Compares two colorant lists, in any order and item for item, by name and all amount fields.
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

            // Each item in A must match a distinct, not yet matched item in B.
            var remainingB = pigmentQuantitiesB.ToList();
            return pigmentQuantitiesA.All(pigmentQuantity =>
            {
                var index = remainingB.FindIndex(quantity => ArePigmentQuantitiesEqual(pigmentQuantity, quantity));
                if (index < 0)
                    return false;
                remainingB.RemoveAt(index);
                return true;
            });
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
