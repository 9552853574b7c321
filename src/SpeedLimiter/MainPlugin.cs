/*
 * Plugin entry point that sets up logging, configuration and the stat hooks when the plugin wakes.
 */
using BepInEx;
using RiskOfOptions;

namespace SpeedLimiter
{
    [BepInPlugin("com.Renvirix.SpeedLimiter", "SpeedLimiter", "1.0.1")]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    public class MainPlugin : BaseUnityPlugin
    {
        public void Awake()
        {
            // Log is set first so hook failures reported during Initialize have a source, and the
            // config is bound before the hooks are added so the entries they read are not null.
            Log.Init(Logger);
            Changes.Main main = new Changes.Main();
            Changes.Config.SetupConfig(this.Config);
            main.Initialize();
        }
    }
}
