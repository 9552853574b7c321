// Stand-in for MonoMod.Cil, MonoMod's IL editing API, working on the list of Harmony
// CodeInstructions that a Harmony transpiler is handed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Emit = System.Reflection.Emit;

namespace MonoMod.Cil
{
    public enum MoveType { After }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);
        public MethodBase Method;
        public List<CodeInstruction> Instrs;
    }

    public class ILCursor
    {
        private static readonly Dictionary<short, Emit.OpCode> opCodes = typeof(Emit.OpCodes).GetFields()
            .Select(field => (Emit.OpCode)field.GetValue(null)).ToDictionary(opCode => opCode.Value);
        private readonly ILContext context;
        public ILCursor(ILContext context) => this.context = context;
        public int Index { get; set; }

        public bool TryGotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates)
        {
            for (var i = Index; i + predicates.Length <= context.Instrs.Count; i++)
                if (predicates.Select((match, k) => match(context.Instrs[i + k])).All(matched => matched))
                {
                    Index = i + predicates.Length;
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Unlike MonoMod's Emit, whose int is a plain operand, this stub casts it to a short and
        /// uses it as a local index for Harmony.
        /// </summary>
        public void Emit(Mono.Cecil.Cil.OpCode opCode, int local) => Insert(new CodeInstruction(opCodes[opCode.Value], (short)local));
        public void EmitDelegate<T>(T cb) where T : Delegate => Insert(CodeInstruction.CallClosure(cb));
        private void Insert(CodeInstruction instruction) => context.Instrs.Insert(Index++, instruction);
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdfld(this CodeInstruction instr, Type type, string name) => instr.LoadsField(AccessTools.Field(type, name));
        public static bool MatchLdarg(this CodeInstruction instr, int index) => instr.IsLdarg(index);
        public static bool MatchLdloc(this CodeInstruction instr, out int index)
        {
            index = instr.IsLdloc() ? instr.LocalIndex() : -1;
            return index >= 0;
        }
        public static bool MatchDiv(this CodeInstruction instr) => instr.opcode == Emit.OpCodes.Div;
        public static bool MatchMul(this CodeInstruction instr) => instr.opcode == Emit.OpCodes.Mul;
    }
}
