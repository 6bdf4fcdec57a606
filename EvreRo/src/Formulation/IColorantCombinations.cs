using System.Collections.Generic;
namespace EvreRo.Formulation
{
    /// <summary>
    /// Each getter returns the data loaded by the matching setter from a paint database path; call
    /// the setter before the getter.
    /// </summary>
    public interface IColorantCombinations
    {
        /// <summary>
        /// Returns a dictionary of colorant combinations (as strings.)
        /// </summary>
        /// <returns>TintBaseID, Dictionary<CanSizeTableID, Colorant List></CanSizeTableID></returns>
        System.Collections.Generic.IDictionary<string, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>>> GetAvoidColorantCombinations();
        /// <summary>
        /// Replaces the GetAvoidColorantCombinations() dictionary.
        /// </summary>
        /// <param name="paintDatabasePath"></param>
        void SetAvoidColorantCombinations(string paintDatabasePath);
        /// <summary>
        /// Returns a dictionary of colorant combinations (as strings.)
        /// </summary>
        /// <returns>TintBaseID, Dictionary<CanSizeTableID, Colorant List></CanSizeTableID></returns>
        System.Collections.Generic.IDictionary<string, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>>> GetNoColorantCombinations();
        /// <summary>
        /// Replaces the GetNoColorantCombinations() dictionary.
        /// </summary>
        /// <param name="paintDatabasePath"></param>
        void SetNoColorantCombinations(string paintDatabasePath);
        /// <summary>
        /// Returns the list of base assignemnts, in the COMCMFormulator friendly format.
        /// </summary>
        /// <returns>List of base assignments.</returns>
        System.Collections.Generic.List<string> GetBaseAssignments();
        /// <summary>
        /// Replaces the list of base assignemtns used by GetBaseAssignments().
        /// </summary>
        /// <param name="paintDatabasePath"></param>
        void SetBaseAssignments(string paintDatabasePath);
        /// <summary>
        /// returns the list different base strings, one for each brand and can size.
        /// </summary>
        /// <returns></returns>
        System.Collections.Generic.List<string> GetAvailableBases();
        /// <summary>
        /// sets teh list of strings containing the different base strings, one for each brand and can size.
        /// </summary>
        /// <param name="paintDatabasePath"></param>
        void SetAvailableBases(string paintDatabasePath);
    }
}
