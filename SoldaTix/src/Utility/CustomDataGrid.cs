using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;

namespace SoldaTix.Utility
{
    /// <summary>
    /// Replaces the built-in paste: the first field of each clipboard row is pasted down one fixed
    /// column, starting at the current row.
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
        private static readonly ILog Log;

        static CustomDataGrid()
        {
            // Overwrite the PASTE command for the DataGrid because it's an enormous pile of fail
            Log = LogManager.GetLogger(typeof(CustomDataGrid));

            // Registered once per type in the static constructor, so the binding covers every
            // CustomDataGrid instance.
            CommandManager.RegisterClassCommandBinding(
                typeof(CustomDataGrid),
                new CommandBinding(
                    ApplicationCommands.Paste,
                    OnExecutedPaste,
                    OnCanExecutePaste));
        }

        /// <summary>
        /// Static handlers forward to virtual methods so that subclasses can override them; any
        /// exception is logged at Info and swallowed.
        /// </summary>
        private static void OnCanExecutePaste(object target, CanExecuteRoutedEventArgs args)
        {
            try
            {
                ((CustomDataGrid)target).OnCanExecutePaste(args);
            }
            catch (Exception)
            {
                Log.Info("OnCanExecutePaste: Exception caught when pasting text in a grid...");
            }
        }

        /// <summary>
        ///     This virtual method is called when ApplicationCommands.Paste command query's its state.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnCanExecutePaste(CanExecuteRoutedEventArgs args)
        {
            // Paste is always enabled, whatever the selection or the clipboard content.
            args.CanExecute = true;
            args.Handled = true;
        }

        /// <summary>
        ///     Executed when the user uses the paste keyboard shortcut (CTRL+V).
        /// </summary>
        /// <param name="target">The DataGrid that is the subject of the Paste command.</param>
        /// <param name="args">Event arguments.</param>
        private static void OnExecutedPaste(object target, ExecutedRoutedEventArgs args)
        {
            try
            {
                ((CustomDataGrid)target).OnExecutedPaste(args);
            }
            catch (Exception)
            {
                Log.Info("OnExecutedPaste: Exception caught when pasting text in a grid...");
            }
        }

        /// <summary>
        ///     This virtual method is called when ApplicationCommands.Paste command is executed.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnExecutedPaste(ExecutedRoutedEventArgs args)
        {
            try
            {
                List<string[]> clipboardData = ClipboardHelper.ParseClipboardData();
                if (clipboardData == null)
                {
                    return;
                }
                if (clipboardData.Count < 1)
                {
                    return;
                }
                // Always targets the column at display index 4, regardless of the current cell's
                // column; a grid with fewer columns throws, and the error is logged below.
                DataGridColumn humanReviewCol = ColumnFromDisplayIndex(4);

                int startIndex = -1;
                // find the start of the edited cell in the collection
                for (int i = 0; i < Items.Count; i++)
                {
                    // Compares item objects by reference.
                    if (Items[i] == CurrentCell.Item)
                    {
                        startIndex = i;
                        break;
                    }
                }

                // could not match the current cell
                if (startIndex == -1)
                {
                    return;
                }

                // if the clipboard data is too long for the existing number of rows then return
                if (startIndex + clipboardData.Count > Items.Count)
                {
                    return;
                }

                // do the paste
                for (int i = 0; i < clipboardData.Count; i++)
                {
                    // Only the first field of each clipboard row is used.
                    var pasteText = clipboardData[i][0];

                    humanReviewCol.OnPastingCellClipboardContent(Items[i + startIndex], pasteText);
                }
            }
            catch (Exception)
            {
                Log.Info("OnExecutedPaste 2: Exception caught when pasting text in a grid...");
            }
        }
    }
}
