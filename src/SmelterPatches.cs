/*
 * Extends the machine's Use interaction so that one press with the modifier held fills the ore
 * queue or the fuel gauge as far as there is room. Each prefix works out the free space and builds
 * an ordered source list: the player's inventory first, then accessible chests sorted by distance.
 * It passes a match test and an RPC-sending callback to TakeItems, which removes the items and
 * reports how many moved. When anything is added, the prefix shows a message and skips the
 * original method. When there is no space, nothing to take or an exception, it returns true and
 * the game's own handler runs. Two postfixes append a key hint to the hover text.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace MachineMaxInput
{
    [HarmonyPatch]
    internal static class SmelterPatches
    {
        /// <summary>
        /// Only the local player's own presses are handled; for any other humanoid the prefixes let
        /// the original run.
        /// </summary>
        private static bool IsLocalPlayer(Humanoid user)
        {
            return user != null && user == Player.m_localPlayer;
        }

        private static void Msg(Humanoid user, string text)
        {
            user.Message(MessageHud.MessageType.Center, text, 0, null, false);
        }

        // --- nearby chests ---

        private static List<Inventory> GetSources(Humanoid user, Vector3 machinePos)
        {
            // The player's inventory is always index 0. TakeItems relies on this and counts
            // anything taken from later indices as coming from chests.
            List<Inventory> sources = new List<Inventory>();
            sources.Add(user.GetInventory());
            if (!MachineMaxInputPlugin.UseContainers.Value) return sources;

            float range = MachineMaxInputPlugin.ContainerRange.Value;
            // Falls back to 0L when no game or profile is loaded; the ID goes to each container's
            // access check.
            long localPlayerId = (Game.instance != null && Game.instance.GetPlayerProfile() != null)
                ? Game.instance.GetPlayerProfile().GetPlayerID() : 0L;

            // One container can own several colliders inside the sphere, so each hit is mapped to
            // its parent Container and the set drops repeats.
            HashSet<Container> seen = new HashSet<Container>();
            List<Container> nearby = new List<Container>();
            foreach (Collider col in Physics.OverlapSphere(machinePos, range))
            {
                if (col == null) continue;
                Container cont = col.GetComponentInParent<Container>();
                if (cont == null || !seen.Add(cont)) continue;

                // Tombstones are containers too, but never a valid source.
                if (cont.GetComponent<TombStone>() != null) continue;

                ZNetView nview = ContainerAccess.NView.Invoke(cont);
                if (nview == null || !nview.IsValid()) continue;
                if (cont.IsInUse()) continue;                                            // someone has it open
                if (!ContainerAccess.CheckAccess.Invoke(cont, localPlayerId)) continue;  // private container
                // CheckAccess covers private container *pieces*; the ward is its own
                // area and a chest sitting inside one is just as untouchable.
                if (!PrivateArea.CheckAccess(cont.transform.position, 0f, false, false)) continue;
                if (cont.GetInventory() == null) continue;

                nearby.Add(cont);
            }
            // Sorting by distance to the machine makes the nearest chests give up items first, so
            // a chest 3 m away is drained before one at 8 m.
            nearby.Sort(delegate(Container a, Container b)
            {
                return Vector3.Distance(machinePos, a.transform.position)
                    .CompareTo(Vector3.Distance(machinePos, b.transform.position));
            });

            foreach (Container cont in nearby)
            {
                ZNetView nview = ContainerAccess.NView.Invoke(cont);
                if (!nview.IsOwner()) nview.ClaimOwnership();   // inventory changes must run on the owner
                sources.Add(cont.GetInventory());
            }
            return sources;
        }

        // Iterates sources in order, removing matching items until `max` is reported
        // delivered. `onTake` lets the caller send the matching RPCs.
        private static int TakeItems(List<Inventory> sources, Func<ItemDrop.ItemData, bool> match,
            int max, Action<ItemDrop.ItemData, int> onTake, out int fromChests)
        {
            // Example with max 7: inventory stacks of 5 and 3 sort to 3, 5, so the 3 is taken
            // whole and 4 come from the 5, giving 7 with fromChests 0. If the inventory holds only
            // 2 and a chest holds 10, then 2 and then 5 are taken, and fromChests is 5.
            int taken = 0;
            fromChests = 0;
            for (int s = 0; s < sources.Count && taken < max; s++)
            {
                Inventory inv = sources[s];
                // Matches are collected into a separate list before any removal, so RemoveItem
                // never changes the collection being enumerated.
                List<ItemDrop.ItemData> matching = new List<ItemDrop.ItemData>();
                foreach (ItemDrop.ItemData it in inv.GetAllItems())
                {
                    if (it == null) continue;
                    if (!match(it)) continue;
                    matching.Add(it);
                }
                // Smallest stacks first, so partial stacks get used up before a fresh
                // stack gets broken.
                matching.Sort(delegate(ItemDrop.ItemData a, ItemDrop.ItemData b)
                {
                    return a.m_stack.CompareTo(b.m_stack);
                });

                foreach (ItemDrop.ItemData it in matching)
                {
                    if (taken >= max) break;
                    int n = Math.Min(it.m_stack, max - taken);
                    // Skips stacks whose count is zero or negative, so no RPC or removal is made
                    // for them.
                    if (n <= 0) continue;
                    onTake(it, n);          // run before RemoveItem: reads it.m_cheated
                    inv.RemoveItem(it, n);
                    taken += n;
                    if (s > 0) fromChests += n;
                }
            }
            return taken;
        }

        private static string ChestNote(int fromChests)
        {
            return fromChests > 0 ? " (" + fromChests + " from chests)" : "";
        }

        // --- ore ---
        // Sends one RPC_AddOre per item until the queue is full.
        [HarmonyPatch(typeof(Smelter), "OnAddOre")]
        [HarmonyPrefix]
        private static bool OnAddOre_Prefix(Smelter __instance, Switch sw, Humanoid user,
            ItemDrop.ItemData item, ref bool __result)
        {
            // Returning true lets the original OnAddOre run, which is also the outcome of every
            // early exit below.
            if (!MachineMaxInputPlugin.ModifierHeld() || !IsLocalPlayer(user)) return true;
            try
            {
                Smelter smelter = __instance;
                ZNetView nview = SmelterAccess.NView.Invoke(smelter);
                if (nview == null || !nview.IsValid()) return true;

                // Free slots are the maximum minus the current queue, so m_maxOre 10 with 3 queued
                // leaves 7. A full queue hands the press back to vanilla.
                int space = smelter.m_maxOre - SmelterAccess.GetQueueSize.Invoke(smelter);
                if (space <= 0) return true;

                List<Inventory> sources = GetSources(user, smelter.transform.position);

                // Use the given item if any; otherwise pick the first cookable item,
                // from inventory first, then from chests.
                if (item == null)
                {
                    foreach (Inventory inv in sources)
                    {
                        item = SmelterAccess.FindCookableItem.Invoke(smelter, inv);
                        if (item != null) break;
                    }
                }
                // Without a drop prefab the item has no name to send in the RPC, so the original
                // handler takes over.
                if (item == null || item.m_dropPrefab == null) return true;

                string prefab = item.m_dropPrefab.name;
                if (!SmelterAccess.IsItemAllowed.Invoke(smelter, prefab)) return true;

                string name = item.m_shared.m_name;
                int fromChests;
                // Matching is by drop prefab name, so every stack of the chosen ore in any source
                // counts, not only the stack that was passed in.
                int added = TakeItems(sources, delegate(ItemDrop.ItemData it)
                {
                    return it.m_dropPrefab != null && it.m_dropPrefab.name == prefab;
                }, space, delegate(ItemDrop.ItemData stack, int n)
                {
                    // Each RPC adds one ore, so a stack that gives n items sends n calls, each
                    // carrying that stack's cheated flag.
                    bool cheated = stack.m_cheated;
                    for (int i = 0; i < n; i++)
                        nview.InvokeRPC("RPC_AddOre", prefab, cheated);
                }, out fromChests);

                if (added <= 0) return true;

                Msg(user, "$msg_added " + added + "x " + name + ChestNote(fromChests));
                // Local feedback: ore-added timer and animation
                SmelterAccess.AddedOreTime.Invoke(smelter) = Time.time;
                if (smelter.m_addOreAnimationDuration > 0f)
                    SmelterAccess.SetAnimation.Invoke(smelter, true);

                // Setting the result to true and returning false reports the press as handled and
                // skips the original method, so the ore is not added a second time.
                __result = true;
                return false;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[MachineMaxInput] ore fill failed, using vanilla: " + e);
                return true;
            }
        }

        // --- fuel ---
        // Sends one RPC_AddFuel per item until the fuel gauge is full.
        [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
        [HarmonyPrefix]
        private static bool OnAddFuel_Prefix(Smelter __instance, Switch sw, Humanoid user,
            ItemDrop.ItemData item, ref bool __result)
        {
            if (!MachineMaxInputPlugin.ModifierHeld() || !IsLocalPlayer(user)) return true;
            try
            {
                Smelter smelter = __instance;
                ZNetView nview = SmelterAccess.NView.Invoke(smelter);
                // A machine with no fuel item goes to the original handler before the fuel name
                // would be read from it.
                if (nview == null || !nview.IsValid() || smelter.m_fuelItem == null) return true;

                string fuelName = smelter.m_fuelItem.m_itemData.m_shared.m_name;

                // Only intervene for fuel.
                if (item != null && item.m_shared.m_name != fuelName) return true;

                // Fuel is a float, so the free space is floored: m_maxFuel 20 with 7.5 loaded
                // gives 12 whole units.
                int space = Mathf.FloorToInt(smelter.m_maxFuel - SmelterAccess.GetFuel.Invoke(smelter));
                if (space <= 0) return true;

                List<Inventory> sources = GetSources(user, smelter.transform.position);
                int fromChests;
                // Fuel matches by shared item name rather than by prefab, and each unit taken
                // sends one RPC_AddFuel with no arguments.
                int added = TakeItems(sources, delegate(ItemDrop.ItemData it)
                {
                    return it.m_shared.m_name == fuelName;
                }, space, delegate(ItemDrop.ItemData stack, int n)
                {
                    for (int i = 0; i < n; i++)
                        nview.InvokeRPC("RPC_AddFuel");
                }, out fromChests);

                if (added <= 0) return true;

                Msg(user, "$msg_added " + added + "x " + fuelName + ChestNote(fromChests));
                __result = true;
                return false;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[MachineMaxInput] fuel fill failed, using vanilla: " + e);
                return true;
            }
        }

        // --- hover hint ---
        [HarmonyPatch(typeof(Smelter), "OnHoverAddOre")]
        [HarmonyPostfix]
        private static void OnHoverAddOre_Postfix(ref string __result)
        {
            // The hint is added after vanilla builds the text, so it always comes last.
            __result = AddHint(__result);
        }

        [HarmonyPatch(typeof(Smelter), "OnHoverAddFuel")]
        [HarmonyPostfix]
        private static void OnHoverAddFuel_Postfix(ref string __result)
        {
            __result = AddHint(__result);
        }

        private static string AddHint(string text)
        {
            if (!MachineMaxInputPlugin.Enabled.Value || !MachineMaxInputPlugin.ShowHoverHint.Value) return text;
            // Empty or null hover text is returned as it is, so no hint line appears where the
            // original shows nothing.
            if (string.IsNullOrEmpty(text)) return text;
            string hint = "\n[<color=yellow><b>" + MachineMaxInputPlugin.KeyLabel() + " + $KEY_Use</b></color>] Add max";
            // Localization is applied when an instance exists, which resolves the $ token in the
            // hint; otherwise the hint is appended unlocalized.
            return text + (Localization.instance != null ? Localization.instance.Localize(hint) : hint);
        }
    }
}
