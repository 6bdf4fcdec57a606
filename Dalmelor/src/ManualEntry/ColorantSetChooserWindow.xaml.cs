/*
 * Shows a modal, draggable chooser sized just inside the main window. Its view model lists the
 * colorant sets and writes each selection straight into the formula editor model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalmelor.Housekeeping.Dispenser;
using SoldaTix.MVVM;

namespace Dalmelor.ManualEntry
{
	/// <summary>
	/// Interaction logic for ColorantSetChooserWindow.xaml
	/// </summary>
	public partial class ColorantSetChooserWindow : Window
	{
		public ColorantSetChooserWindow()
		{
			InitializeComponent();
			// Size is taken from the owner's current rendered size, 4 pixels smaller in each
			// direction, so MainWindow.Instance must be set first.
			Owner = MainWindow.Instance;
			Width = Owner.ActualWidth - 4;
			Height = Owner.ActualHeight - 4;
		}

		private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}
	}

	class ColorantSetChooserWindowViewModel : ViewModelBase
	{
		public SmartObservableCollection<ColorantSet> AvailableColorantSets { get; set; }

		private IColorantSet _selectedColorantSetItem;

		private IFormulaEditorModel _model;

		public ColorantSetChooserWindowViewModel(IColorantSets colorantSets, IFormulaEditorModel model)
		{
			AvailableColorantSets = new SmartObservableCollection<ColorantSet>();
			_model = model;
			// With null colorant sets the list stays empty.
			if (colorantSets != null)
				AvailableColorantSets.AddRange(colorantSets.LoadColorantSets());
		}

		public IColorantSet SelectedColorantSetItem
		{
			get { return _selectedColorantSetItem; }
			set
			{
				_selectedColorantSetItem = value;

				// The model is updated on every assignment, including null, so closing the dialog
				// needs no separate commit.
				if (_model != null)
					_model.SelectedColorantSet = value;
				
				OnPropertyChanged("SelectedColorantSetItem");
			}
		}
	}
}
