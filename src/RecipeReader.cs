/*
 * Loads the recipe list from RSTLrecipes.json in the folder of the running assembly, and falls
 * back to the embedded default JSON when that fails. Recipes, RecipeDo and RequirementDo follow
 * the JSON's shape and are filled by Json.NET.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.IO;

namespace soldavex.ValheimMods
{
    public static class RecipeReader
    {
        private static Logging mLog = Logging.GetLogger();

        /// <summary>
        /// Used whenever the file can't be read or parsed. The bait requirements give no
        /// AmountPerLevel, so it deserializes to 0 for them.
        /// </summary>
        private static string defaultJson =
@"
{
  ""RecipeList"": [
    {
      ""Name"": ""Recipe_FishingRod"",
	  ""Amount"": 1,
	  ""Enabled"": true,
	  ""CraftingStation"": ""piece_workbench"",
	  ""MinStationLevel"": 2,
      ""Requirements"": [
        {
          ""Item"": ""LinenThread"",
          ""Amount"": 0,
		  ""AmountPerLevel"": 10
        },
        {
          ""Item"": ""FineWood"",
          ""Amount"": 10,
		  ""AmountPerLevel"": 5
        }
      ]
    },
    {
      ""Name"": ""Recipe_FishingBait"",
	  ""Amount"": 20,
	  ""Enabled"": true,
	  ""CraftingStation"": ""piece_cauldron"",
	  ""MinStationLevel"": 2,
      ""Requirements"": [
        {
          ""Item"": ""Entrails"",
          ""Amount"": 10
        },
        {
          ""Item"": ""Feathers"",
          ""Amount"": 5
        }
      ]
    }
  ]
}
";

        /// <summary>
        /// Any exception lands in the catch: a missing file, a bad path or malformed JSON. The
        /// result therefore comes from either the file or the default, and the default is parsed
        /// only in that case.
        /// </summary>
        public static Recipes ReadRecipes()
        {
            mLog.Debug("ReadRecipes");
            Recipes recipes = null;
            Assembly _assembly = Assembly.GetExecutingAssembly();
            try
            {
                FileInfo fileInfo = new FileInfo(_assembly.Location);
                var json_dir = fileInfo.DirectoryName;
                var filename = Path.Combine(json_dir, "RSTLrecipes.json");
                string json_rules = File.ReadAllText(filename);
                // A file that deserializes to null (an empty file or the literal null) uses the
                // defaults too.
                recipes = JsonConvert.DeserializeObject<Recipes>(json_rules) ?? throw new InvalidDataException();
            }
            catch (Exception)
            {
                mLog.Warning("Can't read RSTLrecipes.json. Using default config.");
                recipes = JsonConvert.DeserializeObject<Recipes>(defaultJson);
            }
            return recipes;
        }

    }

    public class Recipes
    {
        public List<RecipeDo> RecipeList { get; set; }
        public Recipes() { }

    }

    [Serializable]
    public class RequirementDo
    {
        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }

        public RequirementDo(string i, int a,int apl)
        {
            Item = i;
            Amount = a;
            AmountPerLevel= apl;
        }
    }

    [Serializable]
    public class RecipeDo
    {
        public string Name { get; set; }
        /// <summary>
        /// How many items one craft yields, copied to the recipe's m_amount; the default bait gives
        /// 20.
        /// </summary>
        public int Amount { get; set; }
        public bool Enabled { get; set; }
        public string CraftingStation { get; set; }
        public int MinStationLevel { get; set; }
        /// <summary>
        /// Each entry names an item prefab, a base amount and a per-level amount, which
        /// ConfigFishingRecipe looks up by name.
        /// </summary>
        public List<RequirementDo> Requirements { get; set; }
        public RecipeDo() { }
    }
}
