using System.Linq;

namespace InstrumentDrivers.SP52
{
    /// <summary>
    /// Display name of a sample stored on a portable instrument: the location (job) name, where the
    /// instrument keeps one, followed by the sample name.
    /// </summary>
    public class FullSampleName
    {
        public string Name { get; private set; }
        public string Location { get; private set; }
        public int SampleType { get; private set; }

        public FullSampleName(string name, int sampleType) : this(name, null, sampleType)
        {
        }

        public FullSampleName(string name, string location, int sampleType)
        {
            Name = name;
            Location = location;
            SampleType = sampleType;
        }

        public string BuildFullSampleName()
        {
            return string.Join(" ", new[] { Location, Name }.Where(part => !string.IsNullOrEmpty(part)));
        }
    }
}
