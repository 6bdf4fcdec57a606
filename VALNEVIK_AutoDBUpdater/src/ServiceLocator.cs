namespace VALNEVIK_AutoDBUpdater
{
    /// <summary>
    /// Values the program's steps hand to each other for the life of the process.
    /// </summary>
    public class ServiceLocator
    {
        public static ServiceLocator Instance { get; } = new ServiceLocator();

        /// <summary>
        /// The customer's RSA key (XML with its private part), exported from the machine key container.
        /// </summary>
        public string RsaPpk { get; set; }
    }
}
