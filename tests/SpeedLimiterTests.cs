// Each test starts the plug-in as the loader does, from a new config file, capturing the log.
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RoR2;
using SpeedLimiter;
using SpeedLimiter.Changes;
using UnityEngine;
using Xunit;

public class SpeedLimiterTests
{
    /// <summary>
    /// Must equal the path that BaseUnityPlugin builds, so that deleting it makes Awake start from
    /// default values.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/com.Renvirix.SpeedLimiter.cfg";
    private readonly StringWriter log = new();
    /// <summary>
    /// ModSettingsManager.Options is static and keeps growing across tests, and field initializers
    /// run before the constructor body, so this count is taken before Awake adds any options.
    /// </summary>
    private readonly int optionsBefore = ModSettingsManager.Options.Count;

    public SpeedLimiterTests()
    {
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        // The console is redirected before Awake because the stub logger writes to Console, and
        // the tests read that output from log.
        Console.SetOut(log);
        new MainPlugin().Awake();
    }

    private static CharacterBody Recalculate(float moveSpeedBonus = 0, float attackSpeedBonus = 0)
    {
        var body = new CharacterBody { moveSpeedBonus = moveSpeedBonus, attackSpeedBonus = attackSpeedBonus };
        body.RecalculateStats();
        return body;
    }

    [Fact]
    public void AwakeWritesTheDefaultSettingsAndRegistersAnOptionForEach()
    {
        Assert.Equal(4, ModSettingsManager.Options.Count - optionsBefore);
        // Keeping only lines that contain '=' and do not start with '#' drops section headers,
        // descriptions and blank lines, leaving the Key = Value pairs for both sections.
        Assert.Equal(new[] { "Enable Limiter = True", "Speed Limit = 2", "Enable Limiter = True", "Speed Limit = 2" },
            File.ReadAllLines(ConfigPath).Where(line => line.Contains('=') && !line.StartsWith('#')));
    }

    [Fact]
    public void SetupConfigReadsTheEditedFileBySectionAndKey()
    {
        var path = Path.GetTempFileName();
        // The attack section has no Enable Limiter line, so that entry keeps its default of True,
        // which is what the assertion expects.
        File.WriteAllText(path, "[Move Speed Limiter]\nEnable Limiter = False\nSpeed Limit = 3\n[Attack Speed Limiter]\nSpeed Limit = 1.5\n");
        Config.SetupConfig(new ConfigFile(path));
        Assert.Equal((false, 3f, true, 1.5f),
            (Config.moveSpeedEnable.Value, Config.moveSpeedLimit.Value, Config.atkSpeedEnable.Value, Config.atkSpeedLimit.Value));
    }

    [Fact]
    public void RegisterConfigFloatFormatsTheSliderAsAPercentOnlyWhenAsked()
    {
        var cfg = new ConfigFile(Path.GetTempFileName());
        Config.RegisterConfigFloat(cfg, "S", "Percent", 50, "", 0, 100, true, true);
        var slider = (SliderConfig)ModSettingsManager.Options[^1].Config;
        Assert.Equal((0f, 100f, "{0:0}%", true), (slider.min, slider.max, slider.FormatString, slider.restartRequired));
        // Options[^2] is the last option Awake registered, so this checks that a slider not asked
        // for a percent keeps the plain {0} format.
        Assert.Equal("{0}", ((SliderConfig)ModSettingsManager.Options[^2].Config).FormatString);
    }

    [Fact]
    public void AttackSpeedIsCappedAtTheLimitWhileTheLimiterIsOn()
    {
        // Base attack speed 1 with a bonus of 2.5 gives 3.5, which the default limit of 2 caps to
        // 2, while 1 × 1.5 = 1.5 is under the limit and stays the same.
        Assert.Equal(2f, Recalculate(attackSpeedBonus: 2.5f).attackSpeed);
        Assert.Equal(1.5f, Recalculate(attackSpeedBonus: 0.5f).attackSpeed);
        // The value changes after Awake, so the limiter must read the entry on every recalculation
        // for the next result to come out uncapped at 3.5.
        Config.atkSpeedEnable.Value = false;
        Assert.Equal(3.5f, Recalculate(attackSpeedBonus: 2.5f).attackSpeed);
    }

    [Fact]
    public void MoveSpeedMultiplierIsCappedAtTheLimitWhileTheLimiterIsOn()
    {
        // Base move speed 7 with a bonus of 2 gives a multiplier of 3, or 21; capping the
        // multiplier at 2 gives 14, and a bonus of 0.5 gives 7 × 1.5 = 10.5, which stays under the
        // cap.
        Assert.Equal(14f, Recalculate(moveSpeedBonus: 2).moveSpeed);
        Assert.Equal(10.5f, Recalculate(moveSpeedBonus: 0.5f).moveSpeed);
        Config.moveSpeedEnable.Value = false;
        Assert.Equal(21f, Recalculate(moveSpeedBonus: 2).moveSpeed);
        Assert.DoesNotContain("failed!", log.ToString());
    }

    [Fact]
    public void DumpComponentsLogsEachComponentOfTheObjectAndItsChildren()
    {
        var parent = new GameObject("Parent", typeof(MonoBehaviour));
        new GameObject("Child", typeof(MonoBehaviour)).transform.SetParent(parent.transform);
        // Clearing the log drops what Awake wrote, so only the dump's lines are left.
        log.GetStringBuilder().Clear();
        Main.DumpComponents(parent);
        // Each object lists its own components first, with its Transform ahead of the rest, and
        // then its children's; each line is cut after "] " to remove the stub logger's bracketed
        // prefix.
        Assert.Equal(new[] { "Parent (UnityEngine.Transform)", "Parent (UnityEngine.MonoBehaviour)", "Child (UnityEngine.Transform)", "Child (UnityEngine.MonoBehaviour)" },
            log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(line => line[(line.IndexOf("] ") + 2)..]));
    }
}
