/*
 * Caps character movement speed and attack speed at limits the user sets. Config binds four
 * BepInEx entries and shows each one in Risk of Options as a checkbox or a slider. Main then hooks
 * CharacterBody.RecalculateStats twice. One hook patches the method's IL to clamp a movement-speed
 * multiplier local before it is used. The other wraps the method to clamp attackSpeed after it
 * finishes. Both clamps read the entries' Value on every recalculation, so SetupConfig must run
 * before either hook fires.
 */
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;
using UnityEngine;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using System;

namespace SpeedLimiter.Changes
{
    /// <summary>
    /// Holds the entries the hooks read; they stay null until SetupConfig has run.
    /// </summary>
    public static class Config
    {
        public static ConfigEntry<bool> moveSpeedEnable { get; set; }
        public static ConfigEntry<bool> atkSpeedEnable { get; set; }
        public static ConfigEntry<float> moveSpeedLimit { get; set; }
        public static ConfigEntry<float> atkSpeedLimit { get; set; }

        /// <summary>
        /// The two sections differ, so the repeated "Enable Limiter" and "Speed Limit" keys become
        /// four separate entries. Both limits default to 2, both sliders span 1 to 10, and none of
        /// the options asks for a restart.
        /// </summary>
        public static void SetupConfig(ConfigFile cfg)
        {
            moveSpeedEnable = RegisterConfigBool(cfg, "Move Speed Limiter", "Enable Limiter", true, "Enables the limit to movement speed.");
            moveSpeedLimit = RegisterConfigFloat(cfg, "Move Speed Limiter", "Speed Limit", 2, "Changes the limit to movement speed (1 = base move speed).", 1, 10);
            atkSpeedEnable = RegisterConfigBool(cfg, "Attack Speed Limiter", "Enable Limiter", true, "Enables the limit to attack speed.");
            atkSpeedLimit = RegisterConfigFloat(cfg, "Attack Speed Limiter", "Speed Limit", 2, "Changes the limit to attack speed (1 = base attack speed).", 1, 10);
        }
        /// <summary>
        /// Binds the entry, then registers a checkbox tied to that same entry, so a change made in
        /// the options menu is the value the hooks read next.
        /// </summary>
        public static ConfigEntry<bool> RegisterConfigBool(ConfigFile cfg, string section, string key, bool defaultValue, string description, bool restart = false)
        {
            var configEntry = cfg.Bind(section, key, defaultValue, description);

            var checkBoxConfig = new CheckBoxConfig();
            checkBoxConfig.restartRequired = restart;
            ModSettingsManager.AddOption(new CheckBoxOption(configEntry, checkBoxConfig));
            return configEntry;
        }

        /// <summary>
        /// With percent set, the slider shows whole numbers followed by a % sign; otherwise it
        /// shows the raw value. The min and max values only set the slider's range.
        /// </summary>
        public static ConfigEntry<float> RegisterConfigFloat(ConfigFile cfg, string section, string key, float defaultValue, string description, float minValue, float maxValue, bool percent = false, bool restart = false)
        {
            var configEntry = cfg.Bind(section, key, defaultValue, description);

            var sliderConfig = new SliderConfig() { min = minValue, max = maxValue };
            sliderConfig.restartRequired = restart;
            sliderConfig.FormatString = percent ? "{0:0}%" : "{0}";
            ModSettingsManager.AddOption(new SliderOption(configEntry, sliderConfig));
            return configEntry;
        }
    }
    public class Main
    {
        public void Initialize()
        {
            On.RoR2.CharacterBody.RecalculateStats += OnRecalcStats;
            IL.RoR2.CharacterBody.RecalculateStats += IL_RecalcStats;
        }
        /// <summary>
        /// Lets the original method compute every stat first, then lowers attackSpeed to the limit
        /// if it is above it. For example, with a limit of 2, a value of 2.8 becomes 2 and 1.6 is
        /// left alone.
        /// </summary>
        private void OnRecalcStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, RoR2.CharacterBody self)
        {
            orig(self);
            if (Config.atkSpeedEnable.Value == true)
            {
                if (self.attackSpeed > Config.atkSpeedLimit.Value)
                {
                    self.attackSpeed = Config.atkSpeedLimit.Value;
                }
            }
        }
        /// <summary>
        /// Anchors on the loads of baseMoveSpeed and levelMoveSpeed, then searches after them for
        /// the first load-load-load-divide-multiply run. If either search fails, an error naming
        /// that stage (1.1 or 1.2) is logged and the method is left unpatched.
        /// </summary>
        public void IL_RecalcStats(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            int multiplierLoc = -1; int divisorLoc = -1;
            if (c.TryGotoNext(MoveType.After,
                 x => x.MatchLdfld(typeof(RoR2.CharacterBody), "baseMoveSpeed"),
                 x => x.MatchLdarg(0),
                 x => x.MatchLdfld(typeof(RoR2.CharacterBody), "levelMoveSpeed")
                ))
            {
                // Matches a load, a division by a second local and a multiplication, capturing the
                // two divided locals; only multiplierLoc is altered.
                if (c.TryGotoNext(MoveType.After,
                     x => x.MatchLdloc(out _),
                     x => x.MatchLdloc(out multiplierLoc),
                     x => x.MatchLdloc(out divisorLoc),
                     x => x.MatchDiv(),
                     x => x.MatchMul()
                    ))
                {
                    // Steps back over the five matched instructions so the clamp runs before multiplierLoc
                    // is read.
                    c.Index -= 5;

                    // Pushes the current multiplier, passes it through the clamp, and stores the
                    // result back, so the original instructions that follow read the limited
                    // value.
                    c.Emit(OpCodes.Ldloc, multiplierLoc);
                    // When the limiter is enabled, returns the smaller of the multiplier and the
                    // limit; for example, with a limit of 2, 3.5 gives 2 and 1.5 gives 1.5. When
                    // it is disabled, the multiplier passes through unchanged.
                    c.EmitDelegate<Func<float, float>>((multiplier) => // calc movementspeedulimit value
                    {
                        if (Config.moveSpeedEnable.Value == true)
                        {
                            if (multiplier > Config.moveSpeedLimit.Value) // attempt to limit movement speed
                            {
                                return Config.moveSpeedLimit.Value;
                            }
                            else
                            {
                                return multiplier;
                            }
                        } else
                        {
                            return multiplier;
                        }
                    });
                    c.Emit(OpCodes.Stloc, multiplierLoc);
                }
                else { Log.Error(il.Method.Name + " Hook 1.2 failed!"); }
            }
            else { Log.Error(il.Method.Name + " Hook 1.1 failed!"); }
        }
        /// <summary>
        /// Writes each component found on the object and its children through Log.Message, so
        /// Log.Init must have run first.
        /// </summary>
        public static void DumpComponents(GameObject gameObject) {
            var components = gameObject.GetComponentsInChildren(typeof(Component));
            foreach(var element in components)
            {
                Log.Message(element);
            }
        }
    }
}
