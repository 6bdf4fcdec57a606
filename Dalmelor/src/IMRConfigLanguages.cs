namespace Dalmelor
{
/// <summary>
/// Simple interface to allow the exchange of information,
/// to what language is being selected.
/// </summary>
public interface IMRConfigLanguages
    {
    /// <summary>
    /// The language arrives as a plain string, and this interface enforces no format on it.
    /// </summary>
    void UpdateMRConfigLanguage(string selectedLanguage);
    }
}
