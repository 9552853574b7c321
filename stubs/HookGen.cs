// Stand-in for the On. and IL. hooks that MonoMod's HookGen generates for the game: adding to an
// event patches RoR2.CharacterBody.RecalculateStats at run time through Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using MonoMod.Cil;

namespace MonoMod
{
    internal static class HookGen
    {
        private static readonly Harmony harmony = new("MonoMod.HookGen");
        private static readonly MethodInfo method = AccessTools.Method(typeof(RoR2.CharacterBody), nameof(RoR2.CharacterBody.RecalculateStats));

        // Takes a transpiler off before adding it again, so that it runs once.
        internal static void Patch(HarmonyMethod prefix = null, HarmonyMethod transpiler = null)
        {
            if (transpiler != null) harmony.Unpatch(method, transpiler.method);
            harmony.Patch(method, prefix, null, transpiler);
        }
    }
}

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);

        // Set while orig calls the method again, so that its own body runs instead of the hooks.
        [ThreadStatic] private static bool inOrig;

        static CharacterBody() => MonoMod.HookGen.Patch(prefix: new HarmonyMethod(typeof(CharacterBody), nameof(Prefix)));
        public static event hook_RecalculateStats RecalculateStats;

        private static bool Prefix(global::RoR2.CharacterBody __instance)
        {
            if (inOrig)
            {
                inOrig = false;
                return true;
            }
            orig_RecalculateStats orig = self => { inOrig = true; self.RecalculateStats(); };
            foreach (hook_RecalculateStats hook in RecalculateStats?.GetInvocationList() ?? [])
            {
                var inner = orig;
                orig = self => hook(inner, self);
            }
            orig(__instance);
            return false;
        }
    }
}

namespace IL.RoR2
{
    public static class CharacterBody
    {
        private static ILContext.Manipulator manipulators;
        private static readonly HarmonyMethod transpiler = new(typeof(CharacterBody), nameof(Transpiler));

        public static event ILContext.Manipulator RecalculateStats
        {
            add { manipulators += value; MonoMod.HookGen.Patch(transpiler: transpiler); }
            remove { manipulators -= value; MonoMod.HookGen.Patch(transpiler: transpiler); }
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            var il = new ILContext { Method = original, Instrs = instructions.ToList() };
            manipulators?.Invoke(il);
            return il.Instrs;
        }
    }
}
