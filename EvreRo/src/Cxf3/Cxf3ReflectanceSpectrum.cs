namespace EvreRo.Cxf3
{
    /// <summary>
    /// One reflectance curve of a CxF3 colour, measured under the colour specification it names.
    /// </summary>
    public class Cxf3ReflectanceSpectrum
    {
        public string Name { get; private set; }
        public double[] ReflectanceValues { get; private set; }
        public string ColorSpecification { get; private set; }

        public Cxf3ReflectanceSpectrum(string name, double[] reflectanceValues, string colorSpecification)
        {
            Name = name;
            ReflectanceValues = reflectanceValues;
            ColorSpecification = colorSpecification;
        }
    }
}
