/*
 * Builds the mod's Remix options menu and holds its saved settings. The constructor binds one
 * persisted configurable per setting, with its default and allowed range, to the inherited config.
 * Each of the eleven yippee kinds gets four settings: an enable flag, a volume, a chance and a
 * pitch. Initialize builds a single "Options" tab and calls AddYippeeCustomizer once per kind;
 * each call lays out one horizontal row at curY and then moves curY down, so the rows stack from
 * top to bottom. A key binder for the toggle key and a checkbox for EnableMoreYippee go below the
 * last row.
 */
using Menu.Remix.MixedUI;
using System.Collections.Generic;
using UnityEngine;

namespace MyUnityGameMod1
{
    /// <summary>
    /// Derives from OptionInterface, which supplies the config object the constructor binds to and
    /// the Tabs array that Initialize fills.
    /// </summary>
    internal class YIPPEEOptions : OptionInterface
    {
        /// <summary>
        /// On/off flags, one per yippee kind; each row's checkbox edits one of them.
        /// </summary>
        public Configurable<bool> EnableYippeeBackflip;
        public Configurable<bool> EnableYippeeSlide;
        public Configurable<bool> EnableYippeeJump;
        public Configurable<bool> EnableYippeeJetfishSurfacing;
        public Configurable<bool> EnableYippeeCaramelLizardJump;
        public Configurable<bool> EnableYippeeCyanLizardJump;
        public Configurable<bool> EnableYippeeYeekJump;
        public Configurable<bool> EnableYippeeArtiJump;
        public Configurable<bool> EnableYippeeEliteScavJump;
        public Configurable<bool> EnableYippeeRollPounce;
        public Configurable<bool> EnableYippeeLaunch;
        /// <summary>
        /// Volumes, each bound in the constructor to the range 0 to 2, so values above 1 are
        /// allowed.
        /// </summary>
        public Configurable<float> VolumeYippeeBackflip;
        public Configurable<float> VolumeYippeeSlide;
        public Configurable<float> VolumeYippeeJump;
        public Configurable<float> VolumeYippeeJetfishSurface;
        public Configurable<float> VolumeYippeeCaramelLizardJump;
        public Configurable<float> VolumeYippeeCyanLizardJump;
        public Configurable<float> VolumeYippeeYeekJump;
        public Configurable<float> VolumeYippeeArtiJump;
        public Configurable<float> VolumeYippeeEliteScavJump;
        public Configurable<float> VolumeYippeeRollPounce;
        public Configurable<float> VolumeYippeeLaunch;
        /// <summary>
        /// Chances, each bound to the range 0 to 1.
        /// </summary>
        public Configurable<float> YippeeBackflipChance;
        public Configurable<float> YippeeSlideChance;
        public Configurable<float> YippeeJumpChance;
        public Configurable<float> YippeeJetfishSurfaceChance;
        public Configurable<float> YippeeCaramelLizardJumpChance;
        public Configurable<float> YippeeCyanLizardJumpChance;
        public Configurable<float> YippeeYeekJumpChance;
        public Configurable<float> YippeeArtiJumpChance;
        public Configurable<float> YippeeEliteScavJumpChance;
        public Configurable<float> YippeeRollPounceChance;
        public Configurable<float> YippeeLaunchChance;

        /// <summary>
        /// Pitches, each bound to the range 0 to 2. They are bound in a different order than they
        /// are declared here, which has no effect because each value is stored under its own key.
        /// </summary>
        public Configurable<float> PitchYippeeBackflip;
        public Configurable<float> PitchYippeeSlide;
        public Configurable<float> PitchYippeeJump;
        public Configurable<float> PitchYippeeJetfishSurface;
        public Configurable<float> PitchYippeeCaramelLizardJump;
        public Configurable<float> PitchYippeeCyanLizardJump;
        public Configurable<float> PitchYippeeYeekJump;
        public Configurable<float> PitchYippeeArtiJump;
        public Configurable<float> PitchYippeeEliteScavJump;
        public Configurable<float> PitchYippeeRollPounce;
        public Configurable<float> PitchYippeeLaunch;
        /// <summary>
        /// Key that the menu's key binder edits; it defaults to KeyCode.Y.
        /// </summary>
        public Configurable<KeyCode> KeycodeYippeeToggle;

        public Configurable<bool> EnableMoreYippee;

        /// <summary>
        /// A plain field, not bound through config, so the options system neither saves it nor
        /// shows it in the menu; it starts true on every new instance.
        /// </summary>
        public bool EnableYippeeTransient = true;

        /// <summary>
        /// Y position of the first row. Rows go downward from here, because each row lowers curY.
        /// </summary>
        private const float initialY = 580f;
        private const float initialX = 0f;
        /// <summary>
        /// Running y position for the next row. Initialize resets it, and AddYippeeCustomizer reads
        /// it and then lowers it.
        /// </summary>
        private float curY;
        private float curX;

        /// <summary>
        /// Vertical distance between successive rows.
        /// </summary>
        private float entrySpacing = 30f;


        /// <summary>
        /// The first argument of each Bind is the key the value is saved under. If a key string
        /// changes, a value saved under the old key is no longer read back, and the default is used
        /// instead.
        /// </summary>
        public YIPPEEOptions()
        {
            // The ConfigurableInfo argument attaches a description string to the setting, not a
            // range.
            EnableYippeeBackflip = config.Bind("EnableYippeeBackflip", true, new ConfigurableInfo("YIPPEE BACKFLIP"));

            // Slide, jump and roll pounce default to off; every other kind defaults to on.
            EnableYippeeSlide = config.Bind("EnableYippeeSlide", false, new ConfigurableInfo("YIPPEE SLIDE"));
            EnableYippeeJump = config.Bind("EnableYippeeJump", false, new ConfigurableInfo("YIPPEE JUMP"));
            EnableYippeeJetfishSurfacing = config.Bind("EnableYippeeJetfishSurfacing", true, new ConfigurableInfo("YIPPEE JETFISH"));
            EnableYippeeCaramelLizardJump = config.Bind("EnableYippeeCaramelLizardJump", true, new ConfigurableInfo("YIPPEE CARAMEL LIZARDS"));
            EnableYippeeCyanLizardJump = config.Bind("EnableYippeeCyanLizardJump", true, new ConfigurableInfo("YIPPEE CYAN LIZARDS"));
            EnableYippeeYeekJump = config.Bind("EnableYippeeYeekJump", true, new ConfigurableInfo("YIPPEE YEEKS"));
            EnableYippeeArtiJump = config.Bind("EnableYippeeArtiJump", true, new ConfigurableInfo("YIPPEE ARTI JUMPS"));
            EnableYippeeEliteScavJump = config.Bind("EnableYippeeEliteScavJump", true, new ConfigurableInfo("YIPPEE ELITE SCAV JUMPS"));
            EnableYippeeRollPounce = config.Bind("EnableYippeeRollPounce", false, new ConfigurableInfo("YIPPEE ROLL POUNCES"));
            EnableYippeeLaunch = config.Bind("EnableYippeeLaunch", true, new ConfigurableInfo("YIPPEE LEAPS/LAUNCHES"));


            // Default volumes differ per kind, from 0.4f for jumps to 1f for several others, all
            // inside the 0 to 2 range.
            VolumeYippeeBackflip = config.Bind("VolumeYippeeBackflip", 1f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeSlide = config.Bind("VolumeYippeeSlide", 0.7f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeJump = config.Bind("VolumeYippeeJump", 0.4f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeJetfishSurface = config.Bind("VolumeYippeeJetfishSurface", 0.8f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeCaramelLizardJump = config.Bind("VolumeYippeeCaramelLizardJump", 1f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeCyanLizardJump = config.Bind("VolumeYippeeCyanLizardJump", 1f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeYeekJump = config.Bind("VolumeYippeeYeekJump", 0.5f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeArtiJump = config.Bind("VolumeYippeeArtiJump", 1f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeEliteScavJump = config.Bind("VolumeYippeeEliteScavJump", 1f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeRollPounce = config.Bind("VolumeYippeeRollPounce", 0.8f, new ConfigAcceptableRange<float>(0f, 2f));
            VolumeYippeeLaunch = config.Bind("VolumeYippeeLaunch", 1f, new ConfigAcceptableRange<float>(0f, 2f));


            // Every chance defaults to 1f, the top of its 0 to 1 range.
            YippeeBackflipChance = config.Bind("YippeeBackflipChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeSlideChance = config.Bind("YippeeSlideChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeJumpChance = config.Bind("YippeeJumpChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeJetfishSurfaceChance = config.Bind("YippeeJetfishSurfaceChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeCaramelLizardJumpChance = config.Bind("YippeeCaramelLizardJumpChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeCyanLizardJumpChance = config.Bind("YippeeCyanLizardJumpChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeYeekJumpChance = config.Bind("YippeeYeekJumpChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeArtiJumpChance = config.Bind("YippeeArtiJumpChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeEliteScavJumpChance = config.Bind("YippeeEliteScavJumpChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeRollPounceChance = config.Bind("YippeeEliteRollPounceChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));
            YippeeLaunchChance = config.Bind("YippeeLaunchChance", 1f, new ConfigAcceptableRange<float>(0f, 1f));

            
            // Default pitches range from 0.65f for caramel lizards to 1.5f for yeeks.
            PitchYippeeBackflip = config.Bind("PitchYippeeBackflip", 1f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeSlide = config.Bind("PitchYippeeSlide", 0.85f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeJump = config.Bind("PitchYippeeJump", 1f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeRollPounce = config.Bind("PitchYippeeRollPounce", 0.85f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeLaunch = config.Bind("PitchYippeeLaunch", 1f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeJetfishSurface = config.Bind("PitchYippeeJetfishSurface", 1.15f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeCaramelLizardJump = config.Bind("PitchYippeeCaramelLizardJump", 0.65f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeCyanLizardJump = config.Bind("PitchYippeeCyanLizardJump", 1.15f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeYeekJump = config.Bind("PitchYippeeYeekJump", 1.5f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeArtiJump = config.Bind("PitchYippeeArtiJump", 1.15f, new ConfigAcceptableRange<float>(0f, 2f));
            PitchYippeeEliteScavJump = config.Bind("PitchYippeeEliteScavJump", 0.8f, new ConfigAcceptableRange<float>(0f, 2f));

            KeycodeYippeeToggle = config.Bind("KeycodeYippeeToggle", KeyCode.Y, new ConfigurableInfo("YES YIPPEE OR NO YIPPEE"));
            // On by default. The menu shows this setting as a single checkbox, not as a full row.
            EnableMoreYippee = config.Bind("EnableMoreYippee", true, new ConfigurableInfo("OVERLAPPING YIPPEES ARE DELAYED TO FUTURE FRAMES FOR MOAR YIPPEE"));
        }

        /// <summary>
        /// Builds the menu: one tab, one row per yippee kind, then the toggle key and the
        /// EnableMoreYippee checkbox, all added to the tab in one batch at the end.
        /// </summary>
        public override void Initialize()
        {
            // Must happen before any row is added, because AddYippeeCustomizer only ever lowers
            // curY. Without the reset, a second build would start where the previous one ended, at
            // 250 instead of 580, and push every row down.
            curY = initialY;
            OpTab tab = new OpTab(this, "Options");

            // The menu has only this one tab.
            Tabs = new OpTab[] { tab };

            List<UIelement> items = new List<UIelement>();
            // Resets curX to the first column before the rows are laid out.
            curX = initialX; // First column

            // The order of these calls sets the on-screen order, not the order of the field
            // declarations. Eleven calls put backflips at y 580, slides at 550, and so on down to
            // elite scav jumps at 280, which leaves curY at 250.
            AddYippeeCustomizer(ref items, EnableYippeeBackflip, VolumeYippeeBackflip, YippeeBackflipChance, PitchYippeeBackflip, "BACKFLIPS");

            AddYippeeCustomizer(ref items, EnableYippeeSlide, VolumeYippeeSlide, YippeeSlideChance, PitchYippeeSlide, "SLIDES");
            AddYippeeCustomizer(ref items, EnableYippeeJump, VolumeYippeeJump, YippeeJumpChance, PitchYippeeJump, "JUMPS");
            // Leaps/launches and roll pounces appear right after jumps on screen, although their
            // fields are declared near the end.
            AddYippeeCustomizer(ref items, EnableYippeeLaunch, VolumeYippeeLaunch, YippeeLaunchChance, PitchYippeeLaunch, "LEAPS/LAUNCHES");
            AddYippeeCustomizer(ref items, EnableYippeeRollPounce, VolumeYippeeRollPounce, YippeeRollPounceChance, PitchYippeeRollPounce, "ROLL POUNCES");
            AddYippeeCustomizer(ref items, EnableYippeeJetfishSurfacing, VolumeYippeeJetfishSurface, YippeeJetfishSurfaceChance, PitchYippeeJetfishSurface, "JETFISH SURFACING");
            AddYippeeCustomizer(ref items, EnableYippeeCaramelLizardJump, VolumeYippeeCaramelLizardJump, YippeeCaramelLizardJumpChance, PitchYippeeCaramelLizardJump, "CARAMEL LIZARD JUMPS");

            AddYippeeCustomizer(ref items, EnableYippeeCyanLizardJump, VolumeYippeeCyanLizardJump, YippeeCyanLizardJumpChance, PitchYippeeCyanLizardJump, "CYAN LIZARD JUMPS");
            AddYippeeCustomizer(ref items, EnableYippeeYeekJump, VolumeYippeeYeekJump, YippeeYeekJumpChance, PitchYippeeYeekJump, "YEEK JUMPS");
            AddYippeeCustomizer(ref items, EnableYippeeArtiJump, VolumeYippeeArtiJump, YippeeArtiJumpChance, PitchYippeeArtiJump, "ARTI BOMBJUMPS");
            AddYippeeCustomizer(ref items, EnableYippeeEliteScavJump, VolumeYippeeEliteScavJump, YippeeEliteScavJumpChance, PitchYippeeEliteScavJump, "ELITE SCAV JUMPS");

            // These controls use the curY left after the last row but do not lower it further.
            // With eleven rows, the toggle label sits at 250 and the binder at 245; the MORE
            // YIPPEE label sits one spacing lower at 220 and its checkbox at 215. The 5-unit drop
            // of each control matches the offset the row sliders use.
            items.AddRange(new UIelement[] {
                new OpLabel(new Vector2(0f, curY), new Vector2(100f, 20f), "YIPPEE TOGGLE:", FLabelAlignment.Left, false, null) { alignment = FLabelAlignment.Center },
                new OpKeyBinder(KeycodeYippeeToggle, new Vector2(100f, curY - 5f), new Vector2(150f, 30f), true, OpKeyBinder.BindController.AnyController),

                new OpLabel(new Vector2(0f, curY - entrySpacing), new Vector2(100f, 20f), "MORE YIPPEE:", FLabelAlignment.Left, false, null) { alignment = FLabelAlignment.Center },
                new OpCheckBox(EnableMoreYippee, new Vector2(160, curY - entrySpacing - 5f)){ description = "SMART, PATIENT, AND METHODICAL ALGORITHM FOR MOAR YIPPEE"}
            });
            

            
            // Every element collected in items is attached to the tab in this single call.
            tab.AddItems(items.ToArray());
        }

        /// <summary>
        /// Appends one row to the list for a single yippee kind: a title label, the enable
        /// checkbox, then VOL, CHANCE and PITCH labels, each followed by a slider for its
        /// configurable. The name text is used in the title and in each control's description.
        /// </summary>
        private void AddYippeeCustomizer(ref List<UIelement> uIelements, Configurable<bool> enabled, Configurable<float> volume, Configurable<float> chance, Configurable<float> pitch, string name)
        {
            // The x positions are fixed, so every row lines up in the same columns. The label
            // boxes are wider than the gaps between columns, so neighbouring boxes overlap. The
            // sliders sit 5 units below the row's y, and each is given a length of 70.
            uIelements.AddRange(new UIelement[] {
                new OpLabel(new Vector2(0f, curY), new Vector2(140f, 20f), $"YIPPEE {name}", FLabelAlignment.Left, false, null) { alignment = FLabelAlignment.Center },

                new OpCheckBox(enabled, new Vector2(185f, curY)) { description = $"YIPPEE {name}?" },

                new OpLabel(new Vector2(215f, curY), new Vector2(145f, 20f), "VOL:", FLabelAlignment.Left, false, null) { alignment = FLabelAlignment.Center },
                new OpFloatSlider(volume, new Vector2(245f, curY - 5f), 70, 1, false) { description = $"YIPPEE {name}: YIPPEE or yippee?" },

                new OpLabel(new Vector2(325f, curY), new Vector2(150f, 20f), "CHANCE:", FLabelAlignment.Left, false, null) { alignment = FLabelAlignment.Center },
                new OpFloatSlider(chance, new Vector2(380f, curY - 5f), 70, 1, false) { description = $"YIPPEE {name} CHANCE" },

                new OpLabel(new Vector2(465f, curY), new Vector2(150f, 20f), "PITCH:", FLabelAlignment.Left, false, null) { alignment = FLabelAlignment.Center },
                new OpFloatSlider(pitch, new Vector2(505f, curY - 5f), 70, 1, false) { description = $"YIPPEE {name} PITCH" }
            });

            // Moves the next row down by entrySpacing. For example, a row drawn at 580 leaves curY
            // at 550 for the next call.
            curY -= entrySpacing;
        }
    }
}
