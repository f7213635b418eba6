// Stand-in for two methods that the mod loader's fork of Harmony adds and Lib.Harmony lacks;
// both hand on to the real Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyForkMethods
    {
        /// <summary>Applies the patches declared in one class.</summary>
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }

        /// <summary>Removes every patch made under this instance's id.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
