/*
 * Tests the cries added inside the bodies of slugcat and scavenger methods: the charged leap, the
 * roll pounce, the Artificer bomb jump and the elite scavenger jump. Each test sets the fields
 * that the branch reads, calls the game method, and then checks both the cry and the state that
 * the method's own body must still set. The constructor first asserts that loading the plugin
 * wrote nothing to the captured error stream. The last test unloads the plugin and checks that the
 * same calls leave the state the game's own code would leave.
 */
using MyUnityGameMod1;
using UnityEngine;
using Xunit;
using YippeeBackflips;

public class ILHookTests : PluginTest
{
    readonly Player slugcat;
    readonly Scavenger scavenger;

    public ILHookTests()
    {
        Assert.Empty(errors.ToString());
        slugcat = new Player(room);
        scavenger = new Scavenger(room);
    }

    void AssertCry(float volume, float pitch)
    {
        var cry = Assert.Single(Cries());
        Assert.Equal((slugcat.mainBodyChunk, volume, pitch), (cry.chunk, cry.volume, cry.pitch));
    }

    [Fact]
    public void ChargedLeapsCryWithTheLaunchVolumeAndPitch()
    {
        options.PitchYippeeLaunch.Value = 1.3f;
        // A charge of 19 makes no cry, while a charge of exactly 20 does, and the jump then resets
        // the charge to 0.
        slugcat.superLaunchJump = 19;
        slugcat.Jump();
        Assert.Empty(Cries());
        slugcat.superLaunchJump = 20;
        slugcat.Jump();
        AssertCry(1f, 1.3f);
        Assert.Equal(0, slugcat.superLaunchJump);
    }

    [Fact]
    public void RollPouncesCryOnceEnabled()
    {
        slugcat.animation = Player.AnimationIndex.Roll;
        slugcat.Jump();
        options.EnableYippeeRollPounce.Value = true;
        slugcat.Jump();
        Assert.Empty(Cries());
        // The roll is set again because a roll jump leaves the animation at None; the cry needs
        // the option on and a rollDirection.
        slugcat.animation = Player.AnimationIndex.Roll;
        slugcat.rollDirection = 1;
        slugcat.Jump();
        AssertCry(0.8f, 0.85f);
        Assert.Equal((0, Player.AnimationIndex.None), (slugcat.rollDirection, slugcat.animation));
    }

    [Fact]
    public void ArtificerBombJumpsCryWithNobodyOnTheBack()
    {
        slugcat.wantToJump = true;
        // A body on the slugcat's back blocks both the bomb jump and its cry.
        slugcat.onBack = new Player(room);
        slugcat.ClassMechanicsArtificer();
        Assert.Empty(Cries());
        Assert.False(slugcat.pyroJumpped);
        slugcat.onBack = null;
        slugcat.ClassMechanicsArtificer();
        AssertCry(1f, 1.15f);
        Assert.Equal((true, 40), (slugcat.pyroJumpped, slugcat.pyroJumpDropLock));
    }

    [Fact]
    public void EliteScavengerJumpsWithABestJumpCryAtOnce()
    {
        scavenger.Jump();
        Assert.Empty(room.playedSounds);
        // Without a bestJump the scavenger plays no sound at all.
        scavenger.actOnJump.bestJump = new() { vel = new Vector2(3, 9) };
        scavenger.Jump();
        var cry = Assert.Single(room.playedSounds);
        Assert.Equal((YIPPEESounds.YippeeWav, 1f, 0.8f), (cry.soundId, cry.volume, cry.pitch));
        // Nothing is queued, so this cry plays at once instead of going through the More Yippee
        // queue.
        Assert.Empty(TimeBasedExecutor.Actions);
        Assert.Equal(9, scavenger.mainBodyChunk.vel.y);
    }

    [Fact]
    public void AfterUnloadingTheILHookedMethodsRunTheirOriginalBodies()
    {
        plugin.enabled = false;
        options.EnableYippeeRollPounce.Value = true;
        slugcat.superLaunchJump = 20;
        slugcat.animation = Player.AnimationIndex.Roll;
        slugcat.wantToJump = true;
        slugcat.Jump();
        slugcat.ClassMechanicsArtificer();
        scavenger.actOnJump.bestJump = new() { vel = new Vector2(3, 9) };
        scavenger.Jump();
        Assert.Empty(Cries());
        Assert.Equal((0, 0, true, 9f), (slugcat.superLaunchJump, slugcat.rollDirection, slugcat.pyroJumpped, scavenger.mainBodyChunk.vel.y));
    }
}
