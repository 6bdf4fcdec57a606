/*
 * Code-behind for a window that hosts a measurement view. The window fills its owner, the main
 * window, restyles the view for a dark background and can be dragged. SetDataContext gives the
 * window the busy view model and the embedded view the measurement view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Dalmelor.Correction.Formula
{
    public partial class MeasureMistintWindow : IMeasureMistintWindow
    {
        public MeasureMistintWindow()
        {
            CommonInit();
        }

        private void CommonInit()
        {
            InitializeComponent();
            // Owner must be set before its size is read. The size is taken once: an 1280x800 owner
            // gives 1276x796, and later resizes of the owner are not followed.
            this.Owner = MainWindow.Instance;
            this.Width = this.Owner.ActualWidth - 4;
            this.Height = this.Owner.ActualHeight - 4;

            
            // set colors for dark background
            this.MeasurementView.optionTitle.Foreground = Brushes.White;
            MeasurementView.measureInstructions.Foreground = Brushes.White;
            MeasurementView.AveragingInstructions.Foreground = Brushes.White;

            // styles
            object obj = System.Windows.Application.Current.Resources["DarkButtonStyle"];
            // The as cast gives null if the resource is missing or is not a ControlTemplate. In
            // that case every button keeps its default look.
            ControlTemplate darkButtonTemplate = obj as ControlTemplate;
            if (darkButtonTemplate != null)
            {
                // Each button is checked on its own, so a missing one does not stop the others
                // from being restyled.
                if (this.MeasurementView.buttonMeasure != null)
                {
                    this.MeasurementView.buttonMeasure.Template = darkButtonTemplate;
                }
                if (this.MeasurementView.CalibrateButton != null)
                {
                    this.MeasurementView.CalibrateButton.Template = darkButtonTemplate;
                }
                if (this.MeasurementView.AcceptAveragedResultsButton != null)
                {
                    this.MeasurementView.AcceptAveragedResultsButton.Template = darkButtonTemplate;
                }
            }
        }

        private void UIElement_OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Pressing the left button on the bound element lets the user drag the whole window.
            this.DragMove();
        }

        public void SetDataContext(Measurement.MeasurementViewModel measurementViewModel, MeasureMistintBusyViewModel busyViewModel)
        {
            this.DataContext = busyViewModel;
            // Setting its own DataContext stops MeasurementView from inheriting the busy model
            // from the window.
            MeasurementView.DataContext = measurementViewModel;
        }

    }
}
