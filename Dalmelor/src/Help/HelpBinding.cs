/*
 * Attaches a help page filename to WPF elements and answers the Help command for every
 * FrameworkElement. The static constructor registers one class-wide command binding. CanExecute
 * enables the command only after SetHelpLauncher has supplied a launcher. Executed starts at the
 * element that raised the command and walks up its ancestors to the first one carrying a Filename.
 * It then asks the launcher to open that page, or the launcher's default page when no ancestor has
 * one.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SoldaTix.Utility;

namespace Dalmelor.Help
{
    public static class HelpBinding
    {
        public static readonly DependencyProperty FilenameProperty = DependencyProperty.RegisterAttached("Filename", typeof(string), typeof(HelpBinding));
        public static readonly DependencyProperty KeywordProperty = DependencyProperty.RegisterAttached("Keyword", typeof(string), typeof(HelpBinding));
        private static IHelpLauncher _helpLauncher;

        static HelpBinding()
        {
            // The static constructor runs before any static member of HelpBinding is first used,
            // so the binding exists once the class is touched, for example by SetHelpLauncher or
            // by reading FilenameProperty.
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(ApplicationCommands.Help, Executed, CanExecute));
        }

        public static void SetHelpLauncher(IHelpLauncher helpLauncher)
        {
            _helpLauncher = helpLauncher;
        }

        public static string GetFilename(DependencyObject d)
        {
            return (string)d.GetValue(FilenameProperty);
        }

        public static void SetFilename(DependencyObject d, string value)
        {
            d.SetValue(FilenameProperty, value);
        }

        public static string GetKeyword(DependencyObject d)
        {
            return (string)d.GetValue(KeywordProperty);
        }

        public static void SetKeyword(DependencyObject d, string value)
        {
            d.SetValue(KeywordProperty, value);
        }

        private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // CanExecute stays false until a launcher has been set, so the command is disabled and
            // Executed never reaches a null _helpLauncher.
            if (sender is FrameworkElement && _helpLauncher != null)
                args.CanExecute = true;
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs args)
        {
            // OriginalSource is the element that raised the command, not the sender, so the search
            // starts at the innermost element. When no ancestor has a Filename, FindFilename
            // returns null and the parameterless LaunchHelp is used.
            string filename = FindFilename(args.OriginalSource as DependencyObject);
            if (StringUtils.IsEmpty(filename))
                _helpLauncher.LaunchHelp();
            else
                _helpLauncher.LaunchHelp(filename);
        }

        /// <summary>
        /// Walks visual parents (logical parents for non-visual elements) until one carries a
        /// non-empty Filename. Returns null at the root.
        /// </summary>
        private static string FindFilename(DependencyObject sender)
        {
            if (sender != null)
            {
                var id = GetFilename(sender);
                if (!string.IsNullOrEmpty(id))
                    return id;
                // VisualTreeHelper accepts only Visual and Visual3D objects. Other objects, such
                // as content elements, are walked through their logical parent instead.
                return FindFilename(sender is Visual || sender is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(sender)
                    : LogicalTreeHelper.GetParent(sender));
            }
            return null;
        }


    }
}
