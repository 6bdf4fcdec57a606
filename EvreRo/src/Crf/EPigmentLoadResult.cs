namespace EvreRo.Crf
{
    /// <summary>
    /// The result of loading a pigment, used to report a meaningful status
    /// back up to the ISessionAdapter (which will then communicate the 
    /// meaningful status to the MatchMaker interface).
    /// </summary>
    internal enum EPigmentLoadResult
    {
        /// <summary>
        /// The pigment passed validation and was added to the formula.
        /// </summary>
        Ok,
        /// <summary>
        /// The pigment was not added due to an invalid quantity (probably 
        /// due to not being able to convert the Ounces and Shots to a double).
        /// </summary>
        InvalidQuantity,
        /// <summary>
        /// The pigment name could not be found.
        /// </summary>
        InvalidName,
        /// <summary>
        /// An unknown error occurred.
        /// </summary>
        Error
    }
}
