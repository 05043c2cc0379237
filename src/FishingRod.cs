/*
 * Describes the rod recipe through ICustomRecipe, with its item and prefab names taken from the
 * plug-in class. The rod can be repaired, uses durability, recovers its pieces and reaches quality
 * 4.
 */
namespace soldavex.ValheimMods
{
    public class FishingRod : ICustomRecipe
    {
        public string Item => ReelySpecTackleLure.rodItemName;
        public string RecipeName => "Recipe_FishingRod";
        public string Prefab => ReelySpecTackleLure.rodPrefabName;
        public bool CanBeRepaired => true;
        public int MaxQuality => 4;
        public float MaxDurability => 100f;
        public bool UseDurability => true;
        public bool RecoverPieces => true;
    }
}
