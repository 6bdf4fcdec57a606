/*
 * Represents a colorant by name, id, volume percent, RGB text and density, and compares colorants
 * by id alone.
 */
namespace EvreRo.Cxf3
{
    public class Cxf3Colorant
    {
        public string Name { get; private set; }
        public string Id { get; private set; }
        public double PercentVolume { get; private set; }
        public string RGB { get; set; }
        public double Density { get; set; }


        public Cxf3Colorant(string name, double value, string id = "", string rgb = "")
        {
            Name = name;
            Id = id;
            PercentVolume = value;
            RGB = rgb;
        }

        public bool Equals(Cxf3Colorant other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Name, volume and the other fields are ignored, so two colorants with the same Id are
            // equal, and colorants built without an id all share the default empty Id.
            return Equals(other.Id, Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact type check means an instance of a derived class never equals a
            // Cxf3Colorant.
            if (obj.GetType() != typeof(Cxf3Colorant))
                return false;
            return Equals((Cxf3Colorant)obj);
        }

        public override int GetHashCode()
        {
            return (Id != null ? Id.GetHashCode() : 0);
        }
    }
}
