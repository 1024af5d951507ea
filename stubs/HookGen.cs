// Stand-in for the hooks that MonoMod's HookGen generates for the game: the On.* events, which wrap a game method
// in hooks, and the IL.* events, which rewrite its body. One HookEndpoint per hooked game method serves both.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Mono.Cecil;
using MonoMod.Cil;
using MonoMod.Utils;

namespace On
{
    /// <summary>
    /// One hooked game method. Call runs the newest On hook first, with an orig that runs the hooks added before it
    /// and last the method's body: its own orig_&lt;name&gt;, or that body as the IL manipulators rewrote it.
    /// </summary>
    public sealed class HookEndpoint<TOrig, THook> where TOrig : Delegate where THook : Delegate
    {
        readonly MethodInfo body;
        readonly List<THook> hooks = new();
        readonly List<ILContext.Manipulator> manipulators = new();

        public TOrig Call { get; private set; }

        public HookEndpoint(Type type, string bodyName)
        {
            body = type.GetMethod(bodyName, BindingFlags.Instance | BindingFlags.NonPublic);
            Rebuild();
        }

        public void Add(THook hook) => Change(() => hooks.Add(hook));
        public void Remove(THook hook) => Change(() => hooks.Remove(hook));
        public void Add(ILContext.Manipulator manipulator) => Change(() => manipulators.Add(manipulator));
        public void Remove(ILContext.Manipulator manipulator) => Change(() => manipulators.Remove(manipulator));

        void Change(Action change)
        {
            change();
            Rebuild();
        }

        void Rebuild()
        {
            // Hooks take effect only through Call, which the game stubs' public methods forward
            // to. The method is never patched as a MonoMod detour patches it, so a direct call of
            // orig_<name> runs none of the hooks.
            Call = manipulators.Count == 0 ? (TOrig)Delegate.CreateDelegate(typeof(TOrig), body) : Manipulated();
            var parameters = typeof(TOrig).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            foreach (var hook in hooks)
            {
                var arguments = parameters.Prepend<Expression>(Expression.Constant(Call, typeof(TOrig)));
                Call = Expression.Lambda<TOrig>(Expression.Invoke(Expression.Constant(hook), arguments), parameters).Compile();
            }
        }

        /// <summary>Runs every manipulator on a fresh copy of the body, read from the game's assembly.</summary>
        TOrig Manipulated()
        {
            using var module = ModuleDefinition.ReadModule(body.Module.FullyQualifiedName);
            var definition = (MethodDefinition)module.LookupToken(body.MetadataToken);
            var context = new ILContext(definition);
            manipulators.ForEach(manipulator => manipulator(context));
            return (TOrig)definition.Compile(body).CreateDelegate(typeof(TOrig));
        }
    }

    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        internal static readonly HookEndpoint<orig_OnModsInit, hook_OnModsInit> OnModsInitHook = new(typeof(global::RainWorld), "orig_OnModsInit");
        public static event hook_OnModsInit OnModsInit { add => OnModsInitHook.Add(value); remove => OnModsInitHook.Remove(value); }
    }

    public static class Room
    {
        public delegate global::ChunkSoundEmitter orig_PlaySound_SoundID_BodyChunk_bool_float_float(global::Room self, global::SoundID soundId, global::BodyChunk chunk, bool loop, float vol, float pitch);
        public delegate global::ChunkSoundEmitter hook_PlaySound_SoundID_BodyChunk_bool_float_float(orig_PlaySound_SoundID_BodyChunk_bool_float_float orig, global::Room self, global::SoundID soundId, global::BodyChunk chunk, bool loop, float vol, float pitch);
        internal static readonly HookEndpoint<orig_PlaySound_SoundID_BodyChunk_bool_float_float, hook_PlaySound_SoundID_BodyChunk_bool_float_float> PlaySoundHook = new(typeof(global::Room), "orig_PlaySound");
        public static event hook_PlaySound_SoundID_BodyChunk_bool_float_float PlaySound_SoundID_BodyChunk_bool_float_float { add => PlaySoundHook.Add(value); remove => PlaySoundHook.Remove(value); }
    }

    public static class JetFish
    {
        public delegate void orig_Update(global::JetFish self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::JetFish self, bool eu);
        internal static readonly HookEndpoint<orig_Update, hook_Update> UpdateHook = new(typeof(global::JetFish), "orig_Update");
        public static event hook_Update Update { add => UpdateHook.Add(value); remove => UpdateHook.Remove(value); }
    }

    public static class Lizard
    {
        public delegate void orig_EnterAnimation(global::Lizard self, global::Lizard.Animation animation, bool forceAnimationChange);
        public delegate void hook_EnterAnimation(orig_EnterAnimation orig, global::Lizard self, global::Lizard.Animation animation, bool forceAnimationChange);
        internal static readonly HookEndpoint<orig_EnterAnimation, hook_EnterAnimation> EnterAnimationHook = new(typeof(global::Lizard), "orig_EnterAnimation");
        public static event hook_EnterAnimation EnterAnimation { add => EnterAnimationHook.Add(value); remove => EnterAnimationHook.Remove(value); }
    }

    public static class LizardJumpModule
    {
        public delegate void orig_Jump(global::LizardJumpModule self);
        public delegate void hook_Jump(orig_Jump orig, global::LizardJumpModule self);
        internal static readonly HookEndpoint<orig_Jump, hook_Jump> JumpHook = new(typeof(global::LizardJumpModule), "orig_Jump");
        public static event hook_Jump Jump { add => JumpHook.Add(value); remove => JumpHook.Remove(value); }
    }

    /// <summary>
    /// Unlike HookGen's On.Player, which has a public event for each method, this class has no
    /// public Jump or ClassMechanicsArtificer event, so only the IL events in IL.Player add to
    /// these endpoints.
    /// </summary>
    public static class Player
    {
        public delegate void orig_Jump(global::Player self);
        public delegate void hook_Jump(orig_Jump orig, global::Player self);
        internal static readonly HookEndpoint<orig_Jump, hook_Jump> JumpHook = new(typeof(global::Player), "orig_Jump");

        public delegate void orig_ClassMechanicsArtificer(global::Player self);
        public delegate void hook_ClassMechanicsArtificer(orig_ClassMechanicsArtificer orig, global::Player self);
        internal static readonly HookEndpoint<orig_ClassMechanicsArtificer, hook_ClassMechanicsArtificer> ClassMechanicsArtificerHook = new(typeof(global::Player), "orig_ClassMechanicsArtificer");
    }

    /// <summary>
    /// No public On event for Jump either, so IL.Scavenger.Jump is the only way onto this endpoint.
    /// </summary>
    public static class Scavenger
    {
        public delegate void orig_Jump(global::Scavenger self);
        public delegate void hook_Jump(orig_Jump orig, global::Scavenger self);
        internal static readonly HookEndpoint<orig_Jump, hook_Jump> JumpHook = new(typeof(global::Scavenger), "orig_Jump");
    }
}

namespace On.MoreSlugcats
{
    public static class Yeek
    {
        public delegate void orig_Jump(global::MoreSlugcats.Yeek self, UnityEngine.Vector2 currentPos, UnityEngine.Vector2 goalPos, bool forced, bool allowInTunnel);
        public delegate void hook_Jump(orig_Jump orig, global::MoreSlugcats.Yeek self, UnityEngine.Vector2 currentPos, UnityEngine.Vector2 goalPos, bool forced, bool allowInTunnel);
        internal static readonly HookEndpoint<orig_Jump, hook_Jump> JumpHook = new(typeof(global::MoreSlugcats.Yeek), "orig_Jump");
        public static event hook_Jump Jump { add => JumpHook.Add(value); remove => JumpHook.Remove(value); }

        public delegate void orig_YeekCall(global::MoreSlugcats.Yeek self);
        public delegate void hook_YeekCall(orig_YeekCall orig, global::MoreSlugcats.Yeek self);
        internal static readonly HookEndpoint<orig_YeekCall, hook_YeekCall> YeekCallHook = new(typeof(global::MoreSlugcats.Yeek), "orig_YeekCall");
        public static event hook_YeekCall YeekCall { add => YeekCallHook.Add(value); remove => YeekCallHook.Remove(value); }
    }
}

namespace IL
{
    public static class Player
    {
        public static event ILContext.Manipulator Jump { add => On.Player.JumpHook.Add(value); remove => On.Player.JumpHook.Remove(value); }
        public static event ILContext.Manipulator ClassMechanicsArtificer { add => On.Player.ClassMechanicsArtificerHook.Add(value); remove => On.Player.ClassMechanicsArtificerHook.Remove(value); }
    }

    public static class Scavenger
    {
        public static event ILContext.Manipulator Jump { add => On.Scavenger.JumpHook.Add(value); remove => On.Scavenger.JumpHook.Remove(value); }
    }
}
