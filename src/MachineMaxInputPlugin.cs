/*
 * Registers the plugin, binds its settings in two config sections and applies the Harmony patches
 * declared in SmelterPatches when the plugin wakes. The patch code reads the static config entries
 * directly. The two helpers answer whether the modifier key is held right now and what short label
 * the hover hint shows for it. The patches are removed again when the plugin object is destroyed.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace MachineMaxInput
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    public class MachineMaxInputPlugin : BaseUnityPlugin
    {
        public const string ModGuid = "Obnorio.MachineMaxInput";
        public const string ModName = "Machine Max Input";
        public const string ModVersion = "1.1.0";

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<KeyCode> ModifierKey;
        internal static ConfigEntry<bool> ShowHoverHint;
        internal static ConfigEntry<bool> UseContainers;
        internal static ConfigEntry<float> ContainerRange;

        private Harmony _harmony;

        private void Awake()
        {
            Enabled = Config.Bind("1 - General", "Enabled", true,
                "Turn the mod on or off.");
            ModifierKey = Config.Bind("1 - General", "Modifier Key", KeyCode.LeftShift,
                "Hold this key while pressing Use (E) on a smelter, furnace, kiln, blast furnace, " +
                "windmill, spinning wheel or eitr refinery to add as much ore/fuel as fits.");
            ShowHoverHint = Config.Bind("1 - General", "Show Hover Hint", true,
                "Add a hint line to the machine's hover text.");
            UseContainers = Config.Bind("2 - Nearby Containers", "Pull From Nearby Containers", true,
                "Also take ore/fuel from nearby chests when your inventory runs out. " +
                "Skips chests someone has open, private chests you can't open, " +
                "warded areas you lack access to, and tombstones.");
            // The acceptable range makes the configuration system keep the chest search radius
            // between 1 and 50.
            ContainerRange = Config.Bind("2 - Nearby Containers", "Container Range", 10f,
                new ConfigDescription("How far (metres) from the machine to look for chests.",
                    new AcceptableValueRange<float>(1f, 50f)));

            // Binding comes first so that every static entry is set before a patched method can
            // read it.
            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll(typeof(SmelterPatches));
            Logger.LogInfo(ModName + " " + ModVersion + " loaded.");
        }

        private void OnDestroy()
        {
            if (_harmony != null) _harmony.UnpatchSelf();
        }

        /// <summary>
        /// Returns false when the mod is disabled, and also when reading input throws, so the
        /// prefixes then let the original interaction run.
        /// </summary>
        internal static bool ModifierHeld()
        {
            if (!Enabled.Value) return false;
            try { return BepInEx.UnityInput.Current.GetKey(ModifierKey.Value); }
            catch { return false; }
        }

        /// <summary>
        /// Four common modifiers get compact labels, and any other key falls back to its enum name,
        /// so RightControl shows as "RightControl".
        /// </summary>
        internal static string KeyLabel()
        {
            switch (ModifierKey.Value)
            {
                case KeyCode.LeftShift: return "L.Shift";
                case KeyCode.RightShift: return "R.Shift";
                case KeyCode.LeftControl: return "L.Ctrl";
                case KeyCode.LeftAlt: return "L.Alt";
                default: return ModifierKey.Value.ToString();
            }
        }
    }
}
