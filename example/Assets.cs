// Example host: the game's assets made in code with plain values, as the Unity project's asset files
// would hold them: characters and their attacks, items and their actions, clips and placeholder art.
using UnityEngine;
using UnityEngine.Video;
using static Build;

public static class Assets
{
    public static CharacterStats Hero, Slime, Goblin, BossGolem, BossLich;
    public static ItemData Potion, Elixir;
    public static AudioClip MenuMusic, Footsteps, Ambience, HudMusic;
    public static Texture2D GoblinEmission;

    /// <summary>Made anew for each start of the player; the items are registered under Resources/Items.</summary>
    public static void Create()
    {
        // The arguments are name, stamina cost, damage multiplier and accuracy. Quick Jab costs no
        // stamina but hits for 0.7 of the base, while Heavy Strike costs 3 for 1.8 at 0.8
        // accuracy.
        var slash = Attack("Slash", 1, 1f, 0.95f);
        var heavy = Attack("Heavy Strike", 3, 1.8f, 0.8f);
        var jab = Attack("Quick Jab", 0, 0.7f, 1f);
        var bite = Attack("Bite", 1, 1f, 0.9f);
        var crush = Attack("Crush", 2, 1.6f, 0.75f);

        // The arguments after the name run: level, max health, attack, defense, movement speed,
        // dodge rate, stamina, AI type, exp reward, gold reward, then the attacks in order.
        // Goblin, for example, is level 1 with 45 health and 8 attack, and gives 80 exp and 15
        // gold.
        Hero = Stats("Hero", 1, 100, 10, 4, 7, 0.1f, 10, EnemyAIType.Random, 0, 0, slash, heavy, jab);
        Slime = Stats("Slime", 1, 30, 6, 1, 3, 0.05f, 5, EnemyAIType.Random, 60, 10, bite);
        Goblin = Stats("Goblin", 1, 45, 8, 2, 5, 0.1f, 5, EnemyAIType.Aggressive, 80, 15, bite, crush);
        BossGolem = Stats("BOSS Golem", 3, 120, 12, 4, 4, 0.05f, 8, EnemyAIType.Defensive, 200, 50, crush, bite);
        BossLich = Stats("BOSS Lich", 5, 160, 14, 5, 5, 0.1f, 10, EnemyAIType.Smart, 300, 80, crush, bite);

        // The fourth argument names the ConsumableItemAction field that receives the amount. The
        // potion sets healAmount to 30; the elixir sets attackBoost to 5.
        Potion = Item("potion", "Health Potion", "Restores 30 HP.", "healAmount", 30);
        Elixir = Item("elixir", "Power Elixir", "Raises attack by 5 for this battle.", "attackBoost", 5);

        MenuMusic = Clip("MenuMusic", 60f);
        Footsteps = Clip("Footsteps", 1f);
        Ambience = Clip("Ambience", 30f);
        HudMusic = Clip("HudMusic", 90f);
        // The orange 16 by 16 texture goes to the goblin prefab's EmissionMapPointLight in
        // Dungeon.
        GoblinEmission = BlankTexture(16, 16, new Color(0.9f, 0.4f, 0.1f));
    }

    /// <summary>
    /// Makes a new VideoClip on every call; nothing is cached.
    /// </summary>
    public static VideoClip Video(string name, double seconds) => new VideoClip(name, seconds);

    static AttackData Attack(string name, int cost, float multiplier, float accuracy)
    {
        // The name fills the object name, attackName and description alike.
        var a = ScriptableObject.CreateInstance<AttackData>();
        a.name = name;
        a.attackName = name;
        a.description = name;
        a.staminaCost = cost;
        a.damageMultiplier = multiplier;
        a.accuracy = accuracy;
        return a;
    }

    static CharacterStats Stats(string name, int level, int health, int attack, int defense, int speed, float dodge, int stamina,
        EnemyAIType ai, int exp, int gold, params AttackData[] attacks)
    {
        // Each character gets a gray placeholder portrait named after it.
        var s = ScriptableObject.CreateInstance<CharacterStats>();
        s.name = name;
        s.characterName = name;
        s.characterPortrait = BlankSprite(name, Color.gray);
        s.level = level;
        s.maxHealth = health;
        s.attack = attack;
        s.defense = defense;
        s.movementSpeed = speed;
        s.dodgeRate = dodge;
        s.stamina = stamina;
        s.aiType = ai;
        s.expReward = exp;
        s.goldReward = gold;
        s.attacks = attacks;
        return s;
    }

    static ItemData Item(string id, string displayName, string description, string effect, int amount)
    {
        // Each item gets its own prefab, named after the display name plus " Action", which holds
        // the ConsumableItemAction that the item's actionPrefab points to.
        var action = Engine.Prefab(displayName + " Action");
        Set(action.Add<ConsumableItemAction>(), effect, amount);
        var item = ScriptableObject.CreateInstance<ItemData>();
        item.name = displayName;
        item.id = id;
        item.displayName = displayName;
        item.description = description;
        item.icon = BlankSprite(displayName, Color.red);
        item.actionPrefab = action;
        // The item is registered by id only after all its fields are filled.
        Engine.AddResource("Items/" + id, item);
        return item;
    }
}
