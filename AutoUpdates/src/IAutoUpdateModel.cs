namespace AutoUpdates
{
    /// <summary>
    /// The model handed to the update view and status dialog.
    /// </summary>
    public interface IAutoUpdateModel
    {
    }
}
