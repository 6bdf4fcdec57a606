namespace SoldaTix.ProductOptions
{
    /// <summary>
    /// A gloss reading: the measuring angle in degrees and the gloss units read at it. Compared by
    /// value.
    /// </summary>
    public class GlossValue
    {
        public float Angle { get; private set; }

        public float Value { get; private set; }

        public GlossValue(float angle, float value)
        {
            Angle = angle;
            Value = value;
        }

        /// <summary>
        /// A gloss with no reading: angle 0, value 0.
        /// </summary>
        public static GlossValue CreateEmptyGloss()
        {
            return new GlossValue(0, 0);
        }

        public override bool Equals(object obj)
        {
            var other = obj as GlossValue;
            return other != null && other.Angle.Equals(Angle) && other.Value.Equals(Value);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Angle.GetHashCode() * 397) ^ Value.GetHashCode();
            }
        }

        public override string ToString()
        {
            return string.Format("Angle: {0}, Value: {1}", Angle, Value);
        }
    }
}
