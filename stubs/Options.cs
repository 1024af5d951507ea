// Stand-in for the game's Remix options framework: OptionInterface with its configurables, the registry that the
// game's menu looks options up in by mod id, and the Menu.Remix.MixedUI elements, which keep their position, text
// and configurable so that a built tab can be read. Nothing is drawn.
using System.Collections.Generic;
using Menu.Remix.MixedUI;
using UnityEngine;

public class OptionInterface
{
    public readonly ConfigHolder config = new();
    public OpTab[] Tabs;

    public virtual void Initialize() { }

    public class ConfigHolder
    {
        /// <summary>
        /// Both overloads drop info and range, whereas the game's configurable keeps them as its
        /// info.
        /// </summary>
        public Configurable<T> Bind<T>(string key, T defaultValue, ConfigurableInfo info) => new(key, defaultValue);

        public Configurable<T> Bind<T>(string key, T defaultValue, ConfigAcceptableRange<T> range) => new(key, defaultValue);
    }
}

public class Configurable<T>
{
    public readonly string key;
    public T Value;

    public Configurable(string key, T defaultValue)
    {
        this.key = key;
        Value = defaultValue;
    }

    public override string ToString() => $"{key}={Value}";
}

public class ConfigurableInfo
{
    public ConfigurableInfo(string description) { }
}

public class ConfigAcceptableRange<T>
{
    public ConfigAcceptableRange(T min, T max) { }
}

public static class MachineConnector
{
    static readonly Dictionary<string, OptionInterface> registered = new();

    public static void SetRegisteredOI(string modID, OptionInterface oi) => registered[modID] = oi;

    /// <summary>The look-up by mod id that the game's menu makes.</summary>
    public static OptionInterface GetRegisteredOI(string modID) => registered[modID];
}

public enum FLabelAlignment { Left, Center }

namespace Menu.Remix.MixedUI
{
    public class OpTab
    {
        public readonly string name;
        public readonly List<UIelement> items = new();

        public OpTab(OptionInterface owner, string name) => this.name = name;

        public void AddItems(params UIelement[] elements) => items.AddRange(elements);
    }

    public class UIelement
    {
        public readonly Vector2 pos;
        public string description;

        protected UIelement(Vector2 pos) => this.pos = pos;
    }

    public class UIconfig : UIelement
    {
        public readonly object cfg;

        protected UIconfig(object cfg, Vector2 pos) : base(pos) => this.cfg = cfg;
    }

    public class OpLabel : UIelement
    {
        public readonly string text;
        public FLabelAlignment alignment;

        public OpLabel(Vector2 pos, Vector2 size, string text, FLabelAlignment alignment, bool bigText, object textParams) : base(pos)
        {
            this.text = text;
            this.alignment = alignment;
        }
    }

    public class OpCheckBox : UIconfig
    {
        public OpCheckBox(Configurable<bool> config, Vector2 pos) : base(config, pos) { }
    }

    public class OpFloatSlider : UIconfig
    {
        public OpFloatSlider(Configurable<float> config, Vector2 pos, int length, byte decimalNum, bool vertical) : base(config, pos) { }
    }

    public class OpKeyBinder : UIconfig
    {
        public enum BindController { AnyController }

        public OpKeyBinder(Configurable<KeyCode> config, Vector2 pos, Vector2 size, bool collisionCheck, BindController controllerNo) : base(config, pos) { }
    }
}
