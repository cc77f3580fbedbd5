using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single instance kept across scenes that holds the player's items. The scene may fill items with
/// the starting items.
/// </summary>
public class InventoryManager : MonoBehaviour
{
    public static InventoryManager Instance { get; private set; }

    public List<ItemData> items = new List<ItemData>();

    void Awake()
    {
        // A copy brought in by a later scene destroys itself, so the first instance and its items
        // stay.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Removes one occurrence only, so a second copy of the same item stays in the list.
    /// </summary>
    public void RemoveItem(ItemData item)
    {
        items.Remove(item);

        if (InventoryUI.Instance != null && InventoryUI.Instance.IsOpen)
            InventoryUI.Instance.RequestRefresh();
    }
}
