/*
 * Reads can sizes from INI data through an IINIReader and keeps them as a list that is built once,
 * at construction. Each numeric key from 0 to 49 is looked up in the "Can Names" section. Every
 * key with a non-empty name also has its volume read from "Can Volumes" and its short name from
 * "Short Can Names", and the key itself becomes the can's Number. The default index, in contrast,
 * is read again from "Settings" on every access.
 */
using System;
using System.Collections.Generic;
using SoldaTix.Utility;

namespace SoldaTix.CanSizes
{
    public class CanSizeINI : ICanSizeINI
    {
        private const string CanNames = "Can Names";
        private const string CanVolumes = "Can Volumes";
        private const string ShortCanNames = "Short Can Names";
        private const string Settings = "Settings";
        private const string DefaultCanSizes = "default can sizes";
        private const int MaxNumberCanSizes = 50;

        private readonly IINIReader _iniReader;
        /// <summary>
        /// Keys are formatted with en-US rather than the machine's regional settings, and the same
        /// culture is passed to ReadDouble for the volume.
        /// </summary>
        private static readonly System.Globalization.CultureInfo ParseCulture = new System.Globalization.CultureInfo("en-US");

        /// <summary>
        /// Leaves _iniReader and Cans null. Of the members that use them, only Cans is virtual and
        /// can be overridden.
        /// </summary>
        protected CanSizeINI() {  }  // for testing please don't use!

        public CanSizeINI(IINIReader iniReader)
        {
            _iniReader = iniReader;
            // Sorted by volume by default.
            Cans = LoadCans(true);
        }
        public CanSizeINI(IINIReader iniReader, bool isSorted)
        {
            _iniReader = iniReader;
            Cans = LoadCans(isSorted);
        }



        public virtual List<ICanSize> Cans { get; private set; }

        /// <summary>
        /// Returns -1 if there is not default can size.
        /// </summary>
        public int DefaultCanSizeIndex
        {
            get
            {
                // For example, "3" returns 3, while an empty value or text such as "abc" returns
                // -1. A parsed number is returned unchanged, without comparing it to Cans.Count.
                string iniDefaultCanSizeIndex = _iniReader.ReadString(Settings, DefaultCanSizes);

                if (StringUtils.IsEmpty(iniDefaultCanSizeIndex))
                    return -1;
                
                int defaultCanSizeIndex;
                if (Int32.TryParse(iniDefaultCanSizeIndex, out defaultCanSizeIndex))
                    return defaultCanSizeIndex;
                return -1;
            }
        }

        private List<ICanSize> LoadCans(bool isSorted)
        {
            var canList = new List<ICanSize>();
            // Keys may be sparse and gaps are skipped: with names only at 0 and 5, the list holds
            // two cans numbered 0 and 5. A key of 50 or higher is never read.
            for (int canSizeIndex = 0; canSizeIndex < MaxNumberCanSizes; canSizeIndex++)
            {
                string canKey = canSizeIndex.ToString(ParseCulture);
                string canName = _iniReader.ReadString(CanNames, canKey);
                // Only the name decides whether a slot exists. The volume and short name are read
                // for it whatever they contain.
                if (canName.Length != 0)
                {
                    double canVolume = _iniReader.ReadDouble(CanVolumes, canKey, ParseCulture);
                    string shortCanName = _iniReader.ReadString(ShortCanNames, canKey);
                    canList.Add(new CanSize(canName, shortCanName, (float)canVolume, canSizeIndex));
                }
            }
            if (isSorted)
            {
                // List.Sort is not stable, so cans with equal volumes can end up in either order.
                // Number still holds the original INI key.
                canList.Sort((a, b) => a.Volume.CompareTo(b.Volume));
            }

            return canList;
        }
    }
}
