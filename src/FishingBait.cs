/*
 * Describes the bait recipe through ICustomRecipe: item "$item_fishingbait", prefab FishingBait,
 * one quality level, with no repair, durability or recovered pieces.
 */
namespace soldavex.ValheimMods
{
    public class FishingBait : ICustomRecipe
    {
        public string Item => "$item_fishingbait";
        public string RecipeName => "Recipe_FishingBait";
        public string Prefab => "FishingBait";
        public bool CanBeRepaired => false;
        public int MaxQuality => 1;
        public float MaxDurability => 100f;
        public bool UseDurability => false;
        public bool RecoverPieces => false;
    }
}
