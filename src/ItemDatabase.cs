using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the game's items by id, so that saves can store items as id strings. The ItemData assets
/// under Resources/Items are loaded once, on the first lookup.
/// </summary>
public static class ItemDatabase
{
    private const string ItemsResourcePath = "Items";

    private static Dictionary<string, ItemData> itemsById;

    public static ItemData GetById(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;

        if (itemsById == null)
            LoadItems();

        itemsById.TryGetValue(id, out ItemData item);
        return item;
    }

    private static void LoadItems()
    {
        itemsById = new Dictionary<string, ItemData>();

        foreach (ItemData item in Resources.LoadAll<ItemData>(ItemsResourcePath))
        {
            // Items without an id cannot be saved, so they are left out; with a duplicate id the
            // asset loaded last wins.
            if (item == null || string.IsNullOrEmpty(item.id)) continue;

            itemsById[item.id] = item;
        }
    }
}
