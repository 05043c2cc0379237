/*
 * Runs as a BepInEx plugin that binds settings, reads the recipe configuration and applies Harmony
 * patches at startup, then changes fishing through those patches. The patches raise the fishing
 * skill factor by rod quality, let generic bait hook fish by chance, enlarge the float, and ignore
 * player bases while fish spawn points are checked. A cast in the ocean may raise a serpent or
 * leviathan below the float after a random delay, and the shared canSpawn flag with its throttle
 * coroutine limits how often. Recipes are added when the local player's data loads, and a terminal
 * command starting with rstl reloads or changes settings.
 */
using BepInEx;
using Newtonsoft.Json;
using System;
using Harmony = HarmonyLib.Harmony;
using BepInEx.Configuration;
using UnityEngine;
using System.Reflection;
using static ItemDrop.ItemData;
using HarmonyLib;
using soldavex.ValheimMods;
using System.IO;
using System.Collections;

namespace soldavex.ValheimMods
{
	[BepInPlugin("soldavex.valheim_mod.reelyspectacklelure", "ReelySpecTackleLure", "0.2.3")]
	[BepInProcess("valheim.exe")]
	[BepInProcess("valheim_server.exe")]
	public class ReelySpecTackleLure : BaseUnityPlugin
	{

		/// <summary>
		/// Set in Awake, so that static patch code can reach the plugin's coroutines and Config
		/// through it.
		/// </summary>
		static ReelySpecTackleLure _modinstance;
		public static Logging Log;

		private static string Mod = "ReelySpecTackleLure";
		private static string lMod = Mod.ToLower();
		private static string abbrMod = "RSTL";
		private readonly Harmony harmony = new Harmony($"soldavex.valheim_mod.{lMod}");

		public static ReelySpecTackleLure GetInstance()
		{
			return _modinstance;
		}

		static System.Random rand = new System.Random();

		private static float castSpawnDelaySeconds = 10f;
		/// <summary>
		/// The odds are one in N per player in range; for example, two players at night give one in
		/// 30 for a serpent.
		/// </summary>
		private static int serpentSpawnChanceNight = 15;
		private static int serpentSpawnChanceDay = 25;
		private static int leviathanSpawnChance = 100;
		/// <summary>
		/// The raw fish recipe's original station, kept so it can be restored after SkinFishInField
		/// is turned off again.
		/// </summary>
		static CraftingStation rawFishStation = null;

		public static ConfigEntry<int> floatSize = null;
		public static DelegatedConfigEntry<bool> useRodBonus = null;
		public static DelegatedConfigEntry<bool> noBaseRestriction = null;
		public static DelegatedConfigEntry<int> debugLevel = null;
		public static DelegatedConfigEntry<bool> enableSerpentSpawn = null;
		public static DelegatedConfigEntry<bool> enableLeviathanSpawn = null;
		public static DelegatedConfigEntry<bool> craftableTackle = null;
		public static DelegatedConfigEntry<int> genericBaitChance = null;
		public static DelegatedConfigEntry<bool> noCauldronRawFish = null;


		public static GameObject serpentPrefab = null;
		public static GameObject leviathanPrefab = null;
		public static GameObject splashPrefab = null;
		/// <summary>
		/// Cleared by Co_SpawnThrottle for castSpawnDelaySeconds after a cast.
		/// </summary>
		static bool canSpawn = true;
		/// <summary>
		/// True only between the prefix and postfix of SpawnSystem.IsSpawnPointGood for a fish
		/// spawner; the EffectArea patch reads it to ignore player bases.
		/// </summary>
		public static bool testingFishSpawnLocation = false;

		public static Recipes rstlRecipes = null;

		public const string rodPrefabName = "FishingRod";
		public const string rodItemName = "$item_fishingrod";
		private const string rodDescription = "A craftable fishing rod.";

		[HarmonyPatch(typeof(Skills), nameof(Skills.GetSkillFactor))]
		private static class Skills_GetSkillFactor_Patch
		{

			/// <summary>
			/// Replaces the result only for fishing, only while the rod bonus is on, and only when
			/// something is held in the right hand. For example, skill 40 with a quality 4 rod
			/// gives (40 + 15) / 100 = 0.55. Returning false skips the original method.
			/// </summary>
			private static bool Prefix(Skills __instance, Skills.SkillType skillType, Player ___m_player, ref float __result)
			{
				if (skillType != Skills.SkillType.Fishing || !useRodBonus.Value)
					return true;
				float skillLevel = __instance.GetSkillLevel(skillType);
				// m_rightItem is a private field of the player, so it is read through Traverse.
				var rightItem = Traverse.Create(___m_player).Field("m_rightItem").GetValue<ItemDrop.ItemData>();
				if (rightItem == null)
					return true;
				float fishingRodBonus = (rightItem.m_quality - 1) * 5f;
				__result = Mathf.Clamp01((skillLevel + fishingRodBonus) / 100f);
				if (Log.LogLevel >= Logging.TRACE)
					Log.Trace($"Fishing Skill with Rod Bonus {__result}");
				return false;
			}
		}

		[HarmonyPatch(typeof(FejdStartup), "SetupObjectDB")]
		private class FejdStartup_SetupObjectDB_Patch
		{
			/// <summary>
			/// Adjusts the rod prefab's shared item data once the object database is set up. A
			/// missing prefab or ItemDrop gives null, which only logs an error.
			/// </summary>
			[HarmonyPriority(100)]
			private static void Postfix(FejdStartup __instance, GameObject ___m_objectDBPrefab)
			{
				Log.Debug("FejdStartup SetupObjectDB postfix");
				AdjustFishingRod(ObjectDB.instance.GetItemPrefab(rodPrefabName)?.GetComponent<ItemDrop>()?.m_itemData);
			}
		}

		[HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new Type[] { typeof(ItemDrop.ItemData) })]
		private static class Inventory_AddItem_Patch
		{
			static void Postfix(Inventory __instance, ItemDrop.ItemData item)
			{
				if (item.m_shared.m_name.Equals(rodItemName))
				{
					Log.Debug($"Adding fishing rod of quality {item.m_quality}");
				}

			}
		}

		[HarmonyPatch(typeof(Fish), nameof(Fish.TestBate))]
		static class Fish_TestBate_Patch
		{
			[HarmonyPostfix]
			static void Fish_TestBate_Postfix(Fish __instance, FishingFloat ff, ref bool __result)
			{
				// Only overturns a refusal, and only for bait named FishingBait; a
				// RegularBaitHookChance of 30 passes when the random value is below 0.3.
				if (__result == false && genericBaitChance.Value > 0)
				{
					string text = ff.GetBait();
					Log.Debug("Fish testing " + text);
					if (text == "FishingBait" && UnityEngine.Random.value < genericBaitChance.Value / 100f)
					{
						Log.Debug("Nibbling regular bait");
						__result = true;
					}
					else
					{
						Log.Debug("Ignoring regular bait");
					}
				}
			}
		}

		[HarmonyPatch(typeof(FishingFloat), nameof(FishingFloat.Setup))]
		static class FishingFloat_Setup_Patch
		{
			static void Postfix(ref FishingFloat __instance)
			{
				Log.Debug("FishingFloat Setup Postfix");
				// A FloatSize of 1, 2 or 3 scales the float by 1, 1.5 or 2.
				__instance.gameObject.transform.localScale *= (ReelySpecTackleLure.floatSize.Value + 1f) / 2f;
				Cast(__instance.transform.position);
			}
		}

		/// <summary>
		/// A cast outside the ocean still starts the throttle, so it also delays the next roll in
		/// the ocean.
		/// </summary>
		static void Cast(Vector3 position)
		{
			Log.Debug("Cast");
			Player player = Player.m_localPlayer;
			if (player.GetCurrentBiome() == Heightmap.Biome.Ocean)
			{
				Log.Debug($"Can spawn {canSpawn}");
				if (serpentPrefab == null)
					serpentPrefab = ZNetScene.instance.GetPrefab("Serpent");
				if (leviathanPrefab == null)
					leviathanPrefab = ZNetScene.instance.GetPrefab("Leviathan");
				// Both odds are multiplied by this count, so more players nearby make a spawn
				// rarer on each cast.
				int playerCnt = Player.GetPlayersInRangeXZ(Player.m_localPlayer.transform.position, 100);
				Log.Debug($"Players within range: {playerCnt}");
				if (canSpawn && serpentPrefab != null && enableSerpentSpawn.Value)
				{
					if (rand.Next(EnvMan.instance.IsNight() ? serpentSpawnChanceNight * playerCnt : serpentSpawnChanceDay * playerCnt) == 0)
					{
						_modinstance.StartCoroutine(_modinstance.Co_DeepSeaSpawn(position, serpentPrefab, 3f));
					}

				}
				else if (canSpawn && leviathanPrefab != null && enableLeviathanSpawn.Value)
				{
					if (rand.Next(leviathanSpawnChance * playerCnt) == 0)
					{
						_modinstance.StartCoroutine(_modinstance.Co_DeepSeaSpawn(position, leviathanPrefab, 10f));
					}

				}
			}
			// Throttles only when not already throttled, so a cast during the delay doesn't extend
			// it.
			if (canSpawn)
				_modinstance.StartCoroutine(_modinstance.Co_SpawnThrottle());
		}

		IEnumerator Co_SpawnThrottle()
		{
			Log.Trace("Co_SpawnThrottle");
			canSpawn = false;
			Log.Trace($"Spawn {canSpawn} {DateTime.Now}");
			yield return new WaitForSeconds(castSpawnDelaySeconds);
			canSpawn = true;
			Log.Trace($"Spawn {canSpawn} {DateTime.Now}");
		}

		IEnumerator Co_DeepSeaSpawn(Vector3 position, GameObject prefab, float depth)
		{
			Log.Trace("Co_DeepSeaSpawn");
			// Waits from 3 up to 8 seconds before checking the sea bed.
			yield return new WaitForSeconds(((float)rand.NextDouble() * 5f) + 3);
			float bedDepth = global::Utils.GetPointDepth(position);
			// Spawns only where the bed is deeper than 12, placing the creature depth units below
			// the float: 3 for serpents and 10 for leviathans.
			if (bedDepth > 12f)
			{
				var submerged = position + new Vector3(0f, -depth, 0f);
				var creature = Instantiate(prefab, submerged, Quaternion.identity);
				if (creature.TryGetComponent(out Character c))
				{
					// Two nested rolls, each one in 5 at night or one in 10 by day; at night,
					// level 3 comes out 1 in 25 and level 2 comes out 4 in 25.
					if (rand.Next(EnvMan.instance.IsNight() ? 5 : 10) == 0)
					{
						if (rand.Next(EnvMan.instance.IsNight() ? 5 : 10) == 0)
						{
							c.SetLevel(3);
							c.transform.localScale *= 1.5f;
						}
						else
						{
							c.SetLevel(2);
							c.transform.localScale *= 1.25f;
						}
					}
				}
			}
		}

		void Awake()
		{
			_modinstance = this;

			// ConfigureMod runs before patching, so the logger and settings exist when a patch
			// first fires.
			ConfigureMod();
			harmony.PatchAll(Assembly.GetExecutingAssembly());
			Log.Info("Awake");
		}

		private void ConfigureMod()
		{

			// Creates the shared logger first, because RecipeReader and RecipeMaker fetch it on
			// first use and throw without it. On a reload this returns the logger that already
			// exists.
			Log = Logging.GetLogger(Logging.INFO, Mod);
			ServerConfiguration.Instance.Setup(Config, this);
			debugLevel = new DelegatedConfigEntry<int>(ChangeLog, false);
			// The accepted range is ERROR to TRACE, so CRITICAL can't be chosen here.
			debugLevel.ConfigEntry = Config.Bind("Utility", "LogLevel", Logging.INFO, new ConfigDescription($"Controls the level of information contained in the log", new AcceptableValueRange<int>(Logging.ERROR, Logging.TRACE)));
			Log.LogLevel = debugLevel.Value;
			useRodBonus = new DelegatedConfigEntry<bool>(true);
			useRodBonus.ConfigEntry = Config.Bind<bool>("General", "UseRodBonus", true, "Allows upgraded fishing rods to add to the fishing skill. Default=true");
			floatSize = Config.Bind("General", "FloatSize", 1, new ConfigDescription("The size of the float. Increase to make the float larger and more visible in the water. Default is 1 (the standard Valheim float size)", new AcceptableValueRange<int>(1, 3)));
			noBaseRestriction = new DelegatedConfigEntry<bool>(true);
			noBaseRestriction.ConfigEntry = Config.Bind("General", "NoBaseRestrictedSpawn", false, "Set True to enable fish to spawn near Player base structures such as workbenches and campfires. Set False for Valheim's normal restriction.");
			enableSerpentSpawn = new DelegatedConfigEntry<bool>(true);
			enableSerpentSpawn.ConfigEntry = Config.Bind("General", "EnableSerpentSpawn", true, "Set True to enable occasional serpent spawning when fishing in the Ocean.");
			enableLeviathanSpawn = new DelegatedConfigEntry<bool>(true);
			enableLeviathanSpawn.ConfigEntry = Config.Bind("General", "EnableLeviathanSpawn", true, "Set True to enable rare Leviathan spawning when fishing in the Ocean.");
			craftableTackle = new DelegatedConfigEntry<bool>(true);
			craftableTackle.ConfigEntry = Config.Bind("General", "EnableCraftableTackle", true, "Set True to enable crafting and upgrading (adds to fishing skill) of fishing rods, and craftable bait.");
			genericBaitChance = new DelegatedConfigEntry<int>(true);
			genericBaitChance.ConfigEntry = Config.Bind("General", "RegularBaitHookChance", 0, new ConfigDescription("Provides a percent chance for basic fishing bait to hook any fish regardless of bait preference. Default is 0. 100 would provide the same chance as the biome-specific bait.", new AcceptableValueRange<int>(0, 100)));
			noCauldronRawFish = new DelegatedConfigEntry<bool>(ChangeRawFish, true);
			noCauldronRawFish.ConfigEntry = Config.Bind("General", "SkinFishInField", false, "Set True to allow skinning and cleaning fish in the field without a cauldron. Appears in the non-station crafting menu.");

			// Only read here; the recipes are added to the database later, when the local player's
			// data loads.
			rstlRecipes = RecipeReader.ReadRecipes();

		}

		static void ChangeLog(object s, EventArgs e)
		{
			SettingChangedEventArgs sChangedArgs = e as SettingChangedEventArgs;
			Log.Debug($"ChangeLog {sChangedArgs.ChangedSetting.Definition.Key} to {sChangedArgs.ChangedSetting.BoxedValue}");
			Log.LogLevel = debugLevel.Value;

		}

		static void ChangeRawFish(object s, EventArgs e)
		{
			SettingChangedEventArgs sChangedArgs = e as SettingChangedEventArgs;
			Log.Debug($"ChangeRawFish {sChangedArgs.ChangedSetting.Definition.Key} to {sChangedArgs.ChangedSetting.BoxedValue}");
			SetRawFishStation();
		}

		/// <summary>
		/// Does nothing until the object database holds Recipe_Fish1. Setting SkinFishInField to
		/// true removes the recipe's crafting station, and false puts back the station remembered
		/// on the first call.
		/// </summary>
		private static void SetRawFishStation()
		{
			var recipe = ObjectDB.instance.m_recipes.Find(x => x.name.Equals("Recipe_Fish1"));
			if (recipe != null)
			{
				if ( rawFishStation== null)
					rawFishStation = recipe.m_craftingStation;
				recipe.m_craftingStation= noCauldronRawFish.Value ? null : rawFishStation;
				// Refreshes the local player's recipe list, when there is one, so the changed station
				// shows up.
				if (Player.m_localPlayer != null)
					Player.m_localPlayer.UpdateKnownRecipesList();
			}
		}

		void OnDestroy()
		{
			harmony.UnpatchAll(harmony.Id);
		}


		[HarmonyPatch(typeof(SpawnSystem), "IsSpawnPointGood")]
		static class SpawnSystem_SpawnPoint_Patch
		{
			static void Prefix(SpawnSystem.SpawnData spawn, ref Vector3 spawnPoint)
			{
				// Reset on every call, so a flag left over from an earlier check doesn't carry
				// over.
				testingFishSpawnLocation = false;
				if (spawn != null)
				{
					// Matches any spawner whose name contains fish in any case, and only while
					// NoBaseRestrictedSpawn is on.
					if (noBaseRestriction.Value && spawn.m_name.ToLower().Contains("fish"))
					{
						Log.Debug("Detected fish spawner");
						testingFishSpawnLocation = true;
					}
				}

			}
			static void Postfix(bool __result, SpawnSystem.SpawnData spawn, ref Vector3 spawnPoint)
			{
				if (testingFishSpawnLocation)
					testingFishSpawnLocation = false;
			}

		}

		[HarmonyPatch(typeof(EffectArea), nameof(EffectArea.IsPointInsideArea))]
		static class EffectArea_IsPointInsideArea_Patch
		{
			/// <summary>
			/// Setting null and returning false skips the original lookup; other area types, and
			/// calls made outside a fish spawn check, run as usual.
			/// </summary>
			static bool Prefix(EffectArea.Type type, ref EffectArea __result)
			{
				// While a fish spawner's point is tested, the player base test finds no base.
				if (testingFishSpawnLocation && type == EffectArea.Type.PlayerBase)
				{
					__result = null;
					return false;
				}
				return true;
			}
		}

		[HarmonyPatch(typeof(PlayerProfile), nameof(PlayerProfile.LoadPlayerData))]
		private class PlayerProfile_LoadPlayerData_Patch
		{
			private static void Postfix(PlayerProfile __instance, Player player)
			{
				Log.Debug("PlayerProfile_LoadPlayerData_Patch");
				// Recipe setup runs only for the local player and only with craftable tackle on.
				// InitFishingRecipes skips recipes already present, so loading again adds no
				// duplicates.
				if (player == Player.m_localPlayer)
				{
					if (craftableTackle.Value)
					{
						RecipeMaker.InitFishingRecipes(rstlRecipes);
						SetRawFishStation();
					}
				}

			}
		}



		/// <summary>
		/// Makes the rod repairable, with durability and a maximum quality of 4, which with the rod
		/// bonus adds at most 15 to the fishing skill.
		/// </summary>
		private static void AdjustFishingRod(ItemDrop.ItemData item)
		{
			if (item == null)
			{
				Log.Error("Fishing Rod item not found");
				return;
			}
			item.m_shared.m_canBeReparied = true;
			item.m_shared.m_useDurability = true;
			item.m_shared.m_maxQuality = 4;
			item.m_shared.m_description = "A craftable fishing rod";
			Log.Debug("Adjusted Fishing Rod to be craftable and upgradeable.");
		}

		[HarmonyPatch(typeof(Terminal), nameof(Terminal.TryRunCommand))]
		static class Try_Run_Command_Patch
		{
			static void Prefix(ref string text)
			{
				if (text == null)
					return;
				string test = text.ToLower();
				// The input is lowercased first, so the prefix, keys and values match in any case;
				// for example, RSTL FloatSize=2 sets the float size to 2.
				if (test.StartsWith(abbrMod.ToLower() + " "))
				{
					string cmd = test.Substring(abbrMod.Length + 1).Trim();
					Log.Debug(Mod + " configuration command: " + cmd);
					if (cmd.Equals("config"))
					{
						// Reloads the config file and runs ConfigureMod again, which rebinds every
						// setting and rereads the recipe file.
						_modinstance.Config.Reload();
						_modinstance.ConfigureMod();
					}
					else
					{
						// Splits at the first equals sign only; input without one, or with nothing
						// on one side, does nothing.
						var split = cmd.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
						if (split.Length == 2)
						{
							string value = split[1].Trim();
							switch (split[0].Trim())
							{
								case ("floatsize"):
									{
										int tmp;
										if (int.TryParse(value, out tmp))
											floatSize.Value = Utils.Guardrails(tmp, 1, 3);
									}
									break;
								case ("loglevel"):
									{
										int tmp;
										if (int.TryParse(value, out tmp))
											debugLevel.Value = Utils.Guardrails(tmp, Logging.ERROR, Logging.TRACE);
										// Synced even when the value doesn't parse.
										Log.LogLevel = debugLevel.Value;
									}
									break;
							}
						}
					}

					// Empties the text for every rstl command, handled or not, so the rest of
					// TryRunCommand gets an empty string.
					text = "";
				}
			}
		}
	}

}
