using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SoldaTix.Utility
{
    public static class ClipboardHelper
    {
        /// <summary>
        /// The clipboard text as rows of tab-separated cells (as spreadsheets copy them); null when
        /// the clipboard holds no text.
        /// </summary>
        public static List<string[]> ParseClipboardData()
        {
            if (!Clipboard.ContainsText())
            {
                return null;
            }
            return Clipboard.GetText()
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(row => row.Split('\t'))
                .ToList();
        }
    }
}
