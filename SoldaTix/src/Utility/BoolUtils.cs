using System.Windows;

namespace SoldaTix.Utility
{
    public static class BoolUtils
    {
        /// <summary>
        /// Converts boolean to visibility string 
        /// </summary>
        /// <param name="input">True or false...</param>
        /// <returns>Visible or Hidden</returns>
        public static string ToVisibilityString(this bool input)
        {
            // Returns the Visibility enum names as text; false gives Hidden, which still reserves
            // layout space.
            return input ? "Visible" : "Hidden";
        }
    }
}
