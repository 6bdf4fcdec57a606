/*
 * Models the option menus that describe a product. A Category holds a name, a type and its
 * Options; CategorySelections holds up to four chosen Options in slot order; an Option is a name
 * with a short name. All three compare by value, but the rules differ: Category ignores its
 * Options, CategorySelections compares slot by slot with Option equality, and ContainsOption
 * matches only by reference. GetSelectionNamesAsList compacts the chosen names the same way
 * ProductNameFactory compacts the XML options.
 */
using System.Collections.Generic;
using System.Linq;

namespace SoldaTix.ProductOptions
{
    public class Category
    {
        public string Name { get; private set; }

        public ECategoryType Type { get; private set; }

        /// <summary>
        /// The list passed to the constructor is stored as is, so later changes to it show through
        /// Options.
        /// </summary>
        public List<Option> Options { get; private set; }

        public Category(string name, ECategoryType type, List<Option> options)
        {
            Name = name;
            Type = type;
            Options = options;
        }

        #region Equals methods

        public bool Equals( Category other )
        {
            if( other == null )
            {
                return false;
            }

            if( ReferenceEquals( this, other ) )
            {
                return true;
            }

            // Options are not compared, so two categories with the same name and type are equal
            // even when their option lists differ.
            return Equals( other.Name, Name ) && Equals( other.Type, Type );
        }

        public override bool Equals( object obj )
        {
            if( obj == null )
            {
                return false;
            }

            if( ReferenceEquals( this, obj ) )
            {
                return true;
            }

            // Exact type check, so a subclass instance never equals a Category.
            if( obj.GetType() != typeof( Category ) )
            {
                return false;
            }

            return Equals( (Category)obj );
        }

        public override int GetHashCode()
        {
            // Built from Name and Type only, matching what Equals compares.
            return ( (Name != null ? Name.GetHashCode() : 0) * 397 ) ^ Type.GetHashCode();
        }

        #endregion
    }

    /// <summary>
    /// Slots fill from the first one; the shorter constructors pass null for the later, unused
    /// slots.
    /// </summary>
    public class CategorySelections
    {
        public Option CategorySelection1 { get; private set; }

        public Option CategorySelection2 { get; private set; }

        public Option CategorySelection3 { get; private set; }

        public Option CategorySelection4 { get; private set; }

        public CategorySelections( Option selection1, Option selection2, Option selection3, Option selection4 )
        {
            CategorySelection1 = selection1;
            CategorySelection2 = selection2;
            CategorySelection3 = selection3;
            CategorySelection4 = selection4;
        }

        public CategorySelections( Option selection1, Option selection2, Option selection3 ) : this( selection1, selection2, selection3, null )
        {}

        public CategorySelections( Option selection1, Option selection2 ) : this( selection1, selection2, null, null )
        {}

        public CategorySelections( Option selection1 ) : this( selection1, null, null, null )
        {}

        /// <summary>
        /// Only lists of 1 to 4 options are accepted, and any other count, including 0, throws.
        /// Slots beyond the count stay null.
        /// </summary>
        public CategorySelections( List<Option> options )
        {
            switch( options.Count )
            {
                case 1:
                    CategorySelection1 = options[ 0 ];
                    break;
                case 2:
                    CategorySelection1 = options[ 0 ];
                    CategorySelection2 = options[ 1 ];
                    break;
                case 3:
                    CategorySelection1 = options[ 0 ];
                    CategorySelection2 = options[ 1 ];
                    CategorySelection3 = options[ 2 ];
                    break;
                case 4:
                    CategorySelection1 = options[ 0 ];
                    CategorySelection2 = options[ 1 ];
                    CategorySelection3 = options[ 2 ];
                    CategorySelection4 = options[ 3 ];
                    break;
                default:
                    throw new System.ApplicationException("Cannot create a CategorySelection object with more than 4 selections");
            }
        }

        #region Helper methods

        /// <summary>
        /// Null slots and options with empty names are skipped without leaving gaps, so slots (A,
        /// null, C) give ["A", "C"]. The result no longer shows which slot each name came from.
        /// </summary>
        public IList<string> GetSelectionNamesAsList()
        {
            List<string> selections = new List<string>();
            if( CategorySelection1 != null && !string.IsNullOrEmpty( CategorySelection1.Name ) )
            {
                selections.Add( CategorySelection1.Name );
            }
            if( CategorySelection2 != null && !string.IsNullOrEmpty( CategorySelection2.Name ) )
            {
                selections.Add( CategorySelection2.Name );
            }
            if( CategorySelection3 != null && !string.IsNullOrEmpty( CategorySelection3.Name ) )
            {
                selections.Add( CategorySelection3.Name );
            }
            if( CategorySelection4 != null && !string.IsNullOrEmpty( CategorySelection4.Name ) )
            {
                selections.Add( CategorySelection4.Name );
            }
            return selections;
        }

        /// <summary>
        /// Zero-based: index 0 returns CategorySelection1. An index outside 0 to 3 throws, and an
        /// empty slot returns null.
        /// </summary>
        public Option GetOption( int index )
        {
            switch( index )
            {
                case 0:
                    return CategorySelection1;
                case 1:
                    return CategorySelection2;
                case 2:
                    return CategorySelection3;
                case 3:
                    return CategorySelection4;
                default:
                    throw new System.ApplicationException("Option index of " + index.ToString() + " is not supported.");
            }
        }

        /// <summary>
        /// Compares by reference, unlike Equals, so a separate but equal Option is not found. A
        /// null argument matches any empty slot.
        /// </summary>
        public bool ContainsOption(Option option)
        {
            return ReferenceEquals( option, CategorySelection1 ) || ReferenceEquals( option, CategorySelection2 ) || ReferenceEquals( option, CategorySelection3 ) ||
                   ReferenceEquals( option, CategorySelection4 );
        }

        #endregion

        #region Equals methods

        public bool Equals( CategorySelections other )
        {
            if( other == null )
            {
                return false;
            }

            if( ReferenceEquals( this, other ) )
            {
                return true;
            }

            // Compared slot by slot with object.Equals, so two null slots match and filled slots
            // use Option value equality. Order matters: (A, B) does not equal (B, A).
            return Equals( other.CategorySelection1, CategorySelection1 ) && Equals( other.CategorySelection2, CategorySelection2 ) &&
                   Equals( other.CategorySelection3, CategorySelection3 ) && Equals( other.CategorySelection4, CategorySelection4 );
        }

        public override bool Equals( object obj )
        {
            if( obj == null )
            {
                return false;
            }

            if( ReferenceEquals( this, obj ) )
            {
                return true;
            }

            if( obj.GetType() != typeof( CategorySelections ) )
            {
                return false;
            }

            return Equals( (CategorySelections)obj );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // An empty slot hashes as 0, and each step multiplies by 397 before XORing in the
                // next slot's hash.
                int result = ( CategorySelection1 != null ? CategorySelection1.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( CategorySelection2 != null ? CategorySelection2.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( CategorySelection3 != null ? CategorySelection3.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( CategorySelection4 != null ? CategorySelection4.GetHashCode() : 0 );
                return result;
            }
        }

        #endregion
    }

    public class Option
    {
        public string Name { get; private set; }
        public string ShortName { get; private set; }

        public Option( string name, string shortName )
        {
            Name = name;
            ShortName = shortName;
        }

        #region Equals methods

        public bool Equals( Option other )
        {
            if( other == null )
            {
                return false;
            }

            if( ReferenceEquals( this, other ) )
            {
                return true;
            }

            // Both strings are compared with string equality, and null equals null.
            return Equals( other.Name, Name ) && Equals( other.ShortName, ShortName );
        }

        public override bool Equals( object obj )
        {
            if( obj == null )
            {
                return false;
            }

            if( ReferenceEquals( this, obj ) )
            {
                return true;
            }

            // Exact type check, so a subclass instance never equals an Option.
            return obj.GetType() == typeof( Option ) && Equals( (Option)obj );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes Name and ShortName, the same fields Equals compares, with null counting as
                // 0.
                return ( ( Name != null ? Name.GetHashCode() : 0 ) * 397 ) ^ ( ShortName != null ? ShortName.GetHashCode() : 0 );
            }
        }

        #endregion
    }
}
