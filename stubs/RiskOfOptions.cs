// Stand-in for RiskOfOptions, the in-game settings menu: it keeps the registered options, in the
// order added, for the menu to show.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static readonly List<BaseOption> Options = new();
        /// <summary>
        /// Only appends to a list here, while RiskOfOptions adds the option to the calling mod's
        /// settings page.
        /// </summary>
        public static void AddOption(BaseOption option) => Options.Add(option);
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        public ConfigEntryBase Entry;
        public BaseOptionConfig Config;
    }

    public class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> entry, CheckBoxConfig config) => (Entry, Config) = (entry, config);
    }

    public class SliderOption : BaseOption
    {
        public SliderOption(ConfigEntry<float> entry, SliderConfig config) => (Entry, Config) = (entry, config);
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public abstract class BaseOptionConfig
    {
        public bool restartRequired;
    }

    public class CheckBoxConfig : BaseOptionConfig { }

    public class SliderConfig : BaseOptionConfig
    {
        public float min, max;
        public string FormatString;
    }
}
