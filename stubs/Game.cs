// Stand-in for the game, which can't be had here: its classes with the plain part of each member
// that the plug-in and its patches name, and the fields that the host's part sets up its world
// with. Each patched method is NoInlining so that its patch is always reached.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class FejdStartup : MonoBehaviour
{
    public GameObject m_objectDBPrefab;

    /// <summary>Makes ObjectDB.instance anew from the prefab's items and recipes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupObjectDB()
    {
        var prefab = m_objectDBPrefab.GetComponent<ObjectDB>();
        var objectDB = gameObject.AddComponent<ObjectDB>();
        objectDB.m_items = new List<GameObject>(prefab.m_items);
        objectDB.m_recipes = new List<Recipe>(prefab.m_recipes);
    }
}

public class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);
}

/// <summary>The sea bed lies flat at m_groundHeight.</summary>
public class ZoneSystem
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    public float m_groundHeight;
}

public static class Utils
{
    /// <summary>
    /// The point is ignored, so every place has the same depth, water level minus m_groundHeight
    /// (for example 30 − 18 = 12). The game measures depth from the ground height at the point
    /// itself.
    /// </summary>
    public static float GetPointDepth(Vector3 p) => ZoneSystem.instance.m_waterLevel - ZoneSystem.instance.m_groundHeight;
}

public class EnvMan
{
    public static EnvMan instance;
    public bool m_night;

    public bool IsNight() => m_night;
}

public class Heightmap
{
    public enum Biome { None, Meadows, Ocean }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_quality = 1;

        public class SharedData
        {
            public string m_name;
            public string m_description;
            public bool m_canBeReparied;
            public bool m_useDurability;
            public int m_maxQuality = 1;
            public float m_maxDurability = 100f;
        }
    }
}

public class CraftingStation : MonoBehaviour { }

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public int m_amountPerLevel;
        public bool m_recover;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Character : MonoBehaviour
{
    public int m_level = 1;

    public void SetLevel(int level) => m_level = level;
}

public class Player : Character
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();
    public ItemDrop.ItemData m_rightItem;
    public Heightmap.Biome m_currentBiome;
    public List<Recipe> m_knownRecipes = new List<Recipe>();

    private void Awake() => s_players.Add(this);

    public Heightmap.Biome GetCurrentBiome() => m_currentBiome;

    public static int GetPlayersInRangeXZ(Vector3 point, float range) =>
        s_players.FindAll(p => Vector3.Distance(new Vector3(p.transform.position.x, 0f, p.transform.position.z), new Vector3(point.x, 0f, point.z)) < range).Count;

    public void UpdateKnownRecipesList() => m_knownRecipes = ObjectDB.instance.m_recipes.FindAll(r => r.m_enabled);
}

public class Skills : MonoBehaviour
{
    public enum SkillType { None, Swords, Fishing }

    private Player m_player;
    public Dictionary<SkillType, float> m_skillLevels = new Dictionary<SkillType, float>();

    private void Awake() => m_player = gameObject.GetComponent<Player>();

    public float GetSkillLevel(SkillType skillType) => m_skillLevels.GetValueOrDefault(skillType);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetSkillFactor(SkillType skillType) => GetSkillLevel(skillType) / 100f;
}

public class PlayerProfile
{
    /// <summary>The player's saved data is not rebuilt here: a new player has none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadPlayerData(Player player) { }
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>
    /// This stub always adds the item and returns true; the game's inventory refuses an item when
    /// it has no room.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item)
    {
        m_inventory.Add(item);
        return true;
    }
}

public class FishingFloat : MonoBehaviour
{
    private string m_bait;

    public string GetBait() => m_bait;

    /// <summary>The float is cast with the bait it carries.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(string bait) => m_bait = bait;
}

public class Fish : MonoBehaviour
{
    public List<string> m_baits = new List<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TestBate(FishingFloat ff) => m_baits.Contains(ff.GetBait());
}

public class Terminal
{
    /// <summary>The commands that the game ran.</summary>
    public List<string> m_history = new List<string>();

    /// <summary>
    /// This stub runs nothing and only records non-empty text, whereas the game's terminal parses
    /// and runs the command.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryRunCommand(string text)
    {
        if (text != "")
            m_history.Add(text);
    }
}

public class EffectArea : MonoBehaviour
{
    public enum Type { PlayerBase }

    private static readonly List<EffectArea> s_allAreas = new List<EffectArea>();
    public Type m_type;
    public float m_radius;

    private void Awake() => s_allAreas.Add(this);

    private void OnDestroy() => s_allAreas.Remove(this);

    /// <summary>The area of that type that holds the point, or null.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static EffectArea IsPointInsideArea(Vector3 p, Type type) =>
        s_allAreas.Find(a => a.m_type == type && Vector3.Distance(a.transform.position, p) <= a.m_radius);
}

public class SpawnSystem
{
    public class SpawnData
    {
        public string m_name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsSpawnPointGood(SpawnData spawn, ref Vector3 spawnPoint) =>
        EffectArea.IsPointInsideArea(spawnPoint, EffectArea.Type.PlayerBase) == null;
}
