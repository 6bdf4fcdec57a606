namespace Dalmelor
{
/// <summary>
/// Interface for a class which contains the information 
/// we need to run an external exe with a process.
/// </summary>
public interface IExternalProcessInfo
    {
    /// <summary>
    /// Path and name come separately and have no setters, so the implementer fixes both.
    /// </summary>
    string ExternalProcessPath { get; }
    string ExternalProcessName { get; }
    }
}
