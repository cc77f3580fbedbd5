/*
 * Serializable records for a saved run. GameSave is the root, holding map size, tile and minimap
 * bytes, the player, lists of doors, items and enemies, inventory, stats, equipped upgrades, rooms
 * and boss data. Doors, items and enemies inherit an id, prefab index and pose from EntityBaseSave
 * and add their own state. SaveEntity is a scene component carrying an id, prefab index and entity
 * type like those records.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameSave
{
    /// <summary>
    /// New instances start at 2 through the field initializer.
    /// </summary>
    public int version = 2;
    public int seed;
    public int mapWidth;
    public int mapHeight;
    public byte[] tiles;
    public float worldScale;
    public byte[] minimapExplored;

    public PlayerSave player;

    /// <summary>
    /// Lists start empty rather than null when a save is constructed in code.
    /// </summary>
    public List<DoorSave> doors = new();
    public List<ItemSave> items = new();
    public List<EnemySave> enemies = new();

    public BossStairsSave bossStairs;

    public InventorySave inventory;
    public PlayerStatsSave playerStats;
    public UpgradesSave upgrades;
    
    public List<RoomSave> rooms = new();
    /// <summary>
    /// Starts at -1, which is not a valid list index.
    /// </summary>
    public int bossRoomIndex = -1;
    public RoomSave bossRoom;
    public int portalIndex;
}


[System.Serializable]
public class PlayerSave
{
    public Vector3 position;
    public Quaternion rotation;
    public int hp;
}

[System.Serializable]
public class EntityBaseSave
{
    public int id;
    public int prefabIndex;
    public Vector3 position;
    public Quaternion rotation;
}

[System.Serializable]
public class DoorSave : EntityBaseSave
{
    public bool isOpen;
    public bool isLocked;
}

[System.Serializable]
public class ItemSave : EntityBaseSave
{
    public bool pickedUp;
}

[System.Serializable]
public class EnemySave : EntityBaseSave
{
    public int hp;
    public bool isDead;
}

[System.Serializable]
public class BossStairsSave
{
    public Vector3 position;
    public Quaternion rotation;
}

[System.Serializable]
public class InventorySave
{
    public List<string> itemIds = new();
}

[System.Serializable]
public class PlayerStatsSave
{
    public int hp;
    public int maxHp;
    
    public int stamina;
    public int maxStamina;
    
    public int level;
    public int xp;
}


[System.Serializable]
public class UpgradesSave
{
    public List<RuntimeUpgradeSave> equipped = new();
}

[System.Serializable]
public class RuntimeUpgradeSave
{
    public string id;
    public string displayName;
    public UpgradeTier tier;
    public StatBonus[] bonuses;
}

public class SaveEntity : MonoBehaviour
{
    public int id;
    public int prefabIndex;
    public SaveEntityType type;
}
