/*
 * Builds and persists the enabled and disabled lists of color collections and paint lines for a
 * setup screen. The constructor loads the installed collections and paint lines from the two
 * factories, then resolves the stored setting strings into enabled and disabled subsets drawn from
 * those installed lists. The public list properties return new ObservableCollections. The enabled
 * getters also append installed items that are in neither subset and write the result back to
 * settings, so reading them has a side effect. Setters write settings, save, and then rebuild the
 * matching subset from those settings. Color-link collections whose linked paint lines are
 * installed are left out of the color collection lists returned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SoldaTix;
using GalsaRio.CustomerFiles;

namespace Dalmelor.Housekeeping
{
    class ColorCollectionSetupModel : IColorCollectionSetupModel
    {
        /// <summary>
        /// Every collection the factory reports as installed. The enabled and disabled lists are
        /// filled only with items taken from this list.
        /// </summary>
        List<ColorCollectionListItem> _installedColorCollectionList;
        List<ColorCollectionListItem> _enabledColorCollectionList;
        List<ColorCollectionListItem> _disabledColorCollectionList;

        /// <summary>
        /// Installed paint lines. IsHiddenColorLinkDatabase also consults this list to decide
        /// whether a color-link collection is hidden.
        /// </summary>
        List<IDatabase> _installedPaintLineList;
        List<IDatabase> _enabedPaintLineList;
        List<IDatabase> _disabledPaintLineList;

        readonly ColorCollectionFactory _colorCollectionFactory;
        readonly PaintLineFactory _paintLineFactory;
        readonly ISettingsWrapper _settingsWrapper;

        public ColorCollectionSetupModel(ColorCollectionFactory colorCollectionFactory, PaintLineFactory paintLineFactory, ISettingsWrapper settingsWrapper)
        {
            _colorCollectionFactory = colorCollectionFactory;
            _paintLineFactory = paintLineFactory;
            _settingsWrapper = settingsWrapper;

            InitCollections();
        }

        /// <summary>
        /// The installed lists must be loaded before the Set methods run, because each Set method
        /// resolves stored settings by searching them. A setting that names a part that is not
        /// installed is skipped.
        /// </summary>
        void InitCollections()
        {
            _installedColorCollectionList = _colorCollectionFactory.GetAllColorCollectionsUnfilteredUnSorted();
            _installedPaintLineList = _paintLineFactory.GetAllPaintLinesUnfilteredUnSorted();

            _enabledColorCollectionList = new List<ColorCollectionListItem>();
            _disabledColorCollectionList = new List<ColorCollectionListItem>();

            _enabedPaintLineList = new List<IDatabase>();
            _disabledPaintLineList = new List<IDatabase>();

            SetEnabledCollection();
            SetDisabledCollection();

            SetEnabledPaintLine();
            SetDisabledPaintLine();
        }

        /// <summary>
        /// Each setting entry is either "part\ncollectionName" or a bare part. When the newline is
        /// past index 0, both halves must match an installed item; for example, "P7\nSpring" needs
        /// Part "P7" and CollectionName "Spring". Otherwise (no newline, or a newline at index 0),
        /// the whole string is compared with Part alone. The first match is added. Entries that
        /// match nothing are skipped, and a repeated entry adds its item again.
        /// </summary>
        void SetEnabledCollection()
        {
            _enabledColorCollectionList.Clear();

            foreach (var part in _settingsWrapper.EnabledColorCollectionColors)
            {
                var i = part.IndexOf('\n');

                if (i > 0)
                {
                    var partNum = part.Substring(0, i);
                    var collectionName = part.Substring(i + 1);
                    if (_installedColorCollectionList.Any(
                        colorCollection => (colorCollection.Part.Equals(partNum) && colorCollection.CollectionName.Equals(collectionName))))
                    {
                        _enabledColorCollectionList.Add(_installedColorCollectionList.First(
                            colorCollection => (colorCollection.Part.Equals(partNum) && colorCollection.CollectionName.Equals(collectionName))));
                    }
                }
                else if (_installedColorCollectionList.Any(
                    colorCollection => (colorCollection.Part.Equals(part))))
                {
                    _enabledColorCollectionList.Add(_installedColorCollectionList.First(
                        colorCollection => (colorCollection.Part.Equals(part))));
                }
            }
        }

        /// <summary>
        /// Uses the same parsing and first-match lookup as SetEnabledCollection, applied to the
        /// disabled setting.
        /// </summary>
        void SetDisabledCollection()
        {
            _disabledColorCollectionList.Clear();

            foreach (var part in _settingsWrapper.DisabledColorCollectionColors)
            {
                var i = part.IndexOf('\n');

                if (i > 0)
                {
                    var partNum = part.Substring(0, i);
                    var collectionName = part.Substring(i + 1);
                    if (_installedColorCollectionList.Any(
                        colorCollection => (colorCollection.Part.Equals(partNum) && colorCollection.CollectionName.Equals(collectionName))))
                    {
                        _disabledColorCollectionList.Add(_installedColorCollectionList.First(
                            colorCollection => (colorCollection.Part.Equals(partNum) && colorCollection.CollectionName.Equals(collectionName))));
                    }
                }
                else if (_installedColorCollectionList.Any(
                    colorCollection => (colorCollection.Part.Equals(part))))
                {
                    _disabledColorCollectionList.Add(_installedColorCollectionList.First(
                        colorCollection => (colorCollection.Part.Equals(part))));
                }
            }
        }

        void SetEnabledPaintLine()
        {
            _enabedPaintLineList.Clear();

            // Paint lines match on part only, and every installed line with that part is added.
            foreach (var partN in _settingsWrapper.EnabledPaintLines)
            {
                foreach (IDatabase temp in _installedPaintLineList.Where(cc => cc.Part.Equals(partN)))
                {
                    // Contains keeps a single copy of a line even when the setting repeats its
                    // part.
                    if (!_enabedPaintLineList.Contains(temp))
                        _enabedPaintLineList.Add(temp);
                }
            }
        }

        /// <summary>
        /// Mirrors SetEnabledPaintLine for the disabled setting, with the same duplicate check.
        /// </summary>
        void SetDisabledPaintLine()
        {
            _disabledPaintLineList.Clear();

            foreach (var partN in _settingsWrapper.DisabledPaintLines)
            {
                foreach (IDatabase temp in _installedPaintLineList.Where(cc => cc.Part.Equals(partN)))
                {
                    if (!_disabledPaintLineList.Contains(temp))
                        _disabledPaintLineList.Add(temp);
                }
            }
        }

        /// <summary>
        /// Any type other than Color returns the paint lines.
        /// </summary>
        public ObservableCollection<ColorCollectionListItem> GetAllColorCollectionList(CollectionType dbType)
        {
            if (dbType == CollectionType.Color)
            {
                // The Color path drops hidden color-link collections. The paint line path below
                // wraps every installed line without filtering.
                return GetAllColorCollectionList();
            }
            return GetAllPaintLinesList();
        }

        ObservableCollection<ColorCollectionListItem> GetAllColorCollectionList()
        {
            var colorCollections = new ObservableCollection<ColorCollectionListItem>();
            foreach (ColorCollectionListItem colorCollection in _installedColorCollectionList)
            {
                if (!IsHiddenColorLinkDatabase(colorCollection.Database))
                {
                    colorCollections.Add(colorCollection);
                }
            }
            return colorCollections;
        }

        /// <summary>
        /// A collection is hidden only when all three checks hold: its database is ColorLink, it
        /// has linked databases, and at least one linked part number matches an installed paint
        /// line. The checks short-circuit, so the linked part numbers are read only for color-link
        /// databases that report links.
        /// </summary>
        bool IsHiddenColorLinkDatabase(IDatabase dbItem)
        {
            return (dbItem.Type == EDatabaseType.ColorLink) && dbItem.HasLinkedDatabases && AreAnyLinkedDatabasesInstalled(dbItem.LinkedDatabasePartNumbers);
        }

        /// <summary>
        /// Returns false for an empty sequence. Part numbers are compared with Equals against each
        /// installed paint line.
        /// </summary>
        bool AreAnyLinkedDatabasesInstalled(IEnumerable<string> linkedDatabasePartNumbers)
        {
            return linkedDatabasePartNumbers.Any(
                partNumber => _installedPaintLineList.Any(
                    database => database.Part.Equals(partNumber)));
        }

        /// <summary>
        /// Creates a new list item around each installed paint line on every call, setting only
        /// Database.
        /// </summary>
        ObservableCollection<ColorCollectionListItem> GetAllPaintLinesList()
        {
            var paints = new ObservableCollection<ColorCollectionListItem>();
            foreach (IDatabase database in _installedPaintLineList)
            {
                paints.Add(new ColorCollectionListItem
                {
                    Database = database
                });
            }
            return paints;
        }

        public ObservableCollection<ColorCollectionListItem> EnabledColorCollectionList
        {
            get
            {
                var collections = new ObservableCollection<ColorCollectionListItem>();
                foreach (ColorCollectionListItem colorCollection in _enabledColorCollectionList)
                {
                    if (!IsHiddenColorLinkDatabase(colorCollection.Database))
                    {
                        collections.Add(colorCollection);
                    }
                }
                // Installed collections that are in neither the enabled nor the disabled list are
                // appended after the enabled ones, so a newly installed collection appears as
                // enabled by default.
                foreach (ColorCollectionListItem temp in _installedColorCollectionList.Where(
                    cc => (!_enabledColorCollectionList.Any(colorCollection => colorCollection == cc)) && (!_disabledColorCollectionList.Any(colorCollection => colorCollection == cc))))
                {
                    if (!IsHiddenColorLinkDatabase(temp.Database))
                    {
                        collections.Add(temp);
                    }
                }

                // Reading the property rewrites the enabled setting with this combined list and
                // saves it, but does not rebuild _enabledColorCollectionList. Hidden collections
                // are absent from what is saved.
                SaveColorCollectionProperties(collections);

                return collections;
            }
            set
            {
                // Settings are written first because SetEnabledCollection rebuilds the list by
                // parsing those stored strings.
                SaveColorCollectionProperties(value);
                SetEnabledCollection();
            }
        }

        public ObservableCollection<ColorCollectionListItem> DisabledColorCollectionList
        {
            get
            {
                var collections = new ObservableCollection<ColorCollectionListItem>();
                foreach (ColorCollectionListItem colorCollection in _disabledColorCollectionList)
                {
                    if (!IsHiddenColorLinkDatabase(colorCollection.Database))
                    {
                        collections.Add(colorCollection);
                    }
                }
                return collections;
            }

            set
            {
                // The stored collection is cleared and refilled in place, in the same
                // "part\ncollectionName" form that SetDisabledCollection parses. It is saved
                // before the rebuild.
                _settingsWrapper.DisabledColorCollectionColors.Clear();
                foreach (ColorCollectionListItem item in value)
                {
                    _settingsWrapper.DisabledColorCollectionColors.Add(item.Part + "\n" + item.CollectionName);
                }

                _settingsWrapper.Save();

                SetDisabledCollection();
            }
        }

        /// <summary>
        /// Replaces the enabled setting with a new StringCollection of "part\ncollectionName"
        /// strings and saves immediately. When Part is nonempty, every entry takes the two-part
        /// matching path when parsed back.
        /// </summary>
        void SaveColorCollectionProperties(IEnumerable<ColorCollectionListItem> values)
        {
            var stringCollection = new StringCollection();
            foreach (ColorCollectionListItem item in values)
            {
                stringCollection.Add(item.Part + "\n" + item.CollectionName);
            }

            _settingsWrapper.EnabledColorCollectionColors = stringCollection;
            _settingsWrapper.Save();
        }

        /// <summary>
        /// Unlike the color version, this reuses and refills the existing EnabledPaintLines
        /// collection with parts only. It then saves and raises the paint-line change notification
        /// through the settings wrapper.
        /// </summary>
        void SavePaintLineProperties(IEnumerable<ColorCollectionListItem> values)
        {
            var stringCollection = _settingsWrapper.EnabledPaintLines;
            stringCollection.Clear();
            foreach (ColorCollectionListItem item in values)
            {
                stringCollection.Add(item.Part);
            }
            _settingsWrapper.Save();
            _settingsWrapper.FirePaintLineListChanged();
        }

        public ObservableCollection<ColorCollectionListItem> EnabledPaintLineList
        {
            get
            {
                var lines = new ObservableCollection<ColorCollectionListItem>();

                if (_enabedPaintLineList != null)
                {
                    foreach (IDatabase temp in _enabedPaintLineList)
                    {
                        lines.Add(new ColorCollectionListItem() {Database = temp});
                    }
                }

                // Installed lines in neither list are appended, so new lines default to enabled.
                // The combined parts are then saved, and each read of this property fires the
                // paint-line change notification.
                foreach (IDatabase temp in _installedPaintLineList.Where(dbItem => !_enabedPaintLineList.Contains(dbItem) && !_disabledPaintLineList.Contains(dbItem)))
                {
                    lines.Add(new ColorCollectionListItem() { Database = temp });
                }
                SavePaintLineProperties(lines);
                return lines;
            }
            set
            {
                SavePaintLineProperties(value);
                // SetEnabledPaintLine rebuilds from the parts just saved, so every installed line
                // sharing a saved part becomes enabled.
                SetEnabledPaintLine();
            }
        }

        public ObservableCollection<ColorCollectionListItem> DisabledPaintLineList
        {
            get
            {
                var lines = new ObservableCollection<ColorCollectionListItem>();
                if (_disabledPaintLineList != null)
                {
                    foreach (IDatabase temp in _disabledPaintLineList)
                    {
                        lines.Add(new ColorCollectionListItem() { Database = temp });
                    }
                }
                return lines;
            }

            set
            {
                // The stored collection is cleared and refilled in place with parts only and then
                // saved. After that, the disabled list is rebuilt by matching those parts against
                // installed lines.
                _settingsWrapper.DisabledPaintLines.Clear();
                foreach (ColorCollectionListItem item in value)
                {
                    _settingsWrapper.DisabledPaintLines.Add(item.Part);
                }

                _settingsWrapper.Save();

                SetDisabledPaintLine();
            }
        }
    }
}
