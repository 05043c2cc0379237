// The host's part: as the loader, the config folder and the plug-in on a new GameObject; as the
// game, a world with the prefabs that the jobs name and the calls that the game makes.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using soldavex.ValheimMods;
using UnityEngine;

/// <summary>
/// Builds the world once, in Start, and keeps what Main and the tests reach again: the ObjectDB
/// prefab, the game's start-up object and the local player.
/// </summary>
public static class Host
{
    public static GameObject ObjectDBPrefab;
    public static FejdStartup Game;
    public static Player Player;

    public static void Start(string workFolder)
    {
        // Must come before the plug-in is added, because BaseUnityPlugin's constructor combines
        // ConfigPath with the plug-in's GUID to name its .cfg file.
        Paths.ConfigPath = Path.Combine(workFolder, "BepInEx", "config");
        // AddComponent runs the plug-in's Awake at once, so the plug-in is loaded before any of
        // the world below exists.
        new GameObject("BepInEx_Manager").AddComponent<ReelySpecTackleLure>();

        ObjectDBPrefab = new GameObject("_ObjectDB");
        var objectDB = ObjectDBPrefab.AddComponent<ObjectDB>();
        foreach (var name in new[] { "FishingRod", "FishingBait", "LinenThread", "FineWood", "Entrails", "Feathers" })
        {
            var item = new GameObject(name);
            // The name is "$item_" plus the lower-cased prefab name. For example, "FishingBait"
            // gives "$item_fishingbait", the same text as FishingBait.Item.
            item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLower();
            objectDB.m_items.Add(item);
        }
        ZNetScene.instance = new ZNetScene();
        foreach (var name in new[] { "piece_workbench", "piece_cauldron" })
            ZNetScene.instance.m_prefabs.Add(Prefab<CraftingStation>(name));
        foreach (var name in new[] { "Serpent", "Leviathan" })
            ZNetScene.instance.m_prefabs.Add(Prefab<Character>(name));
        var fish1 = ScriptableObject.CreateInstance<Recipe>();
        fish1.name = "Recipe_Fish1";
        fish1.m_craftingStation = ZNetScene.instance.GetPrefab("piece_cauldron").GetComponent<CraftingStation>();
        objectDB.m_recipes.Add(fish1);
        ZoneSystem.instance = new ZoneSystem();
        EnvMan.instance = new EnvMan();

        // SetupObjectDB, a patched method, copies the prefab's items and recipes into a new
        // ObjectDB on _GameMain, whose Awake makes that copy ObjectDB.instance.
        Game = Prefab<FejdStartup>("_GameMain").GetComponent<FejdStartup>();
        Game.m_objectDBPrefab = ObjectDBPrefab;
        Game.SetupObjectDB();

        var playerObject = Prefab<Player>("Player");
        // Skills is added after Player because the Awake of Skills looks up the Player component
        // on the same object.
        playerObject.AddComponent<Skills>();
        Player = Player.m_localPlayer = playerObject.GetComponent<Player>();
        Player.m_currentBiome = Heightmap.Biome.Ocean;
        // The tests expect the tackle recipes to be in ObjectDB after this call.
        new PlayerProfile().LoadPlayerData(Player);
    }

    public static GameObject Prefab<T>(string name) where T : Component, new()
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<T>();
        return prefab;
    }

    /// <summary>
    /// A recipe with no item gives an empty name, and one with no station gives "no station". Each
    /// requirement is written as name, amount, +amount per level, and "recovered" when set.
    /// </summary>
    public static string Describe(Recipe recipe) =>
        $"{recipe.name}: {recipe.m_amount} {recipe.m_item?.gameObject.name} at {recipe.m_craftingStation?.gameObject.name ?? "no station"} level {recipe.m_minStationLevel}, "
        + $"repaired at {recipe.m_repairStation?.gameObject.name ?? "none"}; "
        + string.Join(", ", recipe.m_resources.Select(r => $"{r.m_resItem.gameObject.name} {r.m_amount} +{r.m_amountPerLevel}/level{(r.m_recover ? " recovered" : "")}"));

    /// <summary>The local player casts a float with that bait where it stands.</summary>
    public static FishingFloat Cast(string bait)
    {
        var fishingFloat = Prefab<FishingFloat>("FishingFloat").GetComponent<FishingFloat>();
        // The float sits on the water surface, at ZoneSystem's water level (30 unless changed).
        fishingFloat.transform.position = new Vector3(0f, ZoneSystem.instance.m_waterLevel, 0f);
        fishingFloat.Setup(bait);
        return fishingFloat;
    }
}

public static class Program
{
    public static void Main()
    {
        Host.Start(Directory.GetCurrentDirectory());
        foreach (var recipe in ObjectDB.instance.m_recipes)
            Console.WriteLine(Host.Describe(recipe));

        // The rod in the right hand shares the FishingRod prefab's shared data but has quality 3.
        Host.Player.m_rightItem = new ItemDrop.ItemData { m_shared = ObjectDB.instance.GetItemPrefab("FishingRod").GetComponent<ItemDrop>().m_itemData.m_shared, m_quality = 3 };
        var skills = Host.Player.gameObject.GetComponent<Skills>();
        skills.m_skillLevels[Skills.SkillType.Fishing] = 20f;
        var fishingFloat = Host.Cast("FishingBait");
        Console.WriteLine($"Fishing skill 20 with a quality 3 rod: skill factor {skills.GetSkillFactor(Skills.SkillType.Fishing)}");
        Console.WriteLine($"Float scale: {fishingFloat.transform.localScale.x}");

        var terminal = new Terminal();
        string line;
        // Runs each input line as a console command until input ends, then prints both settings so
        // that a change shows.
        while ((line = Console.ReadLine()) != null)
        {
            terminal.TryRunCommand(line);
            Console.WriteLine($"FloatSize {ReelySpecTackleLure.floatSize.Value}, LogLevel {ReelySpecTackleLure.debugLevel.Value}");
        }
    }
}
