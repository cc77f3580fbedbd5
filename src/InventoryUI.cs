using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Item list of the battle scene. It shows one button per inventory item and hands the clicked item
/// to the callback given when it was opened.
/// </summary>
public class InventoryUI : MonoBehaviour
{
    public static InventoryUI Instance { get; private set; }

    [SerializeField] private GameObject panel;
    [SerializeField] private Transform itemListContainer;
    [SerializeField] private Button itemButtonPrefab;

    private System.Action<ItemData> onItemChosen;

    public bool IsOpen => panel != null && panel.activeSelf;

    private void Awake()
    {
        // Lives only in the battle scene, so a later screen simply replaces the earlier one.
        Instance = this;

        if (panel != null)
            panel.SetActive(false);
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void OpenInCombatMode(System.Action<ItemData> onItemChosen)
    {
        this.onItemChosen = onItemChosen;

        if (panel != null)
            panel.SetActive(true);

        BuildItemList();
    }

    public void CloseInventory()
    {
        if (panel != null)
            panel.SetActive(false);

        onItemChosen = null;
    }

    public void RequestRefresh()
    {
        if (IsOpen)
            BuildItemList();
    }

    private void BuildItemList()
    {
        if (itemListContainer == null || itemButtonPrefab == null) return;

        ClearItemList();

        if (InventoryManager.Instance == null) return;

        foreach (ItemData item in InventoryManager.Instance.items)
        {
            if (item == null) continue;

            Button btn = Instantiate(itemButtonPrefab, itemListContainer);

            TextMeshProUGUI label = btn.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null)
                label.text = item.displayName;

            btn.onClick.AddListener(() => OnItemClicked(item));
        }
    }

    private void ClearItemList()
    {
        // Walks backwards because Destroy is deferred and children are read by index.
        for (int i = itemListContainer.childCount - 1; i >= 0; i--)
            Destroy(itemListContainer.GetChild(i).gameObject);
    }

    private void OnItemClicked(ItemData item)
    {
        // The battle closes this list while handling the pick, which clears the field; the
        // delegate read here is still the one invoked.
        onItemChosen?.Invoke(item);
    }
}
