using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SoldaTix;

namespace Dalmelor.ColorHarmony
{
/// <summary>
/// An interface for the harmony search model.
/// </summary>
public interface IHarmonySearchColorModel
    {
    /// <summary>
    /// Reload the view.
    /// </summary>
    event Action Reload;

    /// <summary>
    /// The filtered color collection items.
    /// </summary>
    IEnumerable<IColorCollectionItem> FilteredColorCollectionItems { get; }

    /// <summary>
    /// Gets a list of all of the color collections.
    /// </summary>
    /// <returns>A list of the color collections.</returns>
    ObservableCollection<ColorCollectionListItem> GetListOfColorCollections();

    /// <summary>
    /// The selected color collection
    /// </summary>
    ColorCollectionListItem SelectedColorCollection { get; set; }

    /// <summary>
    /// Whether all color collections are enabled.
    /// </summary>
    bool AllColorCollections { get; set; }

    /// <summary>
    /// The all color collections item
    /// </summary>
    ColorCollectionListItem AllColorCollectionListItem { get; set; }

    /// <summary>
    /// Search through the color items based on filters.
    /// </summary>
    /// <param name="searchFilter">A search to query matching.</param>
    void SearchColorCollectionItems(string searchFilter);

    /// <summary>
    /// Selects the filtered color collection item.
    /// </summary>
    /// <param name="selectedColorCollectionItem">An color collection item to select.</param>
    void SelectFilteredColorCollectionItem(IColorCollectionItem selectedColorCollectionItem);
    }
}
