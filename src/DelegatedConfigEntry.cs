using BepInEx.Configuration;
using System;

namespace soldavex.ValheimMods
{
    /// <summary>
    /// Holds a bound setting; the handler given to the constructor runs on every later change of
    /// it. The bool says whether the server shares the setting with its clients, over the game's
    /// network, which one local game does not use.
    /// </summary>
    public class DelegatedConfigEntry<T>
    {
        private readonly EventHandler changeHandler;
        private ConfigEntry<T> configEntry;

        public DelegatedConfigEntry(bool serverShared) : this(null, serverShared) { }

        public DelegatedConfigEntry(EventHandler changeHandler, bool serverShared)
        {
            this.changeHandler = changeHandler;
        }

        public ConfigEntry<T> ConfigEntry
        {
            get { return configEntry; }
            set
            {
                configEntry = value;
                // Rebinding hands back the same entry, so the handler is subscribed once only.
                configEntry.SettingChanged -= changeHandler;
                configEntry.SettingChanged += changeHandler;
            }
        }

        public T Value
        {
            get { return configEntry.Value; }
            set { configEntry.Value = value; }
        }
    }
}
