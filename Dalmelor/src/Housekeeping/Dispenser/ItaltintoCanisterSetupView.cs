/*
 * Italtinto canister setup window. It is owned by the main window and sized 4 pixels smaller in
 * each direction, its interface members forward to Window.ShowDialog and Close, and a left mouse
 * press drags it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dalmelor.Housekeeping.Dispenser
{
    public partial class ItaltintoCanisterSetupView : Window, IItaltintoCanisterSetupView
    {
        public ItaltintoCanisterSetupView()
        {
            InitializeComponent();

            Owner = MainWindow.Instance;
            Width = Owner.ActualWidth - 4;
            Height = Owner.ActualHeight - 4;
        }

        #region IView implementation

        Nullable<bool> IItaltintoCanisterSetupView.ShowDialog()
        {
            return ShowDialog();
        }

        void IItaltintoCanisterSetupView.Close()
        {
            Close();
        }

        #endregion

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
