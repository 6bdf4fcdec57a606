/*
 * Read-only view of a diagnostic's name and its service result DTO.
 */
using InstrumentDrivers.InstrumentDriverService;

namespace InstrumentDrivers
{
    public interface IDiagnosticResult
    {
        string DiagnosticName { get; }
        DiagnosticResultDTO ResultDto { get; }
    }
}
