/*
 * Inventory item definition asset, created from the Inventory/Item asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewItem", menuName = "Inventory/Item")]
public class ItemData : ScriptableObject
{
    public string id;
    public string displayName;
    public string description;
    public Sprite icon;
    public GameObject actionPrefab;
}
