/*
 * Prepares and launches the external label designer program for printer setup, using the printer
 * and template choices held in the shared settings wrapper. The printer list comes from
 * IPrinterInfo, and the template list joins six built-in template names with the files found in
 * the label template directory. RunLabelDesigner builds a command line from the selected printer,
 * the selected template, the custom label title and the culture. It then checks that the
 * executable exists and starts it through the process factory. The selection state lives in
 * ISettingsWrapper, so this class keeps no copy of it between calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using EvreRo.Printer;

namespace Dalmelor.Housekeeping.Printer
{
    public class PrinterSetupModel : IPrinterSetupModel
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PrinterSetupModel));

        /// <summary>
        /// Read once in each constructor call to obtain the IFileUtils instance. Reassigning this
        /// static field affects only models constructed afterwards, wherever they are constructed.
        /// </summary>
        public static CreateFileUtilsDelegate CreateFileUtils = () => new FileUtils();

        private readonly IPrinterInfo _printerInfo;
        private readonly ISettingsWrapper _settings;
        private readonly IProcessFactory _processFactory;
        private readonly IFileUtils _fileUtils;

        /// <summary>
        /// The process factory is injected here, while the file utilities come from the static
        /// CreateFileUtils delegate.
        /// </summary>
        public PrinterSetupModel(IPrinterInfo printerInfo, ISettingsWrapper settingsWrapper, IProcessFactory processFactory)
        {
            _printerInfo = printerInfo;
            _settings = settingsWrapper;
            _processFactory = processFactory;
            _fileUtils = CreateFileUtils();
        }

        /// <summary>
        /// Convenience constructor that supplies a new ProcessFactory for launching the designer.
        /// </summary>
        public PrinterSetupModel(IPrinterInfo printerInfo, ISettingsWrapper settingsWrapper) : this(printerInfo, settingsWrapper, new ProcessFactory())
        {
            
        }

        public List<string> Printers
        {
            get { return _printerInfo.InstalledPrinters; }
        }

        public List<string> Templates
        {
            get
            {
                // A new list is built on every read. The six built-in template names from the
                // localized resources come first, then whatever FilesInDirectory returns for the
                // template directory, appended in its order. No duplicates are removed, so a file
                // named like a built-in entry is listed twice.
                List<string> labelDesignerTemplates = new List<string>{
                    Dalmelor.Properties.Strings.NarrowCustomLabelTemplate,
                    Dalmelor.Properties.Strings.NarrowStandardLabelTemplate,
                    Dalmelor.Properties.Strings.RoundedLandscapeLabelTemplate,
                    Dalmelor.Properties.Strings.RoundedPortraitLabelTemplate,
                    Dalmelor.Properties.Strings.WidePortraitLabelTemplate,
                    Dalmelor.Properties.Strings.WideStandardLabelTemplate};

                labelDesignerTemplates.AddRange(_fileUtils.FilesInDirectory(LabelDesignerTemplateDirectory));
                return labelDesignerTemplates;
            }
        }

        public string LabelDesignerTemplateDirectory
        {
            get { return _fileUtils.LabelTemplatesDirectory; }
        }

        /// <summary>
        /// The executable folder is a LabelDesigner subfolder of the running program's directory.
        /// The same folder is passed as the working directory when the designer starts.
        /// </summary>
        private string LabelDesignerExecutableDirectory
        {
            get { return Path.Combine(_fileUtils.GetExecutingDirectory(), "LabelDesigner"); }
        }

        public void RunLabelDesigner()
        {
            string labelDesignerArguments = LabelDesignerArguments;
            string fullpathToExec = Path.Combine(LabelDesignerExecutableDirectory, "lblDesigner.exe");

            // A missing executable is logged and then thrown to the caller as
            // FileNotFoundException, with the localized message carrying the full path; no process
            // is created.
            if(!_fileUtils.FileExist(fullpathToExec))
            {
                Log.Error(string.Format("Attempted to Launch LabelDesigner, but file does not exist at location[{0}]", fullpathToExec));
                throw new FileNotFoundException(string.Format(Dalmelor.Properties.Strings.LabelDesignerFileNotFound, fullpathToExec));
            }

            // StartInfo is assigned before Start. The method returns right after Start and keeps
            // no reference to the process object.
            IProcess designer = _processFactory.Create();
            designer.StartInfo = _processFactory.CreateStartInfo(
                fullpathToExec,
                labelDesignerArguments,
                LabelDesignerExecutableDirectory
                );

            designer.Start();
        }

        /// <summary>
        /// The command line is built in a fixed order: /p printer, /t template and /c custom title,
        /// each optional and followed by a space, then /l with the two-letter culture name. Because
        /// /l is always appended, the result is never empty. Each optional value is trimmed, has
        /// embedded double quotes escaped as backslash-quote, and is passed to
        /// StringUtils.AddToFrontAndBack with a double quote. Example: printer Label "A" with no
        /// template and no title gives /p with the escaped name Label \"A\" handed to that call,
        /// then a space, then /l and the culture.
        /// </summary>
        private string LabelDesignerArguments
        {
            get
            {
                StringBuilder args = new StringBuilder();

                // The literal printer name None is handled like no printer, so no /p switch is
                // sent.
                if (StringUtils.IsEmpty(SelectedPrinter) == false && SelectedPrinter.Equals( "None") == false)
                {
                    args.Append("/p ").Append(StringUtils.AddToFrontAndBack(SelectedPrinter.Trim().Replace("\"", "\\\""), "\"")).Append(" ");
                }
                
                if (StringUtils.IsEmpty(SelectedTemplate) == false)
                {
                    args.Append("/t ").Append(StringUtils.AddToFrontAndBack(SelectedTemplate.Trim().Replace("\"", "\\\""), "\"")).Append(" ");
                }

                if (StringUtils.IsEmpty(_settings.CustomLabelTitle) == false)
                {
                    args.Append("/c ").Append(StringUtils.AddToFrontAndBack(_settings.CustomLabelTitle.Trim().Replace("\"", "\\\""), "\"")).Append(" ");
                }

                args.Append("/l ").Append(_settings.CurrentCultureTwoLetterName);

                return args.ToString();
            }
        }

        /// <summary>
        /// Reads and writes the Printer setting directly, so a newly selected printer is what the
        /// next RunLabelDesigner call passes.
        /// </summary>
        public string SelectedPrinter
        {
            get { return _settings.Printer; }
            set { _settings.Printer = value; }
        }

        /// <summary>
        /// Only emptiness is tested here, so the None entry that LabelDesignerArguments skips still
        /// counts as selected.
        /// </summary>
        public bool IsPrinterSelected
        {
            get { return StringUtils.IsEmpty(SelectedPrinter) == false; }
        }

        /// <summary>
        /// Read-only view of the LabelTemplateDescription setting, which LabelDesignerArguments
        /// sends as the /t value.
        /// </summary>
        public string SelectedTemplate
        {
            get { return _settings.LabelTemplateDescription; }
        }
    }
}
