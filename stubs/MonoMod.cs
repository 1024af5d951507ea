// Stand-in for MonoMod.Cil and MonoMod.Utils: IL manipulation of a game method's body, read with the real
// Mono.Cecil, and the step that turns the manipulated body into a method that runs (a DynamicMethod).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;
using OpCode = Mono.Cecil.Cil.OpCode;
using OpCodes = Mono.Cecil.Cil.OpCodes;

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public readonly MethodDefinition Method;

        public ILContext(MethodDefinition method) => Method = method;

        public Collection<Instruction> Instrs => Method.Body.Instructions;
    }

    public class ILLabel
    {
        public readonly Instruction Target;

        public ILLabel(Instruction target) => Target = target;
    }

    public class ILCursor
    {
        static readonly List<Delegate> delegates = new();
        readonly ILContext context;

        public ILCursor(ILContext context) => this.context = context;

        /// <summary>The place where the next emitted instruction goes: before the instruction at this index.</summary>
        public int Index { get; set; }

        /// <summary>Finds the predicates matched by consecutive instructions from Index on, and stands before the first.</summary>
        public bool TryGotoNext(params Func<Instruction, bool>[] predicates)
        {
            var instrs = context.Instrs;
            for (var start = Index; start + predicates.Length <= instrs.Count; start++)
            {
                if (predicates.Select((predicate, i) => predicate(instrs[start + i])).All(matched => matched))
                {
                    Index = start;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Inserts at the cursor; branches to the instruction at the cursor still go to that instruction.</summary>
        public ILCursor Emit(OpCode opCode) => Insert(Instruction.Create(opCode));

        /// <summary>Emits a call of the delegate, taking its one argument from the stack.</summary>
        public ILCursor EmitDelegate<T>(T action) where T : Delegate
        {
            delegates.Add(action);
            Insert(Instruction.Create(OpCodes.Ldc_I4, delegates.Count - 1));
            var call = Instruction.Create(OpCodes.Nop);
            call.OpCode = OpCodes.Call;
            call.Operand = typeof(ILCursor).GetMethod(nameof(Invoke), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(typeof(T).GetMethod("Invoke").GetParameters().Single().ParameterType);
            return Insert(call);
        }

        static void Invoke<TArgument>(TArgument argument, int id) => ((Action<TArgument>)delegates[id])(argument);

        ILCursor Insert(Instruction instruction)
        {
            context.Instrs.Insert(Index++, instruction);
            return this;
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdcR4(this Instruction instr, float value) => instr.OpCode == OpCodes.Ldc_R4 && (float)instr.Operand == value;
        public static bool MatchPop(this Instruction instr) => instr.OpCode == OpCodes.Pop;
        public static bool MatchRet(this Instruction instr) => instr.OpCode == OpCodes.Ret;

        public static bool MatchLdarg(this Instruction instr, int value) => instr.OpCode.Code switch
        {
            >= Code.Ldarg_0 and <= Code.Ldarg_3 => instr.OpCode.Code - Code.Ldarg_0 == value,
            Code.Ldarg or Code.Ldarg_S => ((ParameterDefinition)instr.Operand).Sequence == value,
            _ => false
        };

        public static bool MatchLdcI4(this Instruction instr, int value) => instr.OpCode.Code switch
        {
            >= Code.Ldc_I4_M1 and <= Code.Ldc_I4_8 => instr.OpCode.Code - Code.Ldc_I4_0 == value,
            Code.Ldc_I4_S => (sbyte)instr.Operand == value,
            Code.Ldc_I4 => (int)instr.Operand == value,
            _ => false
        };

        public static bool MatchCallvirt<T>(this Instruction instr, string name) => instr.OpCode == OpCodes.Callvirt && Is<T>(instr.Operand, name);
        public static bool MatchLdfld<T>(this Instruction instr, string name) => instr.OpCode == OpCodes.Ldfld && Is<T>(instr.Operand, name);
        public static bool MatchStfld<T>(this Instruction instr, string name) => instr.OpCode == OpCodes.Stfld && Is<T>(instr.Operand, name);

        public static bool MatchBrtrue(this Instruction instr, out ILLabel label) => MatchBranch(instr, Code.Brtrue, Code.Brtrue_S, out label);
        public static bool MatchBrfalse(this Instruction instr, out ILLabel label) => MatchBranch(instr, Code.Brfalse, Code.Brfalse_S, out label);

        static bool MatchBranch(Instruction instr, Code code, Code shortCode, out ILLabel label)
        {
            label = instr.OpCode.Code == code || instr.OpCode.Code == shortCode ? new ILLabel((Instruction)instr.Operand) : null;
            return label != null;
        }

        /// <summary>A member named name and declared on T; Cecil writes a nested type's name with '/'.</summary>
        static bool Is<T>(object operand, string name) =>
            operand is MemberReference member && member.Name == name && member.DeclaringType.FullName.Replace('/', '+') == typeof(T).FullName;
    }
}

namespace MonoMod.Utils
{
    public static class ILCompiler
    {
        static readonly Dictionary<string, System.Reflection.Emit.OpCode> opCodes = typeof(System.Reflection.Emit.OpCodes)
            .GetFields().Select(field => (System.Reflection.Emit.OpCode)field.GetValue(null)).ToDictionary(op => op.Name);

        /// <summary>
        /// Compiles a Cecil body of the instance method original into a static DynamicMethod whose first parameter is
        /// the instance. Members that the body names are resolved through original's module by their metadata tokens.
        /// Short branches and argument forms are widened, since inserted instructions may put a target out of reach.
        /// </summary>
        public static DynamicMethod Compile(this MethodDefinition definition, MethodInfo original)
        {
            var parameters = original.GetParameters().Select(p => p.ParameterType).Prepend(original.DeclaringType).ToArray();
            var method = new DynamicMethod(original.Name, original.ReturnType, parameters, original.DeclaringType, true);
            var il = method.GetILGenerator();
            var locals = original.GetMethodBody().LocalVariables.Select(local => il.DeclareLocal(local.LocalType)).ToArray();
            var instrs = definition.Body.Instructions;
            var labels = instrs.ToDictionary(instr => instr, _ => il.DefineLabel());
            foreach (var instr in instrs)
            {
                il.MarkLabel(labels[instr]);
                var operand = instr.Operand is MemberReference reference ? original.Module.ResolveMember(reference.MetadataToken.ToInt32()) : instr.Operand;
                var op = opCodes[operand is sbyte ? instr.OpCode.Name : instr.OpCode.Name.Replace(".s", "")];
                switch (operand)
                {
                    case null: il.Emit(op); break;
                    case Instruction target: il.Emit(op, labels[target]); break;
                    case ParameterDefinition parameter: il.Emit(op, (short)parameter.Sequence); break;
                    case VariableDefinition variable: il.Emit(op, locals[variable.Index]); break;
                    case sbyte value: il.Emit(op, value); break;
                    case int value: il.Emit(op, value); break;
                    case long value: il.Emit(op, value); break;
                    case float value: il.Emit(op, value); break;
                    case double value: il.Emit(op, value); break;
                    case string value: il.Emit(op, value); break;
                    case FieldInfo field: il.Emit(op, field); break;
                    case MethodInfo called: il.Emit(op, called); break;
                    case ConstructorInfo constructor: il.Emit(op, constructor); break;
                    case Type type: il.Emit(op, type); break;
                    default: throw new NotSupportedException($"{instr.OpCode} {operand}");
                }
            }
            return method;
        }
    }
}
