// Stand-in for the game that the mod plugs into: the classes and members that the mod, the example and the tests
// use. Each method that the mod hooks hands its call to its HookEndpoint in On (stubs/HookGen.cs), which runs the
// hooks and, last, the method's own plain body, orig_<name>.
using System.Collections.Generic;
using UnityEngine;

public class ExtEnum<T> where T : ExtEnum<T>
{
    public readonly string value;

    /// <summary>
    /// The register argument is ignored, so no value is added to a list of the type's values,
    /// unlike the game's ExtEnum, which registers the value when register is true.
    /// </summary>
    public ExtEnum(string value, bool register = false) => this.value = value;

    public override string ToString() => value;
}

public class SoundID : ExtEnum<SoundID>
{
    public static readonly SoundID Slugcat_Normal_Jump = new("Slugcat_Normal_Jump", true);
    public static readonly SoundID Slugcat_Flip_Jump = new("Slugcat_Flip_Jump", true);
    public static readonly SoundID Slugcat_Belly_Slide_Init = new("Slugcat_Belly_Slide_Init", true);
    public static readonly SoundID Slugcat_Roll_Finish = new("Slugcat_Roll_Finish", true);
    public static readonly SoundID Yeek_Call = new("Yeek_Call", true);

    public SoundID(string value, bool register = false) : base(value, register) { }
}

public class RainWorld
{
    public void OnModsInit() => On.RainWorld.OnModsInitHook.Call(this);

    void orig_OnModsInit() { }
}

/// <summary>One sound that a room played: what the example and the tests read.</summary>
public class ChunkSoundEmitter
{
    public SoundID soundId;
    public BodyChunk chunk;
    public float volume, pitch;
}

public class Room
{
    public readonly List<ChunkSoundEmitter> playedSounds = new();

    public ChunkSoundEmitter PlaySound(SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch) =>
        On.Room.PlaySoundHook.Call(this, soundId, chunk, loop, vol, pitch);

    /// <summary>
    /// Nothing is played, unlike the game's Room.PlaySound: the call is only recorded in
    /// playedSounds, and loop is ignored.
    /// </summary>
    ChunkSoundEmitter orig_PlaySound(SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch)
    {
        var emitter = new ChunkSoundEmitter { soundId = soundId, chunk = chunk, volume = vol, pitch = pitch };
        playedSounds.Add(emitter);
        return emitter;
    }
}

public class BodyChunk
{
    public readonly PhysicalObject owner;
    public Vector2 pos, vel;

    public BodyChunk(PhysicalObject owner) => this.owner = owner;
}

public class PhysicalObject
{
    public Room room;
    public readonly List<Creature> grabbedBy = new();
}

public class CreatureTemplate
{
    public readonly Type type;

    public CreatureTemplate(Type type) => this.type = type;

    public class Type : ExtEnum<Type>
    {
        public static readonly Type CyanLizard = new("CyanLizard", true);

        public Type(string value, bool register = false) : base(value, register) { }
    }
}

public class Creature : PhysicalObject
{
    public readonly CreatureTemplate Template;
    public readonly BodyChunk mainBodyChunk;

    public Creature(Room room, CreatureTemplate.Type type = null)
    {
        this.room = room;
        Template = new CreatureTemplate(type);
        mainBodyChunk = new BodyChunk(this);
    }
}

public class Player : Creature
{
    public AnimationIndex animation = AnimationIndex.None;
    public int superLaunchJump, rollDirection, pyroJumpDropLock;
    public bool wantToJump, pyroJumpped;
    public Player onBack;

    public Player(Room room) : base(room) { }

    public void Jump() => On.Player.JumpHook.Call(this);

    public void ClassMechanicsArtificer() => On.Player.ClassMechanicsArtificerHook.Call(this);

    /// <summary>
    /// Only a few cases with fixed speeds, far fewer than the kinds of jump that the game's
    /// Player.Jump chooses among.
    /// </summary>
    void orig_Jump()
    {
        mainBodyChunk.vel.y = 8f;
        if (superLaunchJump >= 20)
        {
            mainBodyChunk.vel.x = 14f;
            superLaunchJump = 0;
        }
        if (animation == AnimationIndex.Roll)
        {
            room.PlaySound(SoundID.Slugcat_Roll_Finish, mainBodyChunk, false, 1f, 1f);
            rollDirection = 0;
            animation = AnimationIndex.None;
        }
    }

    void orig_ClassMechanicsArtificer()
    {
        if (wantToJump && onBack == null)
        {
            pyroJumpped = true;
            pyroJumpDropLock = 40;
            mainBodyChunk.vel.y = 12f;
        }
    }

    public class AnimationIndex : ExtEnum<AnimationIndex>
    {
        public static readonly AnimationIndex None = new("None", true);
        public static readonly AnimationIndex Roll = new("Roll", true);

        public AnimationIndex(string value, bool register = false) : base(value, register) { }
    }
}

public class JetFish : Creature
{
    public float Submersion;

    public JetFish(Room room) : base(room) { }

    public void Update(bool eu) => On.JetFish.UpdateHook.Call(this, eu);

    /// <summary>
    /// Only moves the main chunk by its velocity, while the game's JetFish.Update also runs the
    /// fish's AI and swimming.
    /// </summary>
    void orig_Update(bool eu)
    {
        mainBodyChunk.pos.x += mainBodyChunk.vel.x;
        mainBodyChunk.pos.y += mainBodyChunk.vel.y;
    }
}

public class Lizard : Creature
{
    public Animation animation = Animation.Standard;

    public Lizard(Room room, CreatureTemplate.Type type) : base(room, type) { }

    public void EnterAnimation(Animation newAnimation, bool forceAnimationChange) =>
        On.Lizard.EnterAnimationHook.Call(this, newAnimation, forceAnimationChange);

    void orig_EnterAnimation(Animation newAnimation, bool forceAnimationChange) => animation = newAnimation;

    public class Animation : ExtEnum<Animation>
    {
        public static readonly Animation Standard = new("Standard", true);
        public static readonly Animation Lounge = new("Lounge", true);

        public Animation(string value, bool register = false) : base(value, register) { }
    }
}

public class LizardJumpModule
{
    public readonly Lizard lizard;
    public JumpFinder actOnJump;

    public LizardJumpModule(Lizard lizard) => this.lizard = lizard;

    public void Jump() => On.LizardJumpModule.JumpHook.Call(this);

    void orig_Jump() => lizard.mainBodyChunk.vel.y = 20f * actOnJump.bestJump.power;

    public class JumpFinder
    {
        public JumpInstance bestJump;

        public class JumpInstance
        {
            public float power;
        }
    }
}

public class Scavenger : Creature
{
    public readonly JumpFinder actOnJump = new();

    public Scavenger(Room room) : base(room) { }

    public void Jump() => On.Scavenger.JumpHook.Call(this);

    void orig_Jump()
    {
        if (actOnJump.bestJump == null) return;
        mainBodyChunk.vel = actOnJump.bestJump.vel;
    }

    public class JumpFinder
    {
        public JumpInstance bestJump;

        public class JumpInstance
        {
            public Vector2 vel;
        }
    }
}

namespace MoreSlugcats
{
    public static class MoreSlugcatsEnums
    {
        public static class CreatureTemplateType
        {
            public static readonly CreatureTemplate.Type SpitLizard = new("SpitLizard", true);
        }
    }

    public class Yeek : Creature
    {
        public Yeek(Room room) : base(room) { }

        public void Jump(Vector2 currentPos, Vector2 goalPos, bool forced, bool allowInTunnel) =>
            On.MoreSlugcats.Yeek.JumpHook.Call(this, currentPos, goalPos, forced, allowInTunnel);

        public void YeekCall() => On.MoreSlugcats.Yeek.YeekCallHook.Call(this);

        void orig_Jump(Vector2 currentPos, Vector2 goalPos, bool forced, bool allowInTunnel) =>
            mainBodyChunk.vel = new Vector2(goalPos.x - currentPos.x, goalPos.y - currentPos.y);

        void orig_YeekCall() => room.PlaySound(SoundID.Yeek_Call, mainBodyChunk, false, 1f, 1f);
    }
}
