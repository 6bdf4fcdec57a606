using SoldaTix;
using SoldaTix.Utility;

namespace AutoUpdates
{
    /// <summary>
    /// Updates data on how to auto update.  Loads what is available on the server.
    /// </summary>
    public class AutoUpdateModel : IAutoUpdateModel
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public AutoUpdateModel()
        {
         
        }
    }
}
