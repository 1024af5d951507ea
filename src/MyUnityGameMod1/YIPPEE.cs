/*
 * Plays a "yippee" sound in Rain World, as a BepInEx plugin, when the player or certain creatures
 * jump, flip, slide, pounce, launch or surface. OnEnable attaches On hooks that wrap game methods
 * and IL hooks that splice a delegate call into Player.Jump, Scavenger.Jump and the Artificer
 * mechanics. Each trigger checks its own option flag, the runtime toggle EnableYippeeTransient and
 * a random chance roll before playing the sound, mostly through PlayYippee. PlayYippee either
 * plays at once or, with EnableMoreYippee, queues repeated plays on the TimeBasedExecutor
 * component. Update flips the runtime toggle on a key press, and the options object is registered
 * with the mod menu once mods initialize.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using Mono.Cecil.Cil;
using MoreSlugcats;
using MonoMod.Cil;
using MonoMod.Utils;
using UnityEngine;
using YippeeBackflips;
using static On.LizardJumpModule;
using static On.RainWorld;
using Debug = UnityEngine.Debug;

namespace MyUnityGameMod1; // This should always match the project name.

// This is the main class of your mod.
[BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
public class YIPPEE : BaseUnityPlugin // The name of this class should always be the same as the one above.
{
    public const string PLUGIN_GUID = "garnofen.yippee"; // This should always be unique to not conflict with other plugins. Preferably the name of the person who made this + the name of the mod.
    public const string PLUGIN_NAME = "YIPPEE";
    public const string PLUGIN_VERSION = "1.3.0";

    /// <summary>
    /// The options object is created before any hook is attached, because every hook reads it on
    /// its first call.
    /// </summary>
    private void OnEnable()
    {
        options = new YIPPEEOptions();

        On.Room.PlaySound_SoundID_BodyChunk_bool_float_float += PlaySoundHook;
        On.RainWorld.OnModsInit += RainWorldOnOnModsInit;
        On.JetFish.Update += JetFishUpdateHook;
        On.MoreSlugcats.Yeek.Jump += YeekJumpHook;
        On.MoreSlugcats.Yeek.YeekCall += YeekCallHook;
        On.Lizard.EnterAnimation += LizardEnterAnimationHook;
        On.LizardJumpModule.Jump += LizardJumpModuleJumpHook;
        IL.Player.ClassMechanicsArtificer += ArtiJumpHookIL;
        IL.Scavenger.Jump += ScavJumpHookIL;
        IL.Player.Jump += PlayerJumpHookIL;
        timeBasedExecutor = gameObject.AddComponent<TimeBasedExecutor>();
    }

    /// <summary>
    /// Removes each of the ten hooks that OnEnable attaches, using the same handler methods so the
    /// delegates match.
    /// </summary>
    public void OnDisable()
    {
        On.Room.PlaySound_SoundID_BodyChunk_bool_float_float -= PlaySoundHook;
        On.RainWorld.OnModsInit -= RainWorldOnOnModsInit;
        On.JetFish.Update -= JetFishUpdateHook;
        On.MoreSlugcats.Yeek.Jump -= YeekJumpHook;
        On.MoreSlugcats.Yeek.YeekCall -= YeekCallHook;
        On.Lizard.EnterAnimation -= LizardEnterAnimationHook;
        On.LizardJumpModule.Jump -= LizardJumpModuleJumpHook;
        IL.Player.ClassMechanicsArtificer -= ArtiJumpHookIL;
        IL.Scavenger.Jump -= ScavJumpHookIL;
        IL.Player.Jump -= PlayerJumpHookIL;
    }

    /// <summary>
    /// Splices two calls into Player.Jump: one for a pounce out of a roll, one for a charged
    /// launch.
    /// </summary>
    private void PlayerJumpHookIL(ILContext context)
    {
        var cursor = new ILCursor(context);
        var found = cursor.TryGotoNext(
            x => x.MatchLdcR4(1f),
            x => x.MatchCallvirt<Room>("PlaySound"),
            x => x.MatchPop(),
            x => x.MatchLdarg(0),
            x => x.MatchLdcI4(0),
            x => x.MatchStfld<Player>("rollDirection")
        );

        if (!found)
            Debug.LogError("Player Jump hook (pounce) failed");

        // The match starts at ldc.r4 1, so skipping five instructions lands just before the stfld
        // of rollDirection. At that point this and 0 are already on the stack; the emitted ldarg
        // and delegate push and consume their own argument, so the store still finds its operands.
        cursor.Index += 5;
        cursor.Emit(OpCodes.Ldarg_0);
        cursor.EmitDelegate((Player player) =>
        {
            PounceJumpYippee(player);
        });

        var cursor2 = new ILCursor(context);
        var found2 = cursor2.TryGotoNext(
            x => x.MatchLdarg(0),
            x => x.MatchLdcI4(0),
            x => x.MatchStfld<Player>("superLaunchJump")
        );

        if (!found2)
            Debug.LogError("Player Jump hook (leap/launch) failed");

        // Landing just before the stfld means the delegate sees superLaunchJump before it is reset
        // to 0, which is why LaunchYippee can still test its charge.
        cursor2.Index += 2;
        cursor2.Emit(OpCodes.Ldarg_0);
        cursor2.EmitDelegate((Player player) =>
        {
            LaunchYippee(player);
        });
    }

    /// <summary>
    /// Random.NextDouble returns a value in [0, 1), so a chance of 0.25 passes about one roll in
    /// four. A chance of 1 always passes, and 0 passes almost never.
    /// </summary>
    private void PounceJumpYippee(Player player)
    {
        if (!options.EnableYippeeRollPounce.Value) return;
        if (!options.EnableYippeeTransient) return;

        var rand = random.NextDouble();
        if (rand > options.YippeeRollPounceChance.Value) return;

        // The IL splice sits on a jump path that clears rollDirection, and this check limits the
        // sound to jumps made while still in the Roll animation.
        if (player.animation == Player.AnimationIndex.Roll)
        {
            PlayYippee(player.mainBodyChunk, options.VolumeYippeeRollPounce.Value, options.PitchYippeeRollPounce.Value);
        }
    }

    private void LaunchYippee(Player player)
    {
        if (!options.EnableYippeeLaunch.Value) return;
        if (!options.EnableYippeeTransient) return;
        
        var rand = random.NextDouble();
        if(rand > options.YippeeLaunchChance.Value) return;
        // For example, a charge of 20 or more plays the sound, while a short tap-jump with a
        // charge of 5 stays silent.
        if(player.superLaunchJump >= 20)
            PlayYippee(player.mainBodyChunk, options.VolumeYippeeLaunch.Value, options.PitchYippeeLaunch.Value);
    }

    /// <summary>
    /// Inserts the elite scavenger yippee six instructions past the start of the match, beyond the
    /// early return taken when actOnJump has no bestJump.
    /// </summary>
    private void ScavJumpHookIL(ILContext context)
    {
        var cursor = new ILCursor(context);
        var found = cursor.TryGotoNext(
            x => x.MatchLdarg(0),
            x => x.MatchLdfld<Scavenger>("actOnJump"),
            x => x.MatchLdfld<Scavenger.JumpFinder>("bestJump"),
            x => x.MatchBrtrue(out _),
            x => x.MatchRet()
        );
        if (!found)
            Debug.LogError("Elite Scav Jump IL hook failed");

        cursor.Index += 6;
        cursor.Emit(OpCodes.Ldarg_0);
        cursor.EmitDelegate((Scavenger scavenger) =>
        {
            EliteScavJump(scavenger);
        });
    }

    private void ArtiJumpHookIL(ILContext context)
    {
        var cursor = new ILCursor(context);
        var found = cursor.TryGotoNext(
            x => x.MatchBrfalse(out _),
            x => x.MatchLdarg(0),
            x => x.MatchLdfld<Player>("onBack"),
            x => x.MatchBrtrue(out _),
            x => x.MatchLdarg(0),
            x => x.MatchLdcI4(1),
            x => x.MatchStfld<Player>("pyroJumpped"),
            x => x.MatchLdarg(0),
            x => x.MatchLdcI4(40),
            x => x.MatchStfld<Player>("pyroJumpDropLock")
        );
        if (!found)
            Debug.LogError("Arti Jump IL hook failed");

        // Ten matched instructions are skipped, so the call runs right after pyroJumpped is set
        // and pyroJumpDropLock is set to 40. The match begins at the brfalse before the onBack
        // test, and the brtrue after it jumps away when onBack is set, so only a jump that
        // actually fires reaches here.
        cursor.Index += 10;
        cursor.Emit(OpCodes.Ldarg_0);
        cursor.EmitDelegate((Player player) =>
        {
            ArtiJumpYippee(player);
        });
    }

    private void ArtiJumpYippee(Player player)
    {
        if (!options.EnableYippeeArtiJump.Value) return;
        if (!options.EnableYippeeTransient) return;

        var rand = random.NextDouble();
        if(rand > options.YippeeArtiJumpChance.Value) return;
        PlayYippee(player.mainBodyChunk, options.VolumeYippeeArtiJump.Value, options.PitchYippeeArtiJump.Value);
    }

    private void EliteScavJump(Scavenger scavenger)
    {
        if (!options.EnableYippeeEliteScavJump.Value) return;
        if (!options.EnableYippeeTransient) return;

        var rand = random.NextDouble();
        if(rand > options.YippeeEliteScavJumpChance.Value) return;
        // Plays directly in the scavenger's room instead of going through PlayYippee, so
        // EnableMoreYippee has no effect here.
        scavenger.room.PlaySound(YIPPEESounds.YippeeWav, scavenger.mainBodyChunk, false, options.VolumeYippeeEliteScavJump.Value, options.PitchYippeeEliteScavJump.Value);
    }

    private void Player_ClassMechanicsArtificer_Hook(On.Player.orig_ClassMechanicsArtificer orig, Player self)
    {
        orig(self);
    }

    /// <summary>
    /// Unity runs Awake before OnEnable, so the sound IDs exist before any hook can play them.
    /// </summary>
    void Awake() => YIPPEESounds.Initialize();

    private void RainWorldOnOnModsInit(orig_OnModsInit orig, RainWorld self)
    {
        orig(self);
        
        // Runs after the original so the game's own mod setup is done before this plugin's options
        // are tied to its GUID.
        MachineConnector.SetRegisteredOI(PLUGIN_GUID, options);
    }

    /// <summary>
    /// Piggybacks on the game's own jump, flip and slide sounds. The original sound always plays as
    /// well, after any yippee.
    /// </summary>
    private ChunkSoundEmitter PlaySoundHook(On.Room.orig_PlaySound_SoundID_BodyChunk_bool_float_float orig, Room self, SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch)
    {
        if (!options.EnableYippeeTransient)
            return orig(self, soundId, chunk, loop, vol, pitch);

        float volume = 1;
        float pitchNew = -1;
        bool shouldPlayYippee = false;

        // The three branches test different sound IDs, so at most one can match for a given call.
        // Volume is set even when the roll fails, but it is only used once shouldPlayYippee is
        // true.
        if (options.EnableYippeeJump.Value && soundId == SoundID.Slugcat_Normal_Jump)
        {
            volume = options.VolumeYippeeJump.Value;
            var rand = random.NextDouble();

            if (rand <= options.YippeeJumpChance.Value)
            {
                shouldPlayYippee = true;
                pitchNew = options.PitchYippeeJump.Value;
            }
        }
        if (options.EnableYippeeBackflip.Value && soundId == SoundID.Slugcat_Flip_Jump)
        {
            volume = options.VolumeYippeeBackflip.Value;

            var rand = random.NextDouble();
            if (rand <= options.YippeeBackflipChance.Value)
            {
                shouldPlayYippee = true;
                pitchNew = options.PitchYippeeBackflip.Value;
            }
        }
        if (options.EnableYippeeSlide.Value && soundId == SoundID.Slugcat_Belly_Slide_Init)
        {
            volume = options.VolumeYippeeSlide.Value;

            var rand = random.NextDouble();
            if (rand <= options.YippeeSlideChance.Value)
            {
                shouldPlayYippee = true;
                pitchNew = options.PitchYippeeSlide.Value;
            }
        }

        if (shouldPlayYippee)
        {
            PlayYippee(chunk, volume, pitchNew);
        }

        return orig(self, soundId, chunk, loop, vol, pitch);
    }

    private void YeekJumpHook(On.MoreSlugcats.Yeek.orig_Jump orig, MoreSlugcats.Yeek self, Vector2 currentPos, Vector2 goalPos,
        bool forced, bool allowInTunnel)
    {
        // Runs before the original jump, so the velocity check in YeekYippee sees the yeek's speed
        // from before the jump impulse.
        YeekYippee(self);
        orig(self, currentPos, goalPos, forced, allowInTunnel);

    }

    private void YeekCallHook(On.MoreSlugcats.Yeek.orig_YeekCall orig, MoreSlugcats.Yeek self)
    {
        // Only a yeek that is currently held by something yippees when it calls.
        if (self.grabbedBy.Count != 0)
        {
            YeekYippee(self);
        }
        orig(self);

    }

    private void YeekYippee(Yeek self)
    {
        if (!options.EnableYippeeYeekJump.Value) return;
        if (!options.EnableYippeeTransient) return;
        var rand = random.NextDouble();
        if (rand > options.YippeeYeekJumpChance.Value)
        {
            return;
        }
        // lastYippeeTime is a single field, so the 0.8 s cooldown is shared by all yeeks. For
        // example, after a yippee at 10.0 s, one at 10.5 s is skipped and one at 10.9 s plays.
        if (self.mainBodyChunk.vel.magnitude > minYippeeVelocity && Time.time - lastYippeeTime > yeekYippeeCooldown)
        {
            PlayYippee(self.mainBodyChunk, options.VolumeYippeeYeekJump.Value, options.PitchYippeeYeekJump.Value);
            lastYippeeTime = Time.time;
        }
    }

    private void LizardEnterAnimationHook(On.Lizard.orig_EnterAnimation orig, Lizard self, Lizard.Animation animation, bool forceAnimationChange)
    {
        // Every early exit jumps to the label, so the original EnterAnimation always runs whether
        // or not a sound plays.
        if (!options.EnableYippeeCaramelLizardJump.Value) goto jump;
        if (!options.EnableYippeeTransient) goto jump;
        var rand = random.NextDouble();
        if(rand > options.YippeeCaramelLizardJumpChance.Value)
        {
            goto jump;
        }
        // ExtEnum entries are compared here by their string value. The sound needs both a
        // SpitLizard and a switch into the Lounge animation.
        if (self.Template.type != MoreSlugcatsEnums.CreatureTemplateType.SpitLizard) goto jump;
        if (animation.value == Lizard.Animation.Lounge.value)
        {
            PlayYippee(self.mainBodyChunk, options.VolumeYippeeCaramelLizardJump.Value, options.PitchYippeeCaramelLizardJump.Value);
        }
    jump:
        orig(self, animation, forceAnimationChange);
    }

    private void LizardJumpModuleJumpHook(orig_Jump orig, LizardJumpModule self)
    {
        if (!options.EnableYippeeCyanLizardJump.Value) goto jump;
        if (!options.EnableYippeeTransient) goto jump;
        var rand = random.NextDouble();
        if(rand > options.YippeeCyanLizardJumpChance.Value)
        {
            goto jump;
        }
        // With no actOnJump, the null-conditional makes the lifted comparison false, so only a
        // pending jump with power above 0.3 qualifies.
        if(self.actOnJump?.bestJump.power > 0.3f)
        {
            var liz = self.lizard;
            if (liz.Template.type == CreatureTemplate.Type.CyanLizard)
                PlayYippee(liz.mainBodyChunk, options.VolumeYippeeCyanLizardJump.Value, options.PitchYippeeCyanLizardJump.Value);
        }

    jump:
        orig(self);
    }

    /// <summary>
    /// isInWater is set afresh each frame; prevIsInWater is kept for each jetfish.
    /// </summary>
    private bool isInWater = false;
    /// <summary>
    /// The table holds one boxed flag per jetfish, created as false on first lookup and dropped
    /// when that fish is collected. The box lets the flag be updated in place.
    /// </summary>
    private readonly ConditionalWeakTable<JetFish, StrongBox<bool>> prevIsInWater = new();
    private void JetFishUpdateHook(On.JetFish.orig_Update orig, JetFish self, bool eu)
    {
        if (!options.EnableYippeeJetfishSurfacing.Value) goto up;
        if (!options.EnableYippeeTransient) goto up;
        var rand = random.NextDouble();
        // Submersion of exactly 0 counts as out of water, and any other value counts as in water.
        var prevInWater = prevIsInWater.GetOrCreateValue(self);
        if (self.Submersion == 0)
            isInWater = false;
        else
            isInWater = true;

        System.Diagnostics.Debug.WriteLine(self.mainBodyChunk.vel.y);
        // Fires only on the frame Submersion drops to 0, if the chance roll passes, while moving
        // upward faster than 10, and at least 0.8 s after the previous jetfish cry.
        if (isInWater != prevInWater.Value && !isInWater && rand <= options.YippeeJetfishSurfaceChance.Value && Time.time - prevYippeeTimeSecs > yippeeCooldownSecs
            && self.mainBodyChunk.vel.y > yippeeVelocityRequirement)
        {
            prevYippeeTimeSecs = Time.time;
            PlayYippee(self.mainBodyChunk, options.VolumeYippeeJetfishSurface.Value, options.PitchYippeeJetfishSurface.Value);
        }

        // The flag is only stored when the feature is on and the toggle is active, because the
        // early exits skip this line.
        prevInWater.Value = isInWater;

    up:
        orig(self, eu);
    }

    /// <summary>
    /// prevYippeeTimeSecs is one field for all jetfish, so the cooldown and velocity limits below
    /// apply across every fish together.
    /// </summary>
    private float prevYippeeTimeSecs = 0;
    private const float yippeeCooldownSecs = .8f;
    private const float yippeeVelocityRequirement = 10;
    private void PlayYippee(BodyChunk chunk, float vol, float pitch)
    {
        if (options.EnableMoreYippee.Value)
        {
            Action YippeeAction = () =>
            {
                // A null chunk, or a creature no longer in a room, skips the sound. The lambda
                // captures the chunk, so it plays from wherever that chunk is when the timer fires.
                chunk?.owner.room?.PlaySound(
                        YIPPEESounds.YippeeWav,
                        chunk,
                        false,
                        vol,
                        pitch);
            };
            
            // TimeBasedExecutor.Actions is read through the type, so the queue is shared by every
            // trigger. Each new play is scheduled one thirtieth of a second after the ones already
            // waiting; with 3 pending it fires at Time.time + 0.1 s. Once 31 are pending, further
            // plays are dropped until the queue drains.
            if(TimeBasedExecutor.Actions.Count < 31)
                timeBasedExecutor.ExecuteAtTime(YippeeAction, TimeBasedExecutor.Actions.Count * 0.033333333f + Time.time);

            System.Diagnostics.Debug.WriteLine(TimeBasedExecutor.Actions.Count);
            System.Diagnostics.Debug.WriteLine(TimeBasedExecutor.Actions.Max(x => x.TimeToExecute));
        }
        else
        {
            // Without EnableMoreYippee the sound plays once, immediately, at the chunk.
            chunk?.owner.room.PlaySound(
                YIPPEESounds.YippeeWav,
                chunk,
                false,
                vol,
                pitch);
        }
    }

    /// <summary>
    /// The key is polled every frame, and previouslyPressed makes the toggle flip once per press
    /// rather than once per frame while held. Holding the key for ten frames flips it once;
    /// releasing it re-arms it.
    /// </summary>
    private void Update()
    {
        if (Input.GetKey(options.KeycodeYippeeToggle.Value))
        {
            if (!previouslyPressed)
            {
                options.EnableYippeeTransient = !options.EnableYippeeTransient;
            }
            previouslyPressed = true;
        }
        if (!Input.GetKey(options.KeycodeYippeeToggle.Value))
        {
            previouslyPressed = false;
        }
    }
    private YIPPEEOptions options;

    /// <summary>
    /// One generator is shared by every chance roll in the plugin.
    /// </summary>
    System.Random random = new System.Random();
    float lastYippeeTime = 0;
    private TimeBasedExecutor timeBasedExecutor;
    private const float yeekYippeeCooldown = 0.8f;
    private const float minYippeeVelocity = 7;

    bool previouslyPressed = false;
}

/// <summary>
/// Holds the extensible sound IDs the plugin plays. Initialize must run before any of them is used.
/// </summary>
internal class YIPPEESounds
{
    public static SoundID Yippee { get; private set; }
    public static SoundID YippeeWav { get; private set; }

    internal static void Initialize()
    {
        Yippee = new SoundID("Yippee_Yippee", true);
        YippeeWav = new SoundID("Yippee_Yippee_Wav", true);
    }
}
