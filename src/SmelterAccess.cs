/*
 * Binds private members of the game's Smelter and Container classes to typed delegates and field
 * references once, when each class is initialized. The patches then call or read these members
 * like public ones, with no reflection on each call.
 */
using System;
using HarmonyLib;

namespace MachineMaxInput
{
    // Private members we need, looked up once via Harmony's accessors.
    internal static class SmelterAccess
    {
        internal static readonly AccessTools.FieldRef<Smelter, ZNetView> NView =
            AccessTools.FieldRefAccess<Smelter, ZNetView>("m_nview");
        /// <summary>
        /// The field comes back as a ref, so the ore patch can write the timestamp directly into
        /// the smelter instance.
        /// </summary>
        internal static readonly AccessTools.FieldRef<Smelter, float> AddedOreTime =
            AccessTools.FieldRefAccess<Smelter, float>("m_addedOreTime");

        /// <summary>
        /// Instance methods become open delegates: the first parameter is the target object and the
        /// rest match the listed parameter types. Those types choose the overload by signature.
        /// </summary>
        internal static readonly Func<Smelter, Inventory, ItemDrop.ItemData> FindCookableItem =
            AccessTools.MethodDelegate<Func<Smelter, Inventory, ItemDrop.ItemData>>(
                AccessTools.Method(typeof(Smelter), "FindCookableItem", new Type[] { typeof(Inventory) }));
        internal static readonly Func<Smelter, string, bool> IsItemAllowed =
            AccessTools.MethodDelegate<Func<Smelter, string, bool>>(
                AccessTools.Method(typeof(Smelter), "IsItemAllowed", new Type[] { typeof(string) }));
        internal static readonly Func<Smelter, int> GetQueueSize =
            AccessTools.MethodDelegate<Func<Smelter, int>>(
                AccessTools.Method(typeof(Smelter), "GetQueueSize"));
        internal static readonly Func<Smelter, float> GetFuel =
            AccessTools.MethodDelegate<Func<Smelter, float>>(
                AccessTools.Method(typeof(Smelter), "GetFuel"));
        internal static readonly Action<Smelter, bool> SetAnimation =
            AccessTools.MethodDelegate<Action<Smelter, bool>>(
                AccessTools.Method(typeof(Smelter), "SetAnimation", new Type[] { typeof(bool) }));
    }

    internal static class ContainerAccess
    {
        internal static readonly AccessTools.FieldRef<Container, ZNetView> NView =
            AccessTools.FieldRefAccess<Container, ZNetView>("m_nview");
        /// <summary>
        /// Takes a player ID and reports whether that player may open this container. The
        /// nearby-chest search calls it with the local profile's ID.
        /// </summary>
        internal static readonly Func<Container, long, bool> CheckAccess =
            AccessTools.MethodDelegate<Func<Container, long, bool>>(
                AccessTools.Method(typeof(Container), "CheckAccess", new Type[] { typeof(long) }));
    }
}
