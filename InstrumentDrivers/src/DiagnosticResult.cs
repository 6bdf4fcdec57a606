/*
 * Pairs a diagnostic's name with the service DTO that holds its outcome, and exposes both
 * read-only through IDiagnosticResult. ToString builds a one-line summary of the pass flags and
 * each extended-data entry. Equals and GetHashCode give value equality over the same two stored
 * fields, so equal results also hash alike.
 */
using System.Text;
using InstrumentDrivers.InstrumentDriverService;

namespace InstrumentDrivers
{
    public class DiagnosticResult : IDiagnosticResult
    {
        private readonly string _diagnosticName;
        private readonly DiagnosticResultDTO _resultDTO;

        public DiagnosticResult(string diagnosticName, DiagnosticResultDTO resultDto)
        {
            _diagnosticName = diagnosticName;
            _resultDTO = resultDto;
        }

        public string DiagnosticName
        {
            get { return _diagnosticName; }
        }

        public DiagnosticResultDTO ResultDto
        {
            get { return _resultDTO; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Name: ").Append(_diagnosticName).Append(" ");
            sb.Append("Passed: ").Append(ResultDto.testPassed).Append(" ");
            sb.Append("Passed Specified: ").Append(ResultDto.testPassedSpecified).Append(" ");
            sb.Append("ExtendedData: ");
            // Each extended-data string is followed by a space, so the summary always ends with a
            // trailing space.
            foreach (string element in ResultDto.extendedData)
            {
                sb.Append(element).Append(" ");
            }
            return sb.ToString();
        }

        public bool Equals(DiagnosticResult other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Static object.Equals treats two nulls as equal and otherwise defers to the DTO's own
            // Equals, which is reference equality unless that type overrides it.
            return Equals(other._diagnosticName, _diagnosticName) && Equals(other._resultDTO, _resultDTO);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The exact-type test means an instance of a derived class never equals a
            // DiagnosticResult, which keeps Equals symmetric.
            if (obj.GetType() != typeof(DiagnosticResult))
                return false;

            return Equals((DiagnosticResult)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null fields contribute 0. The name hash is multiplied by 397 before the XOR so
                // the two fields don't cancel each other, and unchecked lets the product wrap
                // instead of throwing.
                return ((_diagnosticName != null ? _diagnosticName.GetHashCode() : 0) * 397) ^ (_resultDTO != null ? _resultDTO.GetHashCode() : 0);
            }
        }
    }
}
