/*
 * Backs a two-list editor that moves items between an enabled and a disabled list for one of two
 * databases, chosen through SelectedDBType. Four collections are held, one enabled/disabled pair
 * per database, and the public list properties route every read and write to the pair that matches
 * the current selection, passing each set on to the model. The view's code-behind pushes reordered
 * items in through SaveLists and column-header clicks through SortLists, while the enable-all and
 * disable-all commands rebuild a pair from the model's full list. Each operation that replaces or
 * empties a collection then raises change notifications for both list properties so the bindings
 * re-read them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using SoldaTix.MVVM;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping 
{
    internal class ColorCollectionSetupViewModel : ViewModelBase
    {
        //fields
        private readonly ColorCollectionSetupModel _model;
        private ObservableCollection<ColorCollectionListItem> _enabledColorCollectionList;
        private ObservableCollection<ColorCollectionListItem> _disabledColorCollectionList;
        private ObservableCollection<ColorCollectionListItem> _enabledPaintLineList;
        private ObservableCollection<ColorCollectionListItem> _disabledPaintLineList;
        private RelayCommand _sortCommand;
        private RelayCommand _enableAllCommand;
        private RelayCommand _disableAllCommand;
        /// <summary>
        /// Sort direction used by the next header click on each list; both start false, so the
        /// first click on either list sorts descending.
        /// </summary>
        private bool _isEnabledListAsc;
        private bool _isDisabledListAsc;
        /// <summary>
        /// Until SelectedDBType is set this keeps the enum's default value, and that value decides
        /// which pair the list properties expose.
        /// </summary>
        private CollectionType _selectedDbType;
        private string _disabledListLabelText;
        private string _enabledListLabelText;
        public ColorCollectionSetupViewModel(ColorCollectionSetupModel model)
        {
            _model = model;
            // Both pairs are seeded from the model so the view can switch databases without
            // reloading.
            _enabledColorCollectionList = _model.EnabledColorCollectionList;
            _disabledColorCollectionList = _model.DisabledColorCollectionList;
            _enabledPaintLineList = _model.EnabledPaintLineList;
            _disabledPaintLineList = _model.DisabledPaintLineList;
            // Starting labels match the texts SelectedDBType assigns for CollectionType.Color.
            _disabledListLabelText = Strings.DisabledListLabelColorCollectionText;
            _enabledListLabelText = Strings.EnabledListLabelColorCollectionText;
        }

        //database selection
        public ObservableCollection<ColorCollectionListItem> DisabledColorCollectionList
        {
            // Any selection other than CollectionType.Color yields the paint-line pair; the setter
            // below applies the same rule when choosing which field and model property to replace.
            get { return _selectedDbType == CollectionType.Color ? _disabledColorCollectionList : _disabledPaintLineList; }
            set
            {
                if (_selectedDbType == CollectionType.Color)
                {
                    _disabledColorCollectionList = value;
                    _model.DisabledColorCollectionList = _disabledColorCollectionList;
                    return;
                }
                _disabledPaintLineList = value;
                _model.DisabledPaintLineList = _disabledPaintLineList;
            }
        }

        public ObservableCollection<ColorCollectionListItem> EnabledColorCollectionList
        {
            get { return _selectedDbType == CollectionType.Color ? _enabledColorCollectionList : _enabledPaintLineList; }
            set
            {
                if (_selectedDbType == CollectionType.Color)
                {
                    _enabledColorCollectionList = value;
                    _model.EnabledColorCollectionList = _enabledColorCollectionList;
                    return;
                }
                _enabledPaintLineList = value;
                _model.EnabledPaintLineList = _enabledPaintLineList;
            }
        }

        //called when items have been dragged and dropped in either list, to save
        public void SaveLists(ItemCollection items, bool isEnableList)
        {
            // A fresh collection is built rather than reusing the ItemCollection, so the stored
            // list holds the items in the order the ListView shows after a drag and drop.
            var list = new ObservableCollection<ColorCollectionListItem>();
            foreach (var item in items)
            {
                // The cast assumes every displayed item is a ColorCollectionListItem; any other
                // item type throws InvalidCastException.
                list.Add((ColorCollectionListItem)item);
            }
            // Assigning through the properties lets the current database selection decide which
            // pair, and which model list, receives the new order.
            if (isEnableList)
            {
                EnabledColorCollectionList = list;
                return;
            }
            DisabledColorCollectionList = list;
        }

        internal void OnEnableAll()
        {
            if (_selectedDbType == CollectionType.Color)
            {
                // The enabled side is replaced by the model's complete list for the selected
                // database, and the disabled side is emptied in place.
                _enabledColorCollectionList = _model.GetAllColorCollectionList(CollectionType.Color);
                _disabledColorCollectionList.Clear();
            }
            else
            {
                _enabledPaintLineList = _model.GetAllColorCollectionList(CollectionType.Paint);
                _disabledPaintLineList.Clear();
            }
            // Both notifications are raised because both sides changed and the bindings only see
            // the new enabled instance after re-reading the getter.
            OnPropertyChanged("EnabledColorCollectionList");
            OnPropertyChanged("DisabledColorCollectionList");
        }

        internal void OnDisableAll()
        {
            if (_selectedDbType == CollectionType.Color)
            {
                // Mirror of OnEnableAll: the disabled side takes the complete list and the enabled
                // side is emptied.
                _disabledColorCollectionList = _model.GetAllColorCollectionList(CollectionType.Color);
                _enabledColorCollectionList.Clear();
            }
            else
            {
                _disabledPaintLineList = _model.GetAllColorCollectionList(CollectionType.Paint);
                _enabledPaintLineList.Clear();
            }
            OnPropertyChanged("EnabledColorCollectionList");
            OnPropertyChanged("DisabledColorCollectionList");
        }

        internal void OnSort()
        {
        }

        //relay commands
        public ICommand EnableAllCommand
        {
            get
            {
                // Each command is created on first access and cached, so the view always binds to
                // the same instance.
                return _enableAllCommand ?? (_enableAllCommand = new RelayCommand(param => OnEnableAll()));
            }
        }

        public ICommand DisableAllCommand
        {
            get
            {
                return _disableAllCommand ?? (_disableAllCommand = new RelayCommand(param => OnDisableAll()));
            }
        }

        public ICommand SortCommand
        {
            get
            {
                return _sortCommand ?? (_sortCommand = new RelayCommand(param => OnSort()));
            }
        }

        //list sorting by column
        public void SortLists(string listName, string sortBy)
        {
            var sorted = new ObservableCollection<ColorCollectionListItem>();
            ObservableCollection<ColorCollectionListItem> sortList;
            bool isAsc;
            // listName must match the enabled ListView's name exactly; any other name, including a
            // misspelt one, sorts the disabled list.
            if (listName.Equals("EnabledColorCollectionListView"))
            {
                sortList = _selectedDbType == CollectionType.Color ? _enabledColorCollectionList : _enabledPaintLineList;
                isAsc = _isEnabledListAsc;
            }
            else
            {
                sortList = _selectedDbType == CollectionType.Color ? _disabledColorCollectionList : _disabledPaintLineList;
                isAsc = _isDisabledListAsc;
            }
            IEnumerable<ColorCollectionListItem> sortedList;
            // For example, the first click on the enabled list's "Number" header finds
            // _isEnabledListAsc false and orders by Part descending; the flag then flips, so a
            // second click orders by Part ascending.
            if (isAsc)
            {
                // Only the header text "Number" sorts by Part; every other header text sorts by
                // CollectionName.
                sortedList = sortBy.Equals("Number")
                                 ? sortList.OrderBy(db => db.Part)
                                 : sortList.OrderBy(db => db.CollectionName);
            }
            else
            {
                sortedList = sortBy.Equals("Number")
                                 ? sortList.OrderByDescending(db => db.Part)
                                 : sortList.OrderByDescending(db => db.CollectionName);
            }

            // The sorted items are copied into a new collection so the list can be rebound with
            // the new order.
            foreach (var item in sortedList)
            {
                sorted.Add(item);
            }
            if (listName.Equals("EnabledColorCollectionListView"))
            {
                // Only the clicked list's direction flips, so the two lists alternate
                // independently.
                _isEnabledListAsc = !_isEnabledListAsc;
                if (_selectedDbType == CollectionType.Color)
                {
                    _enabledColorCollectionList = sorted;
                }
                else
                {
                    _enabledPaintLineList = sorted;
                }
            }
            else
            {
                _isDisabledListAsc = !_isDisabledListAsc;
                if (_selectedDbType == CollectionType.Color)
                {
                    _disabledColorCollectionList = sorted;
                }
                else
                {
                    _disabledPaintLineList = sorted;
                }
            }
            // Both notifications are raised even though only one list was re-sorted; the other
            // getter returns the same instance as before.
            OnPropertyChanged("EnabledColorCollectionList");
            OnPropertyChanged("DisabledColorCollectionList");
        }

        //selection of database to edit, color collection or paint line
        public int SelectedDBType
        {
            get { return (int) _selectedDbType; }
            set
            {
                // The int from the view is cast directly to CollectionType, and every non-Color
                // value is treated as the paint-line database.
                _selectedDbType = (CollectionType)value;
                if (_selectedDbType == CollectionType.Color)
                {
                    EnabledListLabelText = Strings.EnabledListLabelColorCollectionText;
                    DisabledListLabelText = Strings.DisabledListLabelColorCollectionText;
                }
                else
                {
                    EnabledListLabelText = Strings.EnabledListLabelPaintLineDatabaseText;
                    DisabledListLabelText = Strings.DisabledListLabelPaintLineDatabaseText;
                }
                // Raising the list properties here makes the view switch to the pair for the newly
                // selected database.
                OnPropertyChanged("DisabledListLabelText");
                OnPropertyChanged("EnabledListLabelText");
                OnPropertyChanged("EnabledColorCollectionList");
                OnPropertyChanged("DisabledColorCollectionList");
            }
        }

        public string EnabledListLabelText
        {
            get { return _enabledListLabelText; }
            set
            {
                _enabledListLabelText = value;
                OnPropertyChanged("EnabledListLabelText");
            }
        }

        public string DisabledListLabelText
        {
            get { return _disabledListLabelText; }
            set
            {
                _disabledListLabelText = value;
                OnPropertyChanged("DisabledListLabelText");
            }
        }
    }
}
