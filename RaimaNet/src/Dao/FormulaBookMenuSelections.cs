/*
 * Value object holding up to three menu option strings; the shorter constructors fill any missing
 * options with null. Equality and hashing compare all three options, so instances work in
 * List.Contains and as dictionary keys.
 */
namespace RaimaNet.Dao
{
    public class FormulaBookMenuSelections
    {
        public string Option1 { get; private set; }
        public string Option2 { get; private set; }
        public string Option3 { get; private set; }

        public FormulaBookMenuSelections(string option1, string option2, string option3)
        {
            Option1 = option1;
            Option2 = option2;
            Option3 = option3;
        }

        public FormulaBookMenuSelections(string option1, string option2)
            : this(option1, option2, null)
        {
        }

        public FormulaBookMenuSelections(string option1)
            : this(option1, null, null)
        {
        }

        /// <summary>
        /// Counts the leading non-null options and stops at the first null, so ("A", null, "C")
        /// gives 1 and (null, "B", "C") gives 0.
        /// </summary>
        public int NumberMenuOptions
        {
            get
            {
                if (Option1 == null)
                {
                    return 0;
                }

                if (Option2 == null)
                {
                    return 1;
                }

                if (Option3 == null)
                {
                    return 2;
                }

                return 3;
            }
        }

        /// <summary>
        /// Compares the three options pairwise with object.Equals, so strings match ordinally and
        /// two nulls count as equal.
        /// </summary>
        public bool Equals(FormulaBookMenuSelections other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other.Option1, Option1) && Equals(other.Option2, Option2) && Equals(other.Option3, Option3);
        }

        public override string ToString()
        {
            return string.Format("Option1: {0}, Option2: {1}, Option3: {2}", Option1, Option2, Option3);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact type, so an instance of a derived class never equals one of this
            // class, which keeps Equals symmetric.
            if (obj.GetType() != typeof(FormulaBookMenuSelections))
            {
                return false;
            }

            return Equals((FormulaBookMenuSelections)obj);
        }

        public override int GetHashCode()
        {
            // Folds the three hashes together with the multiplier 397. Null options contribute 0,
            // which is consistent with Equals treating two nulls as equal.
            return (((Option1 != null ? Option1.GetHashCode() : 0) * 397) ^ (Option2 != null ? Option2.GetHashCode() : 0)) * 397 ^ (Option3 != null ? Option3.GetHashCode() : 0);
        }
    }
}
