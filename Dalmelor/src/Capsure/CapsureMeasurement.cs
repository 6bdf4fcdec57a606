/*
 * Holds one measurement read from the sync file: identifiers, dates, text and audio tags, the CIE
 * L, a, b values kept as the file's strings, the derived hex color and its fandeck.
 */
using System;

namespace Dalmelor.Capsure
{
    public class CapsureMeasurement
    {
        public String Id { get; set; }
        public String ColorName { get; set; }
        public String CreationDate { get; set; }
        public DateTime MeasureDate { get; set; }
        public String DisplayedDate { get; set; }
        public String TextTag { get; set; }
        public String AudioFile { get; set; }
        public String L { get; set; }
        public String A { get; set; }
        public String B { get; set; }
        public String ARGB { get; set; }
        public String FandeckId { get; set; }
        public String FandeckName { get; set; }
        public Guid FandeckGuid { get; set; }

        /// <summary>
        /// Flags that are true only when the tag or the audio file name is non-empty.
        /// </summary>
        public bool TextTagVisible { get { return !String.IsNullOrEmpty(TextTag); } }
        public bool AudioIconVisible { get { return !String.IsNullOrEmpty(AudioFile); } }

        /// <summary>
        /// Leaves out ARGB, DisplayedDate and FandeckGuid.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id: {0}, ColorName: {1}, CreationDate: {2}, MeasureDate: {3}, TextTag: {4}, AudioFile: {5}, L: {6}, A: {7}, B: {8}, FandeckId: {9}, FandeckName: {10}", Id, ColorName, CreationDate, MeasureDate, TextTag, AudioFile, L, A, B, FandeckId, FandeckName);
        }
    }
}
