/*
 * Tests that mod loading registers YIPPEEOptions under the plugin GUID and that Initialize lays
 * out one "Options" tab. The tab holds 11 rows of 8 items each, then the toggle key binder and the
 * More Yippee checkbox.
 */
using System.Linq;
using Menu.Remix.MixedUI;
using MyUnityGameMod1;
using UnityEngine;
using Xunit;

public class LoadTests : PluginTest
{
    [Fact]
    public void LoadingAndModsInitRegisterTheOptionsUnderThePluginGuid() =>
        Assert.IsType<YIPPEEOptions>(MachineConnector.GetRegisteredOI(YIPPEE.PLUGIN_GUID));

    [Fact]
    public void InitializeBuildsTheOptionsTab()
    {
        options.Initialize();
        var tab = Assert.Single(options.Tabs);
        Assert.Equal("Options", tab.name);
        for (var row = 0; row < 11; row++)
        {
            // Rows are spaced 30 apart from 580 downwards, so row 10 sits at 280.
            var y = 580f - 30 * row;
            // Within each row, item 0 is the label, item 1 is the checkbox, and the sliders at
            // indices 3, 5 and 7 sit 5 below the row.
            var items = tab.items.Skip(8 * row).Take(8).ToArray();
            Assert.StartsWith("YIPPEE ", Assert.IsType<OpLabel>(items[0]).text);
            Assert.Equal(y, Assert.IsType<OpCheckBox>(items[1]).pos.y);
            Assert.All(new[] { items[3], items[5], items[7] }, slider => Assert.Equal(y - 5, Assert.IsType<OpFloatSlider>(slider).pos.y));
        }
        // The first 88 items are the 11 rows of 8 items each.
        var rest = tab.items.Skip(88).ToArray();
        Assert.Equal(250f, rest[0].pos.y);
        var binder = Assert.IsType<OpKeyBinder>(rest[1]);
        Assert.Same(options.KeycodeYippeeToggle, binder.cfg);
        Assert.Equal(KeyCode.Y, options.KeycodeYippeeToggle.Value);
        Assert.Equal("MORE YIPPEE:", Assert.IsType<OpLabel>(rest[2]).text);
        Assert.Equal(220f, rest[2].pos.y);
        Assert.Same(options.EnableMoreYippee, Assert.IsType<OpCheckBox>(rest[3]).cfg);
    }
}
