using System;
using BepInEx;
using MachineMaxInput;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the host's part: builds a small world, loads the plug-in as the mod loader does, then
    /// acts as the player at a smelter.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The smelter matches ore by the drop prefab object's name and fuel by the shared name, so
        /// both names must be set.
        /// </summary>
        private static ItemDrop.ItemData Item(string prefab, string name, int stack)
        {
            ItemDrop.ItemData item = new ItemDrop.ItemData();
            item.m_dropPrefab = new GameObject(prefab);
            item.m_shared.m_name = name;
            item.m_stack = stack;
            return item;
        }

        private static void Show(Smelter smelter, string action)
        {
            Console.WriteLine(action + " -> queued ore " + smelter.m_queue.Count + "/" + smelter.m_maxOre
                + ", fuel " + smelter.m_fuel + "/" + smelter.m_maxFuel);
        }

        private static void Main()
        {
            // Must exist before the hover calls, which localize through this static instance.
            Localization.instance = new Localization();
            // AddComponent runs Awake, which sets Game.instance, where the ward check reads the
            // player ID.
            Game game = new GameObject("Game").AddComponent<Game>();
            game.m_playerProfile = new PlayerProfile();
            game.m_playerProfile.m_playerID = 1;

            Player player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = player;
            player.GetInventory().AddItem(Item("CopperOre", "$item_copperore", 2));
            player.GetInventory().AddItem(Item("CopperOre", "$item_copperore", 3));
            player.GetInventory().AddItem(Item("Coal", "$item_coal", 20));

            GameObject chestObject = new GameObject("Chest");
            // The collider lets Physics.OverlapSphere find the chest; the player stands at the
            // origin.
            chestObject.transform.position = new Vector3(4f, 0f, 0f);
            chestObject.AddComponent<ZNetView>();
            chestObject.AddComponent<Collider>();
            chestObject.AddComponent<Container>().GetInventory().AddItem(Item("CopperOre", "$item_copperore", 8));

            GameObject smelterObject = new GameObject("Smelter");
            // The view must come before the smelter, whose Awake looks it up and registers its
            // RPCs on it.
            smelterObject.AddComponent<ZNetView>();
            Smelter smelter = smelterObject.AddComponent<Smelter>();
            smelter.m_allowedOre.Add("CopperOre");
            smelter.m_fuelItem = new GameObject("Coal").AddComponent<ItemDrop>();
            smelter.m_fuelItem.m_itemData.m_shared.m_name = "$item_coal";
            smelter.m_fuel = 2.5f;

            // Added after the world exists, as the loader would add it to a running game.
            new GameObject("BepInEx").AddComponent<MachineMaxInputPlugin>();

            Console.WriteLine(smelter.OnHoverAddOre());
            Console.WriteLine(smelter.OnHoverAddFuel());

            // With no key held, the tests expect the game's own handling of this press, which
            // queues one ore.
            smelter.OnAddOre(null, player, null);
            Show(smelter, "Use on the ore input");

            UnityInput.Current.Press(KeyCode.LeftShift);
            smelter.OnAddOre(null, player, null);
            Show(smelter, "L.Shift + Use on the ore input");
            smelter.OnAddFuel(null, player, null);
            Show(smelter, "L.Shift + Use on the fuel input");
        }
    }
}
