using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using soldavex.ValheimMods;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-in's statics are shared: the host starts it once for all tests.</summary>
public abstract class Loaded
{
    protected static readonly Rolls Rolls = new Rolls { Result = 1 };
    protected static readonly string ConfigFile;

    static Loaded()
    {
        Host.Start(Path.Combine(Path.GetTempPath(), "rstl-" + Guid.NewGuid()));
        ConfigFile = Path.Combine(Paths.ConfigPath, "soldavex.valheim_mod.reelyspectacklelure.cfg");
        typeof(ReelySpecTackleLure).GetField("rand", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Rolls);
    }

    /// <summary>The player types the text in the game's console.</summary>
    protected static Terminal Type(string text)
    {
        var terminal = new Terminal();
        terminal.TryRunCommand(text);
        return terminal;
    }

    /// <summary>The player edits the config file, then types "rstl config".</summary>
    protected static void Edit(string key, string value)
    {
        File.WriteAllText(ConfigFile, Regex.Replace(File.ReadAllText(ConfigFile), $"(?m)^{key} = .*$", $"{key} = {value}"));
        Type("rstl config");
    }

    protected static string Logged(Action action)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>The game sets up its object database anew, then the local player's data loads.</summary>
    protected static void Load()
    {
        Host.Game.SetupObjectDB();
        new PlayerProfile().LoadPlayerData(Host.Player);
    }

    protected static Recipe Recipe(string name) => ObjectDB.instance.m_recipes.Find(r => r.name == name);
}

/// <summary>The plug-in's rolls: each answers Result and keeps the bound it was asked for.</summary>
public class Rolls : System.Random
{
    public int Result;
    public List<int> Asked = new List<int>();

    public override int Next(int maxValue)
    {
        Asked.Add(maxValue);
        return Result;
    }

    public override double NextDouble() => 0;
}
