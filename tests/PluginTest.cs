using System;
using System.IO;
using System.Linq;
using MyUnityGameMod1;
using UnityEngine;
using Xunit;

// The game's hooks, clock and keys are shared by every loaded plugin, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plugin as the example does and unloads it after the test.</summary>
public abstract class PluginTest : IDisposable
{
    protected readonly StringWriter errors = CaptureErrors();
    protected readonly YIPPEE plugin = new GameObject().AddComponent<YIPPEE>();
    private protected readonly YIPPEEOptions options;
    protected readonly Room room = new();

    protected PluginTest()
    {
        new RainWorld().OnModsInit();
        options = (YIPPEEOptions)MachineConnector.GetRegisteredOI(YIPPEE.PLUGIN_GUID);
        Step(1f);
    }

    static StringWriter CaptureErrors()
    {
        var writer = new StringWriter();
        Console.SetError(writer);
        return writer;
    }

    protected static void Step(float seconds)
    {
        for (var t = 0f; t < seconds; t += 1f / 40)
            Time.Step(1f / 40);
    }

    /// <summary>The cries that the room played by the next frame.</summary>
    protected ChunkSoundEmitter[] Cries()
    {
        Time.Step(1f / 40);
        return room.playedSounds.Where(sound => sound.soundId == YIPPEESounds.YippeeWav).ToArray();
    }

    public void Dispose() => plugin.enabled = false;
}
