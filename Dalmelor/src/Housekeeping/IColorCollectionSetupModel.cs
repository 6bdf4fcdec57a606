/*
 * Splits color collections into enabled and disabled observable lists for setup, and
 * CollectionType tells color collections apart from paint ones.
 */
using System.Collections.ObjectModel;
using SoldaTix;

namespace Dalmelor.Housekeeping
{
    internal enum CollectionType
    {
        Color,
        Paint
    }

    public interface IColorCollectionSetupModel
    {
        ObservableCollection<ColorCollectionListItem> DisabledColorCollectionList { get; set; }
        ObservableCollection<ColorCollectionListItem> EnabledColorCollectionList { get; set; }
    }
}
