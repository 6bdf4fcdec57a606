namespace Dalmelor.Activation
{
/// <summary>
/// An interface for the license status model.
/// </summary>
public interface ILicenseStatusModel
    {
    /// <summary>
    /// Gets the instructions.
    /// </summary>
    /// <returns>A string with instructions.</returns>
    string GetInstructions();

    /// <summary>
    /// Determines whether the trial is available.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if trial is available; otherwise, <c>false</c>.
    /// </returns>
    bool IsTrialAvailable();

    /// <summary>
    /// Determines whether the application is activated.
    /// </summary>
    /// <returns><c>true</c> if the application is activated; otherwise, <c>false</c>.</returns>
    bool IsActivated();

    /// <summary>
    /// Launches the activation program.
    /// </summary>
    void LaunchActivation();
    }
}
