/*
 * Runs xUnit tests on the loaded plug-in inside the host's world; each test class derives from
 * Loaded. The tests change settings through the config file, the console command or the static
 * entries, call the game's patched methods, and check recipes, fishing odds, float size, spawns,
 * splashes and logging. Most tests set back each value they change before they end, so the next
 * test starts from the defaults.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using soldavex.ValheimMods;
using UnityEngine;
using Xunit;
using Plugin = soldavex.ValheimMods.ReelySpecTackleLure;

public class LoaderTests : Loaded
{
    [Fact]
    public void LoadWritesTheDefaultsAndPatchesTheGame()
    {
        // The written defaults put every setting under [General] except LogLevel, which goes under
        // [Utility].
        var text = File.ReadAllText(ConfigFile);
        foreach (var line in new[] { "[General]", "UseRodBonus = true", "FloatSize = 1", "NoBaseRestrictedSpawn = false", "EnableSerpentSpawn = true",
            "EnableLeviathanSpawn = true", "EnableCraftableTackle = true", "RegularBaitHookChance = 0", "SkinFishInField = false", "[Utility]", "LogLevel = 3" })
            Assert.Contains(line, text);
        Assert.Equal(2, Plugin.rstlRecipes.RecipeList.Count);
        // Loading patches the game, so GetSkillFactor is among Harmony's patched methods.
        Assert.Contains(AccessTools.Method(typeof(Skills), nameof(Skills.GetSkillFactor)), Harmony.GetAllPatchedMethods());
        // 150 is past the top of RegularBaitHookChance's range, so it reads back as 100; the
        // setting is then set back to 0.
        Edit("RegularBaitHookChance", "150");
        Assert.Equal(100, Plugin.genericBaitChance.Value);
        Edit("RegularBaitHookChance", "0");
    }

    [Fact]
    public void UnloadRemovesThePatchesAndALoadTakesTheFilesValue()
    {
        var loader = GameObject.Find("BepInEx_Manager");
        // Destroying the plug-in component runs its OnDestroy, and the plug-in's Harmony id must
        // then hold no patches.
        Object.Destroy(loader.GetComponent<Plugin>());
        Assert.Empty(new Harmony("soldavex.valheim_mod.reelyspectacklelure").GetPatchedMethods());
        // The file is changed while no plug-in is loaded, so the new component must take LogLevel
        // 5 from the file during its Awake.
        File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("LogLevel = 3", "LogLevel = 5"));
        var log = Logged(() => loader.AddComponent<Plugin>());
        Assert.Contains("ReelySpecTackleLure: Awake", log);
        Assert.Equal(5, Plugin.Log.LogLevel);
        Type("rstl loglevel=3");
    }
}

public class RecipeTests : Loaded
{
    [Fact]
    public void SetupObjectDBMakesTheRodUpgradeableAndLogsAMissingOne()
    {
        var shared = ObjectDB.instance.GetItemPrefab("FishingRod").GetComponent<ItemDrop>().m_itemData.m_shared;
        // With the rod's quality lowered to 1, a new SetupObjectDB must give the shared data its
        // tackle values again: repairable, with durability, quality 4.
        shared.m_maxQuality = 1;
        Host.Game.SetupObjectDB();
        Assert.Equal((true, true, 4, "A craftable fishing rod"), (shared.m_canBeReparied, shared.m_useDurability, shared.m_maxQuality, shared.m_description));

        // SetupObjectDB copies the prefab's items, so taking the rod out of them makes the setup
        // log that it is missing; the rod is put back afterwards.
        var items = Host.ObjectDBPrefab.GetComponent<ObjectDB>().m_items;
        var rod = items.Find(i => i.name == "FishingRod");
        items.Remove(rod);
        Assert.Contains("Fishing Rod item not found", Logged(Host.Game.SetupObjectDB));
        items.Add(rod);
    }

    [Fact]
    public void PlayerLoadAddsTheTackleRecipesOnce()
    {
        // A second LoadPlayerData must not add the tackle recipes again, so each appears once.
        // Recipe_Fish1 has no item, which leaves two spaces and no requirements in its
        // description.
        Load();
        new PlayerProfile().LoadPlayerData(Host.Player);
        Assert.Equal(new[] {
            "Recipe_Fish1: 1  at piece_cauldron level 1, repaired at none; ",
            "Recipe_FishingRod: 1 FishingRod at piece_workbench level 2, repaired at piece_workbench; LinenThread 0 +10/level recovered, FineWood 10 +5/level recovered",
            "Recipe_FishingBait: 20 FishingBait at piece_cauldron level 2, repaired at none; Entrails 10 +0/level, Feathers 5 +0/level" },
            ObjectDB.instance.m_recipes.Select(Host.Describe));
    }

    [Fact]
    public void AMissingPrefabLeavesOnlyItsRecipeOut()
    {
        // The fresh ObjectDB holds its own copy of the item list, so removing Feathers from it
        // leaves the prefab's list whole for later tests.
        Host.Game.SetupObjectDB();
        ObjectDB.instance.m_items.RemoveAll(i => i.name == "Feathers");
        // Only the bait needs Feathers, so only its recipe fails and the rod's recipe is still
        // added.
        Assert.Contains("Failed to add recipe Recipe_FishingBait", Logged(() => new PlayerProfile().LoadPlayerData(Host.Player)));
        Assert.NotNull(Recipe("Recipe_FishingRod"));
        Assert.Null(Recipe("Recipe_FishingBait"));
    }

    [Fact]
    public void NoRecipesWithoutCraftableTackle()
    {
        // With craftable tackle off, only the game's own Recipe_Fish1 remains.
        Edit("EnableCraftableTackle", "false");
        Load();
        Assert.Equal(new[] { "Recipe_Fish1" }, ObjectDB.instance.m_recipes.Select(r => r.name));
        Edit("EnableCraftableTackle", "true");
    }

    [Fact]
    public void TheRecipeFileSkipsAnUnknownNameAndFallsBackWhenMalformed()
    {
        var file = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "RSTLrecipes.json");
        try
        {
            // The file lists an unknown name and a changed bait recipe. The unknown name is
            // skipped, the bait takes the file's values, and the rod, which is absent from the
            // file, gets no recipe.
            File.WriteAllText(file, "{ RecipeList: [ { Name: 'Recipe_Unknown' }, { Name: 'Recipe_FishingBait', Amount: 5, Enabled: true,"
                + " CraftingStation: 'piece_cauldron', MinStationLevel: 1, Requirements: [ { Item: 'Entrails', Amount: 2 } ] } ] }");
            Type("rstl config");
            Load();
            Assert.Null(Recipe("Recipe_FishingRod"));
            Assert.Equal("Recipe_FishingBait: 5 FishingBait at piece_cauldron level 1, repaired at none; Entrails 2 +0/level", Host.Describe(Recipe("Recipe_FishingBait")));

            // Both an unfinished JSON text and an empty file log a fallback and give the two
            // default recipes.
            foreach (var malformed in new[] { "{ RecipeList: [", "" })
            {
                File.WriteAllText(file, malformed);
                Assert.Contains("Using default config", Logged(() => Type("rstl config")));
                Assert.Equal(2, Plugin.rstlRecipes.RecipeList.Count);
            }
        }
        finally
        {
            // The file is deleted and read again in finally, so a failing assert cannot leave the
            // custom recipes in place.
            File.Delete(file);
            Type("rstl config");
        }
    }

    [Fact]
    public void SkinFishInFieldTakesRawFishOffTheCauldronAndBack()
    {
        Load();
        // Skinning in the field takes the cauldron off Recipe_Fish1; turning the setting off puts
        // piece_cauldron back.
        Edit("SkinFishInField", "true");
        Assert.Null(Recipe("Recipe_Fish1").m_craftingStation);
        Edit("SkinFishInField", "false");
        Assert.Equal("piece_cauldron", Recipe("Recipe_Fish1").m_craftingStation.gameObject.name);
    }
}

public class FishingTests : Loaded
{
    [Fact]
    public void RodQualityAddsToTheFishingSkillFactor()
    {
        var skills = Host.Player.gameObject.GetComponent<Skills>();
        // Skills.GetSkillFactor gives 40/100 = 0.4, and a quality 4 rod in hand is expected to
        // raise that to 0.55 for fishing only, since swords at 40 stays 0.4.
        skills.m_skillLevels[Skills.SkillType.Fishing] = 40f;
        skills.m_skillLevels[Skills.SkillType.Swords] = 40f;
        Host.Player.m_rightItem = new ItemDrop.ItemData { m_quality = 4 };
        Assert.Equal(0.55f, skills.GetSkillFactor(Skills.SkillType.Fishing), 3);
        Assert.Equal(0.4f, skills.GetSkillFactor(Skills.SkillType.Swords), 3);
        // At 90 the bonus would pass 1, and the expected factor is 1.
        skills.m_skillLevels[Skills.SkillType.Fishing] = 90f;
        Assert.Equal(1f, skills.GetSkillFactor(Skills.SkillType.Fishing));
        // With UseRodBonus off, or with nothing in the right hand, the factor is the plain 90/100
        // = 0.9.
        Plugin.useRodBonus.Value = false;
        Assert.Equal(0.9f, skills.GetSkillFactor(Skills.SkillType.Fishing), 3);
        Plugin.useRodBonus.Value = true;
        Host.Player.m_rightItem = null;
        Assert.Equal(0.9f, skills.GetSkillFactor(Skills.SkillType.Fishing), 3);
    }

    [Fact]
    public void RegularBaitHooksAnyFishAtItsChance()
    {
        var fish = Host.Prefab<Fish>("Fish1").GetComponent<Fish>();
        // The fish takes only ocean bait. At a chance of 0 the regular bait fails, at 100 it
        // hooks, and another fish's bait still fails.
        fish.m_baits.Add("FishingBaitOcean");
        FishingFloat regular = Host.Cast("FishingBait"), other = Host.Cast("FishingBaitSwamp"), own = Host.Cast("FishingBaitOcean");
        Assert.False(fish.TestBate(regular));
        Plugin.genericBaitChance.Value = 100;
        Assert.Equal((true, false, true), (fish.TestBate(regular), fish.TestBate(other), fish.TestBate(own)));
        Plugin.genericBaitChance.Value = 0;
    }

    [Fact]
    public void FloatSizeScalesTheFloat()
    {
        // A FloatSize of 2 is expected to give the float a scale of 1.5.
        Plugin.floatSize.Value = 2;
        Assert.Equal(1.5f, Host.Cast("FishingBait").transform.localScale.x);
        Plugin.floatSize.Value = 1;
    }

    [Fact]
    public void AnOceanCastCanRaiseASerpentAfterADelay()
    {
        // No serpent may exist 2.9 s after the casts, but one must exist by 3.1 s.
        Time.Advance(10f);
        Rolls.Asked.Clear();
        // Result is 0 during the casts and 1 afterwards; the test expects the rolls 25, 10 and 10
        // to be asked in that order.
        Rolls.Result = 0;
        Host.Cast("FishingBait");
        Host.Cast("FishingBait");
        Time.Advance(2.9f);
        Assert.Null(GameObject.Find("Serpent(Clone)"));
        Time.Advance(0.2f);
        Rolls.Result = 1;
        var serpent = GameObject.Find("Serpent(Clone)");
        Assert.Equal(new[] { 25, 10, 10 }, Rolls.Asked);
        // The serpent is expected at y 27, which is 3 below the water level of 30, with scale 1.5
        // and level 3.
        Assert.Equal((27f, 1.5f, 3), (serpent.transform.position.y, serpent.transform.localScale.x, serpent.GetComponent<Character>().m_level));
        Object.Destroy(serpent);
    }

    [Fact]
    public void SeaMonsterOddsAndWhereNoneComes()
    {
        Rolls.Asked.Clear();
        // Across the three casts (at night, then with serpents off, then in Meadows), the test
        // expects only the rolls 15 and 100 to be asked.
        EnvMan.instance.m_night = true;
        Time.Advance(10f);
        Host.Cast("FishingBait");
        Plugin.enableSerpentSpawn.Value = false;
        Time.Advance(10f);
        Host.Cast("FishingBait");
        Host.Player.m_currentBiome = Heightmap.Biome.Meadows;
        Time.Advance(10f);
        Host.Cast("FishingBait");
        Assert.Equal(new[] { 15, 100 }, Rolls.Asked);

        Host.Player.m_currentBiome = Heightmap.Biome.Ocean;
        // With the sea bed at 18, the depth is 30 − 18 = 12, and no Leviathan may appear there.
        ZoneSystem.instance.m_groundHeight = 18f;
        Rolls.Result = 0;
        Time.Advance(10f);
        Host.Cast("FishingBait");
        Time.Advance(10f);
        Rolls.Result = 1;
        Assert.Null(GameObject.Find("Leviathan(Clone)"));
        (EnvMan.instance.m_night, ZoneSystem.instance.m_groundHeight, Plugin.enableSerpentSpawn.Value) = (false, 0f, true);
    }

    [Fact]
    public void NoBaseRestrictedSpawnLetsFishSpawnInsideABase()
    {
        // The base sits at the origin with radius 20, so (5, 0, 5), about 7.07 away, lies inside
        // it and the spawn point is refused.
        var playerBase = Host.Prefab<EffectArea>("PlayerBase");
        playerBase.GetComponent<EffectArea>().m_radius = 20f;
        var point = new Vector3(5f, 0f, 5f);
        SpawnSystem.SpawnData fish = new SpawnSystem.SpawnData { m_name = "Fish1" }, greyling = new SpawnSystem.SpawnData { m_name = "Greyling" };
        Assert.False(new SpawnSystem().IsSpawnPointGood(fish, ref point));
        // With the restriction lifted, the fish may spawn inside the base but a Greyling still may
        // not.
        Plugin.noBaseRestriction.Value = true;
        Assert.True(new SpawnSystem().IsSpawnPointGood(fish, ref point));
        Assert.False(new SpawnSystem().IsSpawnPointGood(greyling, ref point));
        Plugin.noBaseRestriction.Value = false;
        Object.Destroy(playerBase);
    }

    [Fact]
    public void AHookedFishSplashesWhenItHitsAtOrBelowTheWater()
    {
        Plugin.splashPrefab = new GameObject("Splash");
        var fish = Host.Prefab<FishCollision>("HookedFish");
        var collision = fish.GetComponent<FishCollision>();
        var hit = new Collision(new ContactPoint { point = new Vector3(1f, 29f, 2f) });
        // Hits while ActiveState is 0 leave it at 0.
        collision.OnCollisionEnter(hit);
        Assert.Equal(0, collision.ActiveState);
        collision.ActiveState = 1;
        // From state 1, two hits with the fish at y 0 and one at y 31, above the water, must reach
        // state 3 and make no splash.
        collision.OnCollisionEnter(hit);
        collision.OnCollisionEnter(hit);
        fish.transform.position = new Vector3(0f, 31f, 0f);
        collision.OnCollisionEnter(hit);
        Assert.Equal(3, collision.ActiveState);
        Assert.Null(GameObject.Find("Splash(Clone)"));
        // With the fish level with the water at y 30, the hit resets the state to 0 and splashes
        // at the contact point's height, 29.
        fish.transform.position = new Vector3(0f, 30f, 0f);
        collision.OnCollisionEnter(hit);
        Assert.Equal(0, collision.ActiveState);
        Assert.Equal(29f, GameObject.Find("Splash(Clone)").transform.position.y);
    }
}

public class SettingTests : Loaded
{
    [Fact]
    public void ARodIntoTheInventoryIsLoggedAtTheFilesDebugLevel()
    {
        var rod = new ItemDrop.ItemData { m_shared = { m_name = Plugin.rodItemName }, m_quality = 2 };
        // At LogLevel 4 adding a rod logs its quality; at 3 nothing is logged.
        Edit("LogLevel", "4");
        Assert.Contains("Adding fishing rod of quality 2", Logged(() => new Inventory().AddItem(rod)));
        Edit("LogLevel", "3");
        Assert.Empty(Logged(() => new Inventory().AddItem(rod)));
    }

    [Fact]
    public void ConsoleCommandsSetValuesWithinTheirRanges()
    {
        // After an rstl command the terminal's history stays empty, while "say hi" is kept.
        // floatsize=9 is cut to 3, "x" leaves the value as it was, loglevel=0 rises to 1 for both
        // the setting and the logger, and the prefix works in upper case too.
        Assert.Empty(Type("rstl floatsize=9").m_history);
        Type("rstl floatsize=x");
        Assert.Equal(3, Plugin.floatSize.Value);
        Type("RSTL loglevel=0");
        Assert.Equal((1, 1), (Plugin.debugLevel.Value, Plugin.Log.LogLevel));
        Assert.Equal(new[] { "say hi" }, Type("say hi").m_history);
        Type("rstl floatsize=1");
        Type("rstl loglevel=3");
    }
}
