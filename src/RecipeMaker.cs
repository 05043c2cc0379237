/*
 * Adds the mod's fishing recipes to the game's object database, driven by the recipe configuration
 * that has been read. InitFishingRecipes walks the configured entries and maps each name to an
 * ICustomRecipe. It skips any entry whose RecipeName already matches a recipe, so a repeat call
 * adds nothing twice. A missing recipe is created empty and filled by ConfigFishingRecipe, which
 * finds the crafting station, the crafted item and each requirement by prefab name. The recipe is
 * added only if every one of those lookups succeeded.
 */
using System;
using UnityEngine;

namespace soldavex.ValheimMods
{
    internal class RecipeMaker
    {

        /// <summary>
        /// Set when the class is first used, so the shared logger must already have been created
        /// with a level and name, or this throws.
        /// </summary>
        private static Logging mLog = Logging.GetLogger();

        public static void InitFishingRecipes(Recipes recipes)
        {
            ICustomRecipe recipeItem;
            foreach (RecipeDo rdo in recipes.RecipeList)
            {
                switch (rdo.Name)
                {
                    case "Recipe_FishingRod":
                        recipeItem = new FishingRod();
                        break;
                    case "Recipe_FishingBait":
                        recipeItem = new FishingBait();
                        break;
                    default:
                        mLog.Error($"Recipe {rdo.Name} not supported");
                        // An unknown recipe name leaves out only that recipe.
                        continue;
                }
                // Matches on the recipe object's name, which ConfigFishingRecipe sets to
                // RecipeName, so a recipe added by an earlier call is found here.
                Recipe recipe = ObjectDB.instance.m_recipes.Find(x => x.name.Equals(recipeItem.RecipeName));
                if (recipe == null)
                {
                    mLog.Debug($"{recipeItem.RecipeName} recipe not found. Adding...");
                    recipe = ScriptableObject.CreateInstance<Recipe>();
                    // On failure the new Recipe instance is left out of the database and the loop
                    // goes on to the next entry.
                    if (ConfigFishingRecipe(ref recipe, recipeItem, rdo))
                    {
                        ObjectDB.instance.m_recipes.Add(recipe);
                    }
                    else
                    {
                        mLog.Error($"Failed to add recipe {recipeItem.RecipeName}");
                    }
                }
                else
                    mLog.Debug($"{recipeItem.RecipeName} recipe already exists");
            }
        }

        /// <summary>
        /// Returns false at the first prefab or component it can't find, before it touches the item
        /// or the recipe, so a failed call changes neither. The item's shared data and the recipe's
        /// fields are written only after every lookup has succeeded.
        /// </summary>
        public static bool ConfigFishingRecipe(ref Recipe recipe, ICustomRecipe customRecipe, RecipeDo rdo)
        {
            // Get Crafting Station
            GameObject craftStationObj = ZNetScene.instance.GetPrefab(rdo.CraftingStation);
            if (craftStationObj == null)
            {
                mLog.Error($"Crafting station {rdo.CraftingStation} prefab is missing");
                return false;
            }
            CraftingStation craftingStation;
            if (!craftStationObj.TryGetComponent(out craftingStation))
            {
                mLog.Error($"Crafting station component {rdo.CraftingStation} is missing");
                return false;
            }

            // Get Item
            GameObject itemObj = ObjectDB.instance.GetItemPrefab(customRecipe.Prefab);
            if (itemObj == null)
            {
                mLog.Error($"Item {customRecipe.Prefab} prefab is missing");
                return false;
            }
            ItemDrop item;
            if (!itemObj.TryGetComponent(out item))
            {
                mLog.Error($"ItemDrop {customRecipe.Prefab} component is missing");
                return false;
            }

            // Get Requirements
            var rList = rdo.Requirements;
            if (rList == null)
            {
                mLog.Error($"Requirements for {customRecipe.RecipeName} are missing");
                return false;
            }
            // Builds one requirement per configured entry, in the same order, and an empty list
            // gives a recipe with no resources. With the default rod config, LinenThread becomes
            // amount 0 with 10 per level, and FineWood becomes 10 with 5 per level.
            Piece.Requirement[] reqs = new Piece.Requirement[rList.Count];
            for (int i=0;i<rList.Count;i++)
            {
                mLog.Debug($"Getting requirement {rList[i].Item}");
                GameObject reqObj = ObjectDB.instance.GetItemPrefab(rList[i].Item);
                if (reqObj == null)
                {
                    mLog.Error($"Requirement {rList[i].Item} prefab is missing");
                    return false;
                }
                ItemDrop reqItem;
                if (!reqObj.TryGetComponent(out reqItem))
                {
                    mLog.Error($"ItemDrop {rList[i].Item} component is missing");
                    return false;
                }
                mLog.Debug($"Requirement item {i} {reqItem.m_itemData.m_shared.m_name}");
                reqs[i] = new Piece.Requirement();
                reqs[i].m_amount = rList[i].Amount;
                // Whether resources come back is taken from the custom recipe, so all requirements
                // of one recipe share the same setting.
                reqs[i].m_recover = customRecipe.RecoverPieces;
                reqs[i].m_amountPerLevel = rList[i].AmountPerLevel;
                reqs[i].m_resItem = reqItem;
                mLog.Debug($"Amount {reqs[i].m_amount}");
                mLog.Debug($"Amount per level {reqs[i].m_amountPerLevel}");
                mLog.Debug($"Recover {reqs[i].m_recover}");

            }

            // Set Miscelaneous item configurations
            item.m_itemData.m_shared.m_canBeReparied = customRecipe.CanBeRepaired;
            item.m_itemData.m_shared.m_maxQuality = customRecipe.MaxQuality;
            item.m_itemData.m_shared.m_maxDurability = customRecipe.MaxDurability;
            item.m_itemData.m_shared.m_useDurability = customRecipe.UseDurability;

            // Set the recipe attributes from the config
            recipe.m_craftingStation = craftingStation;
            // The crafting station also serves as repair station, but only for items that can be
            // repaired; otherwise no repair station is set.
            recipe.m_repairStation = customRecipe.CanBeRepaired ? craftingStation : null;
            recipe.m_amount = rdo.Amount;
            recipe.m_enabled = rdo.Enabled;
            recipe.m_minStationLevel = rdo.MinStationLevel;
            recipe.m_item = item;
            recipe.m_resources = reqs;
            recipe.name = customRecipe.RecipeName;
            return true;
        }

    }
    /// <summary>
    /// RecipeName is both the lookup key and the name given to a created recipe, and Prefab names
    /// the crafted item's prefab. The repair, quality, durability and recovery values are copied
    /// onto the item and its requirements.
    /// </summary>
    public interface ICustomRecipe
    {
        string Item { get; }
        string RecipeName { get; }
        string Prefab { get; }
        bool CanBeRepaired { get; }
        int MaxQuality { get; }
        float MaxDurability { get; }
        bool UseDurability { get; }
        bool RecoverPieces { get; }
    }
}
