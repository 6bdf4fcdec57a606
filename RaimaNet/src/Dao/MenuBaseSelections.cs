/*
 * Holds a base together with up to three menu option strings; the two shorter constructors pass
 * null for the missing options through to the full one. NumberMenuOptions counts how many options
 * are set, and Equals and GetHashCode compare all three options and the base as values.
 */
using SoldaTix.Paint;

namespace RaimaNet.Dao
{
    public class MenuBaseSelections 
    {
        public string Option1 { get; private set; }

        public string Option2 { get; private set; }

        public string Option3 { get; private set; }

        public Base OptionBase { get; private set; }

        public MenuBaseSelections(string option1, string option2, string option3, Base optionBase) {
            Option1 = option1;
            Option2 = option2;
            Option3 = option3;

            OptionBase = optionBase;
        }

        public MenuBaseSelections(string option1, string option2, Base optionBase) : this(option1, option2, null, optionBase) {
        }

        public MenuBaseSelections(string option1, Base optionBase) : this(option1, null, null, optionBase) {
        }
       
        /// <summary>
        /// Counts the leading non-null options and stops at the first null, so options "A", null,
        /// "C" give 1, not 2.
        /// </summary>
        public int NumberMenuOptions {
            get {
                if (Option1 == null) {
                    return 0;
                }
                else if (Option2 == null) {
                    return 1;
                }
                else if (Option3 == null) {
                    return 2;
                }

                return 3;
            }
        }

        /// <summary>
        /// Strings compare by content and the base through its own Equals; two nulls in the same
        /// slot count as equal.
        /// </summary>
        public bool Equals(MenuBaseSelections other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return Equals(other.Option1, Option1) && Equals(other.Option2, Option2) && Equals(other.Option3, Option3) && Equals(other.OptionBase, OptionBase);
        }

        public override string ToString() {
            return $"Option1: {Option1}, Option2: {Option2}, Option3: {Option3}, Base:  {OptionBase}";
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // Requires the exact type, so an instance of a derived class never equals one of this
            // class.
            return obj.GetType() == typeof (MenuBaseSelections) && Equals((MenuBaseSelections) obj);
        }

        /// <summary>
        /// Combines the fields as hash*397 ^ fieldHash, unchecked so overflow wraps, with null
        /// fields adding 0.
        /// </summary>
        public override int GetHashCode() {
            unchecked
            {
                var hash = Option1 != null ? Option1.GetHashCode() : 0;
                hash = (hash*397) ^ (Option2 != null ? Option2.GetHashCode() : 0);
                hash = (hash*397) ^ (Option3 != null ? Option3.GetHashCode() : 0);
                return (hash*397) ^ (OptionBase != null ? OptionBase.GetHashCode() : 0);
            }
        }
    }
}
