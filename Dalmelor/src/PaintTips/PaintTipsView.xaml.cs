/*
 * Code-behind for a draggable window that shows one paint-problem tip picked from either an
 * interior or an exterior list. Each list's selection handler maps the selected index to a packed
 * image resource and a pair of localized title and body strings. It then pushes them into two
 * parallel sets of controls: the on-screen details panel and a normally collapsed printable copy.
 * Printing hands the printable border to the DataContext when that object implements
 * IPrintRequest, and shows the border only while the call runs. Closing the details resets both
 * list selections to -1, which re-enters the selection handlers' default branch before the panels
 * are collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SoldaTix.MVVM.Printing;
using Dalmelor.Properties;

namespace Dalmelor.PaintTips
{
   /// <summary>
   ///   Interaction logic for PaintTipsView.xaml
   /// </summary>
   public partial class PaintTipsView
   {
      public PaintTipsView()
      {
         InitializeComponent();
         // Makes the main window instance this window's owner; in WPF an owned window stays above
         // its owner and is minimized and closed along with it.
         Owner = MainWindow.Instance;
      }

#region Event Handlers

      /// <summary>
      /// Lets the user move the window by dragging wherever this handler is attached; WPF's
      /// DragMove needs the left button to be down, which this MouseLeftButtonDown event ensures.
      /// </summary>
      private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         DragMove();
      }

#region Interior Tips Event handlers

      /// <summary>
      /// Runs on every selection change of the interior list, including the change to -1 made by
      /// HidePaintTipsDetails. The selected index alone picks the image and strings, so the case
      /// order must match the item order of InteriorTipsList; adding or reordering an item without
      /// editing these cases shows the wrong tip.
      /// </summary>
      private void InteriorTipSelected(object sender, SelectionChangedEventArgs e)
      {
         // Shown first so that picking any entry reveals the panel again, even after it was
         // collapsed.
         PaintTipsDetailsBorder.Visibility = Visibility.Visible;
         var paintTipsImage = new BitmapImage();
         // BitmapImage accepts UriSource only between BeginInit and EndInit, so every branch below
         // sets the source inside this bracket.
         paintTipsImage.BeginInit();
         // Indexes 0 to 21 cover the 22 interior tips; for example index 7 loads mildewint.jpg
         // together with the Mildew title and its interior text. Several titles are shared with
         // the exterior list, while the body text keys differ.
         switch (InteriorTipsList.SelectedIndex)
         {
            case 0:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/blisteringint.jpg");
               SetDetails(Strings.PaintTipTitle_Blistering, Strings.PaintTipTextInterior_Blistering);
               break;

            case 1:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/blockingint.jpg");
               SetDetails(Strings.PaintTipTitle_Blocking, Strings.PaintTipTextInterior_Blocking);
               break;

            case 2:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/burnishingint.jpg");
               SetDetails(Strings.PaintTipTitle_Burnishing, Strings.PaintTipTextInterior_Burnishing);
               break;

            case 3:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/caulkfailureint.jpg");
               SetDetails(Strings.PaintTipTitle_CaulkFailure, Strings.PaintTipTextInterior_CaulkFailure);
               break;

            case 4:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/crackflakingint.jpg");
               SetDetails(Strings.PaintTipTitle_CrackingFlaking, Strings.PaintTipTextInterior_CrackingFlaking);
               break;

            case 5:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/foamcraterint.jpg");
               SetDetails(Strings.PaintTipTitle_FoamingCratering, Strings.PaintTipTextInterior_FoamingCratering);
               break;

            case 6:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/lappingint.jpg");
               SetDetails(Strings.PaintTipTitle_Lapping, Strings.PaintTipTextInterior_Lapping);
               break;

            case 7:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/mildewint.jpg");
               SetDetails(Strings.PaintTipTitle_Mildew, Strings.PaintTipTextInterior_Mildew);
               break;

            case 8:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/mudcrackingint.jpg");
               SetDetails(Strings.PaintTipTitle_MudCracking, Strings.PaintTipTextInterior_MudCracking);
               break;

            case 9:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/pictureframingint.jpg");
               SetDetails(Strings.PaintTipTitle_PictureFraming, Strings.PaintTipTextInterior_PictureFraming);
               break;

            case 10:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/poorflowlevelint.jpg");
               SetDetails(Strings.PaintTipTitle_PoorFlow, Strings.PaintTipTextInterior_PoorFlow);
               break;

            case 11:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/poorhidingint.jpg");
               SetDetails(Strings.PaintTipTitle_PoorHiding, Strings.PaintTipTextInterior_PoorHiding);
               break;

            case 12:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/printresistanceint.jpg");
               SetDetails(Strings.PaintTipTitle_PoorPrintResistance, Strings.PaintTipTextInterior_PoorPrintResistance);
               break;

            case 13:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/scrubresistanceint.jpg");
               SetDetails(Strings.PaintTipTitle_PoorScrubResistance, Strings.PaintTipTextInterior_PoorScrubResistance);
               break;

            case 14:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/poorsheenint.jpg");
               SetDetails(Strings.PaintTipTitle_PoorSheenUniformity, Strings.PaintTipTextInterior_PoorSheenUniformity);
               break;

            case 15:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/poorstainresistint.jpg");
               SetDetails(Strings.PaintTipTitle_PoorStainResistance,
                          Strings.PaintTipTextInterior_PoorStainResistance);
               break;

            case 16:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/rollermarksint.jpg");
               SetDetails(Strings.PaintTipTitle_RollerMarks, Strings.PaintTipTextInterior_RollerMarks);
               break;

            case 17:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/rollersplatteringint.jpg");
               SetDetails(Strings.PaintTipTitle_RollerSpattering, Strings.PaintTipTextInterior_RollerSpattering);
               break;

            case 18:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/saggingint.jpg");
               SetDetails(Strings.PaintTipTitle_Sagging, Strings.PaintTipTextInterior_Sagging);
               break;

            case 19:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/surfactleachingint.jpg");
               SetDetails(Strings.PaintTipTitle_SurfactantLeaching, Strings.PaintTipTextInterior_Laeaching);
               break;

            case 20:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/wrinklingint.jpg");
               SetDetails(Strings.PaintTipTitle_Wrinkling, Strings.PaintTipTextInterior_Wrinkling);
               break;

            case 21:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/yellowingint.jpg");
               SetDetails(Strings.PaintTipTitle_Yellowing, Strings.PaintTipTextInterior_Yellowing);
               break;

            // Reached for -1 (no selection) or any index past the listed cases: a fallback image
            // is loaded and only the on-screen title and text are emptied, so the printable copy
            // keeps the last tip's text.
            default:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/Users.png");
               PaintTipsDetailsTitle.Content = "";
               PaintTipsDetailsTextBlock.Text = "";
               break;
         }
         // EndInit starts loading from the pack URI; the resulting image is then given to both the
         // visible and the printable Image controls.
         paintTipsImage.EndInit();
         UpdateTipsDetailsImage(paintTipsImage);
      }

#endregion

#region Exterior Tips Event Handlers

      /// <summary>
      /// Same pattern as InteriorTipSelected but for the exterior list, with 21 cases (index 0 to
      /// 20) whose order must match ExteriorTipsList's items; for example index 14 loads
      /// pooralkaliresext.jpg with the AlkaliResistance title and exterior text.
      /// </summary>
      private void ExteriorTipSelected(object sender, SelectionChangedEventArgs e)
      {
         PaintTipsDetailsBorder.Visibility = Visibility.Visible;
         var paintTipsImage = new BitmapImage();
         paintTipsImage.BeginInit();
         switch (ExteriorTipsList.SelectedIndex)
         {
            case 0:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/alligatoringext.jpg");
               SetDetails(Strings.PaintTipTitle_Alligatoring, Strings.PaintTipTextExterior_Alligatoring);
               break;

            case 1:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/blisteringext.jpg");
               SetDetails(Strings.PaintTipTitle_Blistering, Strings.PaintTipTextExterior_Blistering);
               break;

            case 2:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/chalkingext.jpg");
               SetDetails(Strings.PaintTipTitle__Chalking, Strings.PaintTipTextExterior_Chalking);
               break;

            case 3:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/chalkrundownext.jpg");
               SetDetails(Strings.PaintTipTitle_ChalkRunDown, Strings.PaintTipTextExterior_ChalkRunDown);
               break;

            case 4:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/crackflakingext.jpg");
               SetDetails(Strings.PaintTipTitle_CrackingFlaking, Strings.PaintTipTextExterior_CrackingFlaking);
               break;

            case 5:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/dirtpickupext.jpg");
               SetDetails(Strings.PaintTipTitle_DirtPickup, Strings.PaintTipTextExterior_DirtPickup);
               break;

            case 6:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/efflorescenceext.jpg");
               SetDetails(Strings.PaintTipTitle_EfflorescenseMottling, Strings.PaintTipTextExterior_EfflorescenceMottling);
               break;

            case 7:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/fadingext.jpg");
               SetDetails(Strings.PaintTipTitle_Fading, Strings.PaintTipTextExterior_Fading);
               break;

            case 8:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/frostingext.jpg");
               SetDetails(Strings.PaintTipTitle_Frosting, Strings.PaintTipTextExterior_Frosting);
               break;

            case 9:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/lappingext.jpg");
               SetDetails(Strings.PaintTipTitle_Lapping, Strings.PaintTipTextExterior_Lapping);
               break;

            case 10:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/mildewext.jpg");
               SetDetails(Strings.PaintTipTitle_Mildew, Strings.PaintTipTextExterior_Mildew);
               break;

            case 11:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/nailrustext.jpg");
               SetDetails(Strings.PaintTipTitle_NailheadRusting, Strings.PaintTipTextExterior_NailheadRusting);
               break;

            case 12:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/paintincompatext.jpg");
               SetDetails(Strings.PaintTipTitle_PaintIncompatible,
                          Strings.PaintTipTextExterior_PaintIncompatibility);
               break;

            case 13:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/peelingext.jpg");
               SetDetails(Strings.PaintTipTitle_Peeling, Strings.PaintTipTextExterior_Peeling);
               break;

            case 14:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/pooralkaliresext.jpg");
               SetDetails(Strings.PaintTipTitle_AlkaliResistance, Strings.PaintTipTextExterior_AlkaliResistance);
               break;

            case 15:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/poorgalvanext.jpg");
               SetDetails(Strings.PaintTipTitle_MetalAdhesion, Strings.PaintTipTextExterior_MetalAdhesion);
               break;

            case 16:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/poorglossext.jpg");
               SetDetails(Strings.PaintTipTitle_GlossRetention, Strings.PaintTipTextExterior_GlossRetention);
               break;

            case 17:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/tanninstainext.jpg");
               SetDetails(Strings.PaintTipTitle_TanninStaining, Strings.PaintTipTextExterior_TanninStaining);
               break;

            case 18:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/vinylwarpext.jpg");
               SetDetails(Strings.PaintTipTitle_VinylSidingWarp, Strings.PaintTipTextExterior_SidingWarp);
               break;

            case 19:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/waxbleedext.jpg");
               SetDetails(Strings.PaintTipTitle_WaxBleed, Strings.PaintTipTextExterior_WaxBleed);
               break;

            case 20:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/PaintTips/wrinklingext.jpg");
               SetDetails(Strings.PaintTipTitle_Wrinkling, Strings.PaintTipTextExterior_Wrinkling);
               break;

            // Same fallback as the interior handler, taken when the exterior selection is cleared
            // to -1.
            default:
               paintTipsImage.UriSource = new Uri(@"pack://application:,,,/Images/Users.png");
               PaintTipsDetailsTitle.Content = "";
               PaintTipsDetailsTextBlock.Text = "";
               break;
         }
         paintTipsImage.EndInit();
         UpdateTipsDetailsImage(paintTipsImage);     
      }

#endregion

      /// <summary>
      /// Closes the details view by clearing both list selections and collapsing both the visible
      /// and the printable borders.
      /// </summary>
      private void HidePaintTipsDetails(object sender, RoutedEventArgs e)
      {
         // Setting SelectedIndex to -1 raises that list's SelectionChanged when it had a
         // selection, and the handler sets PaintTipsDetailsBorder visible again; this is why the
         // border is collapsed only after both resets.
         InteriorTipsList.SelectedIndex = -1;
         ExteriorTipsList.SelectedIndex = -1;

         PaintTipsDetailsBorder.Visibility = Visibility.Collapsed;

         // Hide the Paint Tips details Grid for printing
         PrintablePaintTipsDetailsBorder.Visibility = Visibility.Collapsed;
      }

      private void OnPrintPaintTip(object sender, RoutedEventArgs e)
      {
         // Printing is delegated to the DataContext; if it does not implement IPrintRequest, the
         // click does nothing.
         var printRequest = DataContext as IPrintRequest;
         if (printRequest != null)
         {
            // Visible Paint Tip for printing
            PrintablePaintTipsDetailsBorder.Visibility = Visibility.Visible;
            // A collapsed element takes no layout space, so the printable border is made visible
            // just before this call and collapsed again as soon as it returns, whether the user
            // printed or cancelled.
            printRequest.Print(PrintablePaintTipsDetailsBorder);

            // Hide the Paint Tips details Grid for printing
            PrintablePaintTipsDetailsBorder.Visibility = Visibility.Collapsed;
         }
      }

#endregion

      #region Helper Methods

      /// <summary>
      /// Writes the same title and text into both the on-screen and the printable controls, so a
      /// printout matches the tip last chosen through a list case.
      /// </summary>
      private void SetDetails(string title, string text)
      {
         SetDetailsTitle(title);
         SetDetailsTextBlock(text);
      }

      /// <summary>
      /// The title goes to the Content of both labels.
      /// </summary>
      private void SetDetailsTitle(string title)
      {
         PaintTipsDetailsTitle.Content = title;
         PrintablePaintTipsDetailsTitle.Content = title;
      }

      /// <summary>
      /// The body goes to the Text of both text blocks.
      /// </summary>
      private void SetDetailsTextBlock(string text)
      {
         PaintTipsDetailsTextBlock.Text = text;
         PrintablePaintTipsDetailsTextBlock.Text = text;
      }

      /// <summary>
      /// The same ImageSource object is assigned to both Image controls, so the printable view
      /// shows exactly the picture loaded by the selection handler.
      /// </summary>
      private void UpdateTipsDetailsImage(ImageSource paintTipsBitmapImage)
      {
         PaintTipsDetailsImage.Source = paintTipsBitmapImage;
         PrintablePaintTipsDetailsImage.Source = paintTipsBitmapImage;
      }

#endregion
   }
}
