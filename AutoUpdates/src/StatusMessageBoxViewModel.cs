/*
 * Holds the state of a status message box: two messages, a progress value with its maximum and an
 * indeterminate flag, database count text with its visibility, and whether cancel is enabled. Each
 * setter stores its value, then calls the inherited OnPropertyChanged with the property's name. No
 * setter compares old and new values, so assigning an unchanged value still raises the call.
 */
using System.Windows;
using SoldaTix.MVVM;

namespace AutoUpdates
{
    public class StatusMessageBoxViewModel : ViewModelBase
    {
        #region Fields
        private string _databaseCountString;
        /// <summary>
        /// Starts collapsed, so the database count stays hidden until a caller sets
        /// DatabaseCountVisible.
        /// </summary>
        private Visibility _databaseCountVisible = Visibility.Collapsed;
        private bool _isCancelEnabled = true;
        /// <summary>
        /// Defaults to 100; Progress is an int while this maximum is a double.
        /// </summary>
        private double _maxValue = 100.0;
        private string _majorMessage;
        private string _minorMessage;
        private int _progress;
        private bool _progressIsIndeterminate;
        #endregion

        #region PublicProperties
        public string DatabaseCountString
        {
            get { return _databaseCountString; }
            set
            {
                _databaseCountString = value;
                // Each name string must match its property name exactly, so renaming a property
                // means updating its literal too.
                OnPropertyChanged("DatabaseCountString");
            }
        }
        public Visibility DatabaseCountVisible
        {
            get { return _databaseCountVisible; }
            set
            {
                _databaseCountVisible = value;
                OnPropertyChanged("DatabaseCountVisible");
            }
        }
        public bool IsCancelEnabled
        {
            get { return _isCancelEnabled; }
            set
            {
                _isCancelEnabled = value;
                OnPropertyChanged("IsCancelEnabled");
            }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                OnPropertyChanged("MaxValue");
            }
        }

        public string MajorMessage
        {
            get { return _majorMessage; }
            set
            {
                _majorMessage = value;
                OnPropertyChanged("MajorMessage");
            }
        }
        public string MinorMessage
        {
            get { return _minorMessage; }
            set
            {
                _minorMessage = value;
                OnPropertyChanged("MinorMessage");
            }
        }
        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }
        public bool ProgressIsIndeterminate
        {
            get { return _progressIsIndeterminate; }
            set
            {
                // Stored apart from Progress; setting this flag leaves Progress and MaxValue
                // unchanged.
                _progressIsIndeterminate = value;
                OnPropertyChanged("ProgressIsIndeterminate");
            }
        }
        #endregion
    }
}
