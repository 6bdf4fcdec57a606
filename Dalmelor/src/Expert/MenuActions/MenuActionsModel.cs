/*
 * Reads the expert menu settings through ISettingsWrapper and acts on them. It reports which menu
 * items, and which of three external application slots, should be shown, and it starts or brings
 * forward the external application of a slot. Slots are addressed by index 0 to 2, which map to
 * the settings numbered 1 to 3; any other index throws ApplicationException. The constructor
 * subscribes to the wrapper's PropertyChanged, and a change to any listed property name is passed
 * on as MenuActionPropertyChanged so listeners can reread the state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using DragDropListBox;
using Dalmelor.Capsure;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.Expert.MenuActions
{
    public class MenuActionsModel : IMenuActionsModel
    {
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IFileUtils _fileUtils;
        private readonly CapsureRetrieverLauncher _capsureRetrieverLauncher;
        private readonly ICapsureListener _capsureListener;
        public event Action MenuActionPropertyChanged;

        /// <summary>
        /// These names are compared exactly against PropertyName; a change to any other setting,
        /// such as DefaultColorHarmonySourcePartNumber, raises no MenuActionPropertyChanged.
        /// </summary>
        readonly IList<string> _menuActionProperties =
            new List<string>
                {
                    "CustomButton1Name",
                    "CustomButton2Name",
                    "CustomButton3Name",
                    "ExternalButton1Checked",
                    "ExternalButton2Checked",
                    "ExternalButton3Checked",
                    "CustomButton1Path",
                    "CustomButton2Path",
                    "CustomButton3Path",
                    "ToolsTips",
                    "ColorHarmony",
                    "CAPSURE_SYNC_CHECKED"
                };

        public MenuActionsModel(ISettingsWrapper settingsWrapper, IFileUtils fileUtils,
            CapsureRetrieverLauncher capsureRetrieverLauncher, ICapsureListener capsureListener)
        {
            _settingsWrapper = settingsWrapper;
            _fileUtils = fileUtils;
            _capsureRetrieverLauncher = capsureRetrieverLauncher;
            _capsureListener = capsureListener;
            _settingsWrapper.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// This overload supplies a new FileUtils for the file-existence check.
        /// </summary>
        public MenuActionsModel(ISettingsWrapper settingsWrapper, CapsureRetrieverLauncher capsureRetrieverLauncher, ICapsureListener capsureListener) : this(settingsWrapper, new FileUtils(), capsureRetrieverLauncher, capsureListener)
        {
        }

        /// <summary>
        /// An out-of-range index throws from CreateExternalApplication before any process lookup
        /// happens.
        /// </summary>
        public void StartExternalApplication(int applicationIndex)
        {
            IExternalProcessInfo externalProcessInfo = CreateExternalApplication(applicationIndex);
            if (externalProcessInfo != null)
                StartExternalExecutable(externalProcessInfo);
        }

        public void LaunchCapsureColorSelection()
        {
            _capsureRetrieverLauncher.LaunchCapsureMeasurementListWindow(_capsureListener);
        }

        public bool PaintTipsVisible
        {
            get { return _settingsWrapper.ToolsTips; }
        }

        public bool ColorHarmonyVisible
        {
            get { return _settingsWrapper.ColorHarmony; }
        }

        public bool CapsureVisible
        {
            get { return _settingsWrapper.CapsureSyncChecked; }
        }

        /// <summary>
        /// Counts the slots that pass GetExternalApplicationVisibleForIndex. Example: slot 1
        /// checked with path and name, slot 2 checked but with an empty path, and slot 3 unchecked
        /// gives 0+1+0+0 = 1.
        /// </summary>
        public int GetNumberOfVisibleExternalApplications()
        {
            return 0
                   + (GetExternalApplicationVisibleForIndex(0) ? 1 : 0)
                   + (GetExternalApplicationVisibleForIndex(1) ? 1 : 0)
                   + (GetExternalApplicationVisibleForIndex(2) ? 1 : 0);
        }

        /// <summary>
        /// A slot is visible only when its checkbox setting is on and both its path and its name
        /// are not empty.
        /// </summary>
        public bool GetExternalApplicationVisibleForIndex(int applicationIndex)
        {
            switch (applicationIndex)
            {
                case 0:
                    return _settingsWrapper.ExternalButton1Checked && !_settingsWrapper.CustomButton1Path.IsEmpty() && !_settingsWrapper.CustomButton1Name.IsEmpty();
                case 1:
                    return _settingsWrapper.ExternalButton2Checked && !_settingsWrapper.CustomButton2Path.IsEmpty() && !_settingsWrapper.CustomButton2Name.IsEmpty();
                case 2:
                    return _settingsWrapper.ExternalButton3Checked && !_settingsWrapper.CustomButton3Path.IsEmpty() && !_settingsWrapper.CustomButton3Name.IsEmpty();
                default:
                    throw new ApplicationException("The external application of index " + applicationIndex + " is not supported.");
            }
        }

        /// <summary>
        /// Returns the stored name without checking whether the slot is visible.
        /// </summary>
        public string GetExternalApplicationNameForIndex(int applicationIndex)
        {
            switch (applicationIndex)
            {
                case 0:
                    return _settingsWrapper.CustomButton1Name;
                case 1:
                    return _settingsWrapper.CustomButton2Name;
                case 2:
                    return _settingsWrapper.CustomButton3Name;
                default:
                    throw new ApplicationException("The external application of index " + applicationIndex + " is not supported.");
            }
        }

        /// <summary>
        /// Harmony counts as available when a default source part number is set; null and empty
        /// both mean unavailable.
        /// </summary>
        public bool IsHarmonyAvailable
        {
            get
            {
                return !string.IsNullOrEmpty(_settingsWrapper.DefaultColorHarmonySourcePartNumber);
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_menuActionProperties.Contains(args.PropertyName))
                ActionHelper.FireAction(MenuActionPropertyChanged);
        }

        /// <summary>
        /// If a process with the given name is already running, the first match is brought to the
        /// foreground instead of starting a second copy. Otherwise the path must exist as a file,
        /// or an Exception carrying the name and the localized not-installed text is thrown.
        /// </summary>
        private void StartExternalExecutable(IExternalProcessInfo externalProcessInfo)
        {
            // GetProcessesByName matches by process name, so an empty array means no instance is
            // running.
            Process[] processesWithExecutable = Process.GetProcessesByName(externalProcessInfo.ExternalProcessName);
            if (0 == processesWithExecutable.Length)
            {
                if (!_fileUtils.FileExist(externalProcessInfo.ExternalProcessPath))
                    throw new Exception(externalProcessInfo.ExternalProcessName + " " + Strings.ExtAppNotInstalled);

                Process.Start(externalProcessInfo.ExternalProcessPath);
            }
            else
            {
                Process extProcess = processesWithExecutable[0];
                Utilities.BringToForeground(extProcess.MainWindowHandle);
            }
        }

        /// <summary>
        /// Wraps the slot's configured path and name, using the same index mapping as the
        /// visibility and name lookups.
        /// </summary>
        private IExternalProcessInfo CreateExternalApplication(int index)
        {
            switch (index)
            {
                case 0:
                    return new ExternalProcessInfo(_settingsWrapper.CustomButton1Path, _settingsWrapper.CustomButton1Name);
                case 1:
                    return new ExternalProcessInfo(_settingsWrapper.CustomButton2Path, _settingsWrapper.CustomButton2Name);
                case 2:
                    return new ExternalProcessInfo(_settingsWrapper.CustomButton3Path, _settingsWrapper.CustomButton3Name);
                default:
                    throw new ApplicationException("The external application of index " + index + " is not supported.");
            }
        }
    }
}
