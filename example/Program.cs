// The host's part: loads the plugin as BepInEx's chain loader does, initialises the mods and builds the options tab
// as the game does, then a slugcat backflips and frames run for a second.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using Menu.Remix.MixedUI;
using MyUnityGameMod1;
using UnityEngine;

var info = typeof(YIPPEE).GetCustomAttribute<BepInPlugin>();
Console.WriteLine($"Loading [{info.Name} {info.Version}]");
new GameObject().AddComponent<YIPPEE>();
new RainWorld().OnModsInit();

var options = MachineConnector.GetRegisteredOI(info.GUID);
options.Initialize();
foreach (var row in options.Tabs[0].items.GroupBy(item => Math.Ceiling(item.pos.y / 10) * 10))
    Console.WriteLine($"{row.Key,4}: " + string.Join(" ", row.Select(item => item is OpLabel label ? label.text : ((UIconfig)item).cfg.ToString())));

var room = new Room();
var slugcat = new Player(room);
room.PlaySound(SoundID.Slugcat_Flip_Jump, slugcat.mainBodyChunk, false, 1f, 1f);
for (var frame = 0; frame < 40; frame++)
    Time.Step(1f / 40);
foreach (var sound in room.playedSounds)
    Console.WriteLine($"played {sound.soundId} volume {sound.volume} pitch {sound.pitch}");
