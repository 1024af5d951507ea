/*
 * Tests the plugin's cries: when game moves, creature actions, the toggle key and options make a
 * YippeeWav sound play, and when they must not. Each test builds creatures in the shared room from
 * PluginTest, triggers a move, then calls Cries(), which advances one frame and returns every
 * YippeeWav the room has played so far. Because that list only grows, an Assert.Single after a
 * later action means the action added no cry. Surface, LizardJump and Flip drive one move the same
 * way in every test. TimeBasedExecutorTests checks the plugin's timed action queue on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreSlugcats;
using UnityEngine;
using MyUnityGameMod1;
using Xunit;
using YippeeBackflips;

public class CryTests : PluginTest
{
    /// <summary>
    /// Fixed endpoints shared by every Yeek.Jump call, so the jumps differ only in which yeek jumps
    /// and when.
    /// </summary>
    static readonly Vector2 start = new(0, 0), goal = new(0, 10);

    /// <summary>
    /// The first Update runs fully submerged and the second runs out of the water with the given
    /// upward speed, so the second update sees the fish break the surface at that speed; the tests
    /// use 12 to get a cry and 5 to get none.
    /// </summary>
    static void Surface(JetFish fish, float upward)
    {
        fish.Submersion = 1;
        fish.Update(true);
        fish.Submersion = 0;
        fish.mainBodyChunk.vel.y = upward;
        fish.Update(true);
    }

    LizardJumpModule LizardJump(CreatureTemplate.Type type, float power)
    {
        // Only bestJump.power is set before Jump, so the lizard type and power are the only things
        // the cry can depend on.
        var module = new LizardJumpModule(new Lizard(room, type)) { actOnJump = new() { bestJump = new() { power = power } } };
        module.Jump();
        return module;
    }

    /// <summary>
    /// Plays the flip sound at volume 1 and pitch 1 from the slugcat's chunk, which is the trigger
    /// for the backflip cry.
    /// </summary>
    void Flip(Player slugcat) => room.PlaySound(SoundID.Slugcat_Flip_Jump, slugcat.mainBodyChunk, false, 1f, 1f);

    [Fact]
    public void SlugcatMovesCryFromTheirChunkWithTheirVolumeAndPitch()
    {
        // Both options are switched on here so that all three moves can cry.
        options.EnableYippeeJump.Value = options.EnableYippeeSlide.Value = true;
        var slugcat = new Player(room);
        foreach (var move in new[] { SoundID.Slugcat_Normal_Jump, SoundID.Slugcat_Flip_Jump, SoundID.Slugcat_Belly_Slide_Init })
            room.PlaySound(move, slugcat.mainBodyChunk, false, 0.3f, 1.2f);
        Step(0.1f);
        var cries = Cries();
        // The cries come in jump, flip, slide order, and none of them copies the 0.3 volume or 1.2
        // pitch of the sound that triggered it.
        Assert.Equal(new[] { (0.4f, 1f), (1f, 1f), (0.7f, 0.85f) }, cries.Select(cry => (cry.volume, cry.pitch)));
        Assert.All(cries, cry => Assert.Same(slugcat.mainBodyChunk, cry.chunk));
        // The original move sounds still play with their own volume and pitch alongside the cries.
        Assert.Equal(3, room.playedSounds.Count(sound => sound.volume == 0.3f && sound.pitch == 1.2f));
    }

    [Fact]
    public void JetfishCriesWhenSurfacingFastAtMostOnceIn08Seconds()
    {
        var fish = new JetFish(room);
        Surface(fish, 12);
        var cry = Assert.Single(Cries());
        Assert.Equal((0.8f, 1.15f), (cry.volume, cry.pitch));
        // A second surfacing within 0.8 seconds of the first cry adds nothing, and after the wait
        // a surfacing at speed 5 is too slow to cry.
        Surface(fish, 12);
        Step(1);
        Surface(fish, 5);
        Assert.Single(Cries());
    }

    [Fact]
    public void SpitLizardsCryWhenTheyLounge()
    {
        var spit = new Lizard(room, MoreSlugcatsEnums.CreatureTemplateType.SpitLizard);
        var cyan = new Lizard(room, CreatureTemplate.Type.CyanLizard);
        // A cyan lizard that lounges must stay silent, but it must still enter the Lounge
        // animation.
        cyan.EnterAnimation(Lizard.Animation.Lounge, false);
        spit.EnterAnimation(Lizard.Animation.Standard, false);
        Assert.Empty(Cries());
        Assert.Same(Lizard.Animation.Lounge, cyan.animation);
        spit.EnterAnimation(Lizard.Animation.Lounge, false);
        var cry = Assert.Single(Cries());
        Assert.Equal((1f, 0.65f), (cry.volume, cry.pitch));
    }

    [Fact]
    public void CyanLizardsCryOnJumpsOfPowerOver03()
    {
        var weak = LizardJump(CreatureTemplate.Type.CyanLizard, 0.2f);
        LizardJump(MoreSlugcatsEnums.CreatureTemplateType.SpitLizard, 0.5f);
        Assert.Empty(Cries());
        // The weak jump makes no cry but still sets an upward velocity of 4, so the jump itself is
        // unchanged.
        Assert.Equal(4, weak.lizard.mainBodyChunk.vel.y);
        LizardJump(CreatureTemplate.Type.CyanLizard, 0.5f);
        var cry = Assert.Single(Cries());
        Assert.Equal((1f, 1.15f), (cry.volume, cry.pitch));
    }

    [Fact]
    public void YeeksCryWhenJumpingOrCallingWhileHeldFasterThan7OnceIn08Seconds()
    {
        var yeek = new Yeek(room);
        var other = new Yeek(room);
        yeek.Jump(start, goal, false, false);
        Assert.Empty(Cries());
        yeek.Jump(start, goal, false, false);
        var cry = Assert.Single(Cries());
        Assert.Equal((0.5f, 1.5f), (cry.volume, cry.pitch));
        // The other yeek repeats the two jumps that made the first yeek cry, yet adds no cry
        // inside the 0.8 second window, so the limit applies across yeeks.
        other.Jump(start, goal, false, false);
        other.Jump(start, goal, false, false);
        Step(1);
        // An unheld call after the window adds no cry, while the same call made once a player
        // holds the yeek does.
        other.YeekCall();
        Assert.Single(Cries());
        other.grabbedBy.Add(new Player(room));
        other.YeekCall();
        Assert.Equal(2, Cries().Length);
        // Both Yeek_Call sounds still play whether or not a cry is added.
        Assert.Equal(2, room.playedSounds.Count(sound => sound.soundId == SoundID.Yeek_Call));
    }

    [Fact]
    public void HoldingTheToggleKeyTurnsCriesOffOnceAndTheNextPressOnAgain()
    {
        var slugcat = new Player(room);
        // Holds Y for a quarter second and then releases it for a tenth, so each call counts as
        // one full press.
        void Press()
        {
            Input.SetKey(KeyCode.Y, true);
            Step(0.25f);
            Input.SetKey(KeyCode.Y, false);
            Step(0.1f);
        }
        Press();
        Flip(slugcat);
        Assert.Empty(Cries());
        Press();
        Flip(slugcat);
        Assert.Single(Cries());
    }

    [Fact]
    public void MoreYippeeQueuesCriesAThirtiethOfASecondApartAndOffPlaysThemAtOnce()
    {
        var slugcat = new Player(room);
        for (var i = 0; i < 3; i++) Flip(slugcat);
        // Each flip queues its cry a thirtieth of a second after the one before it: 0, 33 and 67
        // ms from now.
        Assert.Equal(new[] { 0, 33, 67 }, TimeBasedExecutor.Actions.Select(action => (int)Math.Round((action.TimeToExecute - Time.time) * 1000)));
        // Only the three flip sounds have played so far, because the cries are still waiting in
        // the queue.
        Assert.Equal(3, room.playedSounds.Count);
        Step(0.1f);
        Assert.Equal(3, Cries().Length);
        // Of forty quick flips, only 31 end up queued.
        for (var i = 0; i < 40; i++) Flip(slugcat);
        Assert.Equal(31, TimeBasedExecutor.Actions.Count);
        Step(1.1f);
        options.EnableMoreYippee.Value = false;
        Flip(slugcat);
        // With More Yippee off, the last cry plays straight away and is counted together with the
        // 3 earlier and 31 queued cries.
        Assert.Equal(3 + 31 + 1, room.playedSounds.Count(sound => sound.soundId == YIPPEESounds.YippeeWav));
    }

    [Fact]
    public void AfterUnloadingNoOnHookedMethodCriesAndEachStillDoesItsWork()
    {
        // The plugin is unloaded before anything runs, so every hooked method below must behave as
        // the unhooked game does.
        plugin.enabled = false;
        var slugcat = new Player(room);
        Flip(slugcat);
        var fish = new JetFish(room);
        Surface(fish, 12);
        var spit = new Lizard(room, MoreSlugcatsEnums.CreatureTemplateType.SpitLizard);
        spit.EnterAnimation(Lizard.Animation.Lounge, false);
        var cyan = LizardJump(CreatureTemplate.Type.CyanLizard, 0.5f);
        var yeek = new Yeek(room);
        yeek.grabbedBy.Add(slugcat);
        yeek.Jump(start, goal, false, false);
        yeek.Jump(start, goal, false, false);
        yeek.YeekCall();
        Assert.Empty(Cries());
        Assert.Equal(new[] { SoundID.Slugcat_Flip_Jump, SoundID.Yeek_Call }, room.playedSounds.Select(sound => sound.soundId));
        // The fish has risen 12, and the cyan lizard and the held yeek still have an upward
        // velocity of 10 from their jumps.
        Assert.Equal((12f, 10f, 10f), (fish.mainBodyChunk.pos.y, cyan.lizard.mainBodyChunk.vel.y, yeek.mainBodyChunk.vel.y));
        Assert.Same(Lizard.Animation.Lounge, spit.animation);
    }

    [Fact]
    public void ADisabledMoveAZeroChanceOrTheToggleOffStopsACry()
    {
        var slugcat = new Player(room);
        options.EnableYippeeBackflip.Value = false;
        Flip(slugcat);
        options.EnableYippeeBackflip.Value = true;
        options.YippeeBackflipChance.Value = 0;
        Flip(slugcat);
        options.YippeeBackflipChance.Value = 1;
        // The toggle is a plain field rather than a configurable, so it is set directly.
        options.EnableYippeeTransient = false;
        Flip(slugcat);
        Assert.Empty(Cries());
        options.EnableYippeeTransient = true;
        Flip(slugcat);
        Assert.Single(Cries());
    }
}

/// <summary>
/// Checks the plugin's timed action queue on a bare executor component; TimeBasedExecutor.Actions
/// is static, so queued actions are read there rather than from the instance.
/// </summary>
public class TimeBasedExecutorTests
{
    [Fact]
    public void ActionsRunOnceTheirTimeIsStrictlyPastInQueueOrderUnlessCancelled()
    {
        var executor = new GameObject().AddComponent<TimeBasedExecutor>();
        var ran = new List<string>();
        executor.ExecuteAtTime(() => ran.Add("later"), Time.time + 0.1f);
        executor.ExecuteAtTime(() => ran.Add("now"), Time.time);
        executor.ExecuteAtTime(() => ran.Add("cancelled"), Time.time);
        TimeBasedExecutor.Actions[2].Cancel();
        // A zero-length frame runs nothing, not even the action due at the current time, because
        // an action only runs once its time is strictly in the past.
        Time.Step(0);
        Assert.Empty(ran);
        Time.Step(0.05f);
        Assert.Equal(new[] { "now" }, ran);
        Time.Step(0.1f);
        Assert.Equal(new[] { "now", "later" }, ran);
        // The executor is disabled so its updates stop running in later tests.
        executor.enabled = false;
    }

    [Fact]
    public void ACallbackThatThrowsOrCancelsLosesNoOtherAction()
    {
        var executor = new GameObject().AddComponent<TimeBasedExecutor>();
        var ran = new List<string>();
        executor.ExecuteAtTime(() => ran.Add("first"), Time.time);
        executor.ExecuteAtTime(() => throw new InvalidOperationException(), Time.time);
        executor.ExecuteAtTime(() => ran.Add("after the throw"), Time.time);
        // The throw escapes the frame, and the next frame still runs the action queued after it.
        Assert.ThrowsAny<Exception>(() => Time.Step(0.05f));
        Time.Step(0.05f);
        TimeBasedExecutor.TimedAction[] queued = null;
        executor.ExecuteAtTime(() => ran.Add("cancelled"), Time.time + 0.1f);
        executor.ExecuteAtTime(() => { foreach (var action in queued) action.Cancel(); }, Time.time);
        executor.ExecuteAtTime(() => ran.Add("after the cancel"), Time.time);
        // The queue is empty at this point, so its first two entries are the "cancelled" action
        // and the cancelling action itself.
        queued = TimeBasedExecutor.Actions.Take(2).ToArray();
        Time.Step(0.05f);
        Time.Step(0.1f);
        Assert.Equal(new[] { "first", "after the throw", "after the cancel" }, ran);
        Assert.Empty(TimeBasedExecutor.Actions);
        executor.enabled = false;
    }

    [Fact]
    public void TimedActionRefusesANullActionAndANegativeTime()
    {
        Assert.Throws<ArgumentException>(() => new TimeBasedExecutor.TimedAction(null, 1));
        Assert.Throws<ArgumentException>(() => new TimeBasedExecutor.TimedAction(() => { }, -1));
        // With a third argument of true, the constructor accepts a negative time and keeps it
        // unchanged.
        Assert.Equal(-1, new TimeBasedExecutor.TimedAction(() => { }, -1, true).TimeToExecute);
    }
}
