#region Using

using System;

#endregion

namespace SoldaTix
{
    /// <summary>
    /// Represents a color harmony identifier
    /// </summary>
    [Serializable]
    public class ColorHarmonySetting
    {
        /// <summary>
        /// Parameterless constructor kept for serializers that need one.
        /// </summary>
        public ColorHarmonySetting()
        {
        }

        public ColorHarmonySetting(string colorHarmonyName, bool iSEnabled)
        {
            ColorHarmonyName = colorHarmonyName;
            IsEnabled = iSEnabled;
        }

        /// <summary>
        /// Name of the harmony
        /// </summary>
        public string ColorHarmonyName { get; set; }

        /// <summary>
        /// State of the harmony (ie. on off)
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
