namespace RaimaNet.Dao
{
    /// <summary>
    /// Told of each record written, so a long database creation can show its progress.
    /// </summary>
    public interface IProgressReporter
    {
        void IncrementProgress();
    }
}
