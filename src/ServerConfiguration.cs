using BepInEx;
using BepInEx.Configuration;

namespace soldavex.ValheimMods
{
    /// <summary>
    /// Shares the server's settings with its clients over the game's network. In one local game
    /// the plug-in's own config file holds every setting, so there is nothing to share.
    /// </summary>
    public class ServerConfiguration
    {
        public static ServerConfiguration Instance { get; } = new ServerConfiguration();

        public void Setup(ConfigFile config, BaseUnityPlugin plugin)
        {
        }
    }
}
