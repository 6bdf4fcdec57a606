namespace SoldaTix.MVVM
{
   using System;

   /// <summary>
   /// Interface IWindow
   /// </summary>
    public interface IWindow
    {
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        Nullable<bool> ShowDialog();
    }
}
