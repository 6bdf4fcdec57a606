/*
 * Describes one colorant by display name, name, id, a base flag, a numeric id and an RGB text.
 * Equality and hashing depend only on Name.
 */
namespace EvreRo.iMatch
{
    public class IFSColorant
    {
        public string DisplayName { get; private set; }
        public string Name { get; private set; }
        public string Id { get; private set; }
        public string RGB { get; set; }
        public bool IsBase { get; private set; }
        public int IdNumber { get; private set; }

        public IFSColorant(string displayName, string name, string id, bool isBase, int idNumber)
        {
            DisplayName = displayName;
            Name = name;
            Id = id;
            // RGB starts as an empty string rather than null and is the only property settable
            // after construction.
            RGB = string.Empty;
            
            IsBase = isBase;
            IdNumber = idNumber;
        }

        #region MyRegion
        /// <summary>
        /// Two colorants with the same Name are equal even when Id, DisplayName or IdNumber differ.
        /// GetHashCode also uses only Name, so such colorants collapse together in hashed sets and
        /// dictionary keys.
        /// </summary>
        public bool Equals(IFSColorant other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.Name, Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type, so an instance of a subclass never equals an IFSColorant.
            return obj.GetType() == typeof(IFSColorant) && Equals((IFSColorant)obj);
        }

        public override int GetHashCode()
        {
            return Name != null ? Name.GetHashCode() : 0;
        }
        #endregion
    }
}
