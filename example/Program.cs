// The start: the loader's part (Awake) and the game's (a body with the arguments as speed bonuses).
using System;
using System.Globalization;

new SpeedLimiter.MainPlugin().Awake();
var body = new RoR2.CharacterBody
{
    moveSpeedBonus = float.Parse(args[0], CultureInfo.InvariantCulture),
    attackSpeedBonus = float.Parse(args[1], CultureInfo.InvariantCulture),
};
body.RecalculateStats();
Console.WriteLine(FormattableString.Invariant($"moveSpeed: {body.moveSpeed}, attackSpeed: {body.attackSpeed}"));
