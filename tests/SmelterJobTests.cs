using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using MachineMaxInput;
using UnityEngine;
using Xunit;

// The tests share the patches, the local player, the held keys and the settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MachineMaxInput.Tests
{
    /// <summary>Each test builds a world, loads the plug-in as the loader does and holds L.Shift.</summary>
    public class SmelterJobTests : IDisposable
    {
        /// <summary>
        /// This is the expected end of both hover texts under the default modifier. LeftShift is
        /// shown as "L.Shift", while the test that uses RightControl expects the bare enum name.
        /// </summary>
        private const string Hint = "\n[<color=yellow><b>L.Shift + E</b></color>] Add max";
        private readonly List<GameObject> _objects = new List<GameObject>();
        private readonly TextWriter _console = Console.Out;
        /// <summary>
        /// Console output is redirected here in the constructor, so messages and the plug-in's log
        /// can be asserted as text.
        /// </summary>
        private readonly StringWriter _shown = new StringWriter();
        private readonly Player _player;
        private readonly Smelter _smelter;
        private readonly GameObject _pluginObject;

        public SmelterJobTests()
        {
            Console.SetOut(_shown);
            Localization.instance = new Localization();
            // The game comes first and sets player ID 1, which the private-chest and ward tests
            // compare against.
            Make("Game", 0f, 0f).AddComponent<Game>().m_playerProfile = new PlayerProfile { m_playerID = 1 };
            _player = Make("Player", 0f, 0f).AddComponent<Player>();
            Player.m_localPlayer = _player;
            GameObject smelterObject = Make("Smelter", 0f, 0f);
            // The view must come before the smelter, whose Awake reads it and registers its RPCs.
            smelterObject.AddComponent<ZNetView>();
            _smelter = smelterObject.AddComponent<Smelter>();
            _smelter.m_allowedOre.Add("CopperOre");
            _smelter.m_fuelItem = Make("Coal", 0f, 0f).AddComponent<ItemDrop>();
            _smelter.m_fuelItem.m_itemData.m_shared.m_name = "$item_coal";
            _pluginObject = Make("BepInEx", 0f, 0f);
            // The plug-in is added last so that it finds a complete world.
            _pluginObject.AddComponent<MachineMaxInputPlugin>();
            UnityInput.Current.Press(KeyCode.LeftShift);
        }

        public void Dispose()
        {
            // Destroying removes the objects from the live list that Physics.OverlapSphere scans
            // and runs OnDestroy on each component, which drops any ward from PrivateArea's static
            // list.
            foreach (GameObject gameObject in _objects) UnityEngine.Object.Destroy(gameObject);
            UnityInput.Current.Release(KeyCode.LeftShift);
            Console.SetOut(_console);
        }

        /// <summary>
        /// Every object goes through here so that Dispose can destroy it.
        /// </summary>
        private GameObject Make(string name, float x, float z)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.position = new Vector3(x, 0f, z);
            _objects.Add(gameObject);
            return gameObject;
        }

        /// <summary>
        /// The shared name is "$item_" plus the lowercased prefab, so "Coal" gives "$item_coal",
        /// matching the smelter's fuel name. The prefab object has no collider, so sphere queries
        /// skip it.
        /// </summary>
        private ItemDrop.ItemData Item(Inventory inventory, string prefab, int stack)
        {
            ItemDrop.ItemData item = new ItemDrop.ItemData();
            item.m_dropPrefab = Make(prefab, 0f, 0f);
            item.m_shared.m_name = "$item_" + prefab.ToLowerInvariant();
            item.m_stack = stack;
            inventory.AddItem(item);
            return item;
        }

        /// <summary>
        /// The collider makes the chest visible to sphere queries, and the view is the one the
        /// tests check for ownership.
        /// </summary>
        private Container Chest(float x, float z, int ore)
        {
            GameObject chestObject = Make("Chest", x, z);
            chestObject.AddComponent<ZNetView>();
            chestObject.AddComponent<Collider>();
            Container chest = chestObject.AddComponent<Container>();
            Item(chest.GetInventory(), "CopperOre", ore);
            return chest;
        }

        /// <summary>
        /// Sums stack sizes, not entries.
        /// </summary>
        private static int Count(Inventory inventory)
        {
            int count = 0;
            foreach (ItemDrop.ItemData item in inventory.GetAllItems()) count += item.m_stack;
            return count;
        }

        private bool AddOre()
        {
            return _smelter.OnAddOre(null, _player, null);
        }

        [Fact]
        public void Load_AppliesThePatchesAndLogs_DestroyRemovesThem()
        {
            Item(_player.GetInventory(), "CopperOre", 12);

            Assert.Contains("Machine Max Input 1.1.0 loaded.", _shown.ToString());
            Assert.True(AddOre());
            // With 12 ore and a 10-slot empty queue, the held modifier fills the queue to its
            // maximum in one press.
            Assert.Equal(10, _smelter.m_queue.Count);

            // Destroying the plug-in's object is expected to remove its patches, so the next press
            // queues one ore as the game alone does.
            UnityEngine.Object.Destroy(_pluginObject);
            _smelter.m_queue.Clear();
            Assert.True(AddOre());
            Assert.Single(_smelter.m_queue);
        }

        [Fact]
        public void OreFill_FillsTheFreeSlots_SmallestStacksFirst()
        {
            Time.time = 12.5f;
            _smelter.m_addOreAnimationDuration = 1f;
            _smelter.m_maxOre = 10;
            // Three queued of 10 leave 7 free slots.
            _smelter.m_queue.Add(new KeyValuePair<string, bool>("CopperOre", false));
            _smelter.m_queue.Add(new KeyValuePair<string, bool>("CopperOre", false));
            _smelter.m_queue.Add(new KeyValuePair<string, bool>("CopperOre", false));
            Item(_player.GetInventory(), "Wood", 5);
            Item(_player.GetInventory(), "CopperOre", 8).m_cheated = true;
            Item(_player.GetInventory(), "CopperOre", 2);

            Assert.True(AddOre());

            Assert.Equal(10, _smelter.m_queue.Count);
            // Smallest stacks go first: the 2 uncheated ore, then 5 from the cheated stack of 8,
            // after the 3 already queued. The cheated flags travel with each ore.
            Assert.Equal(new bool[] { false, false, false, false, false, true, true, true, true, true },
                _smelter.m_queue.ConvertAll(delegate(KeyValuePair<string, bool> ore) { return ore.Value; }));
            // The 5 wood plus the 3 ore left of the cheated stack.
            Assert.Equal(5 + 3, Count(_player.GetInventory()));
            Assert.Contains("$msg_added 7x $item_copperore\n", _shown.ToString());
            // Like the game's own handler, the fill records the time and starts the animation,
            // because the duration is above zero.
            Assert.Equal(12.5f, SmelterAccess.AddedOreTime.Invoke(_smelter));
            Assert.True(_smelter.m_animating);
        }

        [Fact]
        public void FuelFill_AddsTheFreeWholeUnits()
        {
            // 10 - 7.5 leaves room for 2.5, so 2 whole units fit, and the coal stack goes from 5
            // to 3.
            _smelter.m_fuel = 7.5f;
            ItemDrop.ItemData coal = Item(_player.GetInventory(), "Coal", 5);

            Assert.True(_smelter.OnAddFuel(null, _player, coal));

            Assert.Equal(9.5f, _smelter.m_fuel);
            Assert.Equal(3, coal.m_stack);
            Assert.Contains("$msg_added 2x $item_coal\n", _shown.ToString());
        }

        [Fact]
        public void NearbyChests_NearestFirst_SkippingTheOnesThatAreNotAvailable()
        {
            // The player has 1 ore, so 9 of the 10 free slots must come from chests.
            Item(_player.GetInventory(), "CopperOre", 1);
            Container mine = Chest(3f, 0f, 2);
            mine.m_private = true;
            mine.m_creator = 1;
            Container far = Chest(8f, 0f, 10);
            Container outOfRange = Chest(20f, 0f, 10);
            Container tombStone = Chest(-1f, 0f, 10);
            tombStone.gameObject.AddComponent<TombStone>();
            // Together with the tombstone chest, this chest stands at distance 1 and the other
            // player's private chest at 2, so all of them lie nearer than the usable ones and must
            // be skipped rather than emptied.
            Container inUse = Chest(0f, -1f, 10);
            inUse.m_inUse = true;
            Container othersPrivate = Chest(-2f, 0f, 10);
            othersPrivate.m_private = true;
            othersPrivate.m_creator = 2;
            Container warded = Chest(0f, 2f, 10);
            // The ward at (0, 5) with radius 3.5 covers the chest at (0, 2), which is 3 away, but
            // not the player at the origin, which is 5 away.
            PrivateArea ward = Make("Ward", 0f, 5f).AddComponent<PrivateArea>();
            ward.m_radius = 3.5f;
            ward.m_owner = 2;

            Assert.True(AddOre());

            Assert.Contains("$msg_added 10x $item_copperore (9 from chests)", _shown.ToString());
            Assert.Equal(0, Count(mine.GetInventory()));
            // The own private chest at 3 gives its 2 ore, and the chest at 8 gives the remaining 7
            // of its 10.
            Assert.Equal(3, Count(far.GetInventory()));
            // Ownership of the chest's view is expected to be claimed before taking from it.
            Assert.True(ContainerAccess.NView.Invoke(far).IsOwner());
            foreach (Container skipped in new Container[] { outOfRange, tombStone, inUse, othersPrivate, warded })
                Assert.Equal(10, Count(skipped.GetInventory()));
        }

        [Fact]
        public void NearbyChests_Off_TakesFromTheInventoryAlone()
        {
            // With the chests turned off, only the single ore in the inventory is queued, and the
            // chest keeps all 10.
            MachineMaxInputPlugin.UseContainers.Value = false;
            Item(_player.GetInventory(), "CopperOre", 1);
            Container chest = Chest(3f, 0f, 10);

            Assert.True(AddOre());

            Assert.Contains("$msg_added 1x $item_copperore\n", _shown.ToString());
            Assert.Equal(10, Count(chest.GetInventory()));
        }

        [Fact]
        public void HoverHint_EndsBothHoverTexts_WithTheModifierLabel()
        {
            Assert.EndsWith(Hint, _smelter.OnHoverAddOre());
            Assert.EndsWith(Hint, _smelter.OnHoverAddFuel());

            MachineMaxInputPlugin.ModifierKey.Value = KeyCode.RightControl;
            Assert.EndsWith("[<color=yellow><b>RightControl + E</b></color>] Add max", _smelter.OnHoverAddOre());
        }

        [Fact]
        public void HoverHint_LeftOff_WhenDisabledOrHiddenOrTheTextIsEmpty()
        {
            MachineMaxInputPlugin.Enabled.Value = false;
            Assert.DoesNotContain("Add max", _smelter.OnHoverAddOre());
            MachineMaxInputPlugin.Enabled.Value = true;
            MachineMaxInputPlugin.ShowHoverHint.Value = false;
            Assert.DoesNotContain("Add max", _smelter.OnHoverAddFuel());

            MachineMaxInputPlugin.ShowHoverHint.Value = true;
            // Without its view the hover text is empty, and the hint must not be appended to an
            // empty text.
            UnityEngine.Object.Destroy(_smelter.GetComponent<ZNetView>());
            Assert.Equal("", _smelter.OnHoverAddOre());
        }

        [Fact]
        public void GameHandlesThePress_WithoutTheKey_ForAnotherUser_OrWhenDisabled()
        {
            Item(_player.GetInventory(), "CopperOre", 10);
            Player other = Make("Other", 0f, 0f).AddComponent<Player>();
            Item(other.GetInventory(), "CopperOre", 10);

            UnityInput.Current.Release(KeyCode.LeftShift);
            // With no modifier held, the game queues one ore.
            Assert.True(AddOre());
            Assert.Single(_smelter.m_queue);

            UnityInput.Current.Press(KeyCode.LeftShift);
            // A user other than the local player gets the game's one-item behaviour even with the
            // key held: 10 becomes 9, and the queue reaches 2.
            Assert.True(_smelter.OnAddOre(null, other, null));
            Assert.Equal(9, Count(other.GetInventory()));

            MachineMaxInputPlugin.Enabled.Value = false;
            Assert.True(AddOre());
            Assert.Equal(3, _smelter.m_queue.Count);
        }

        [Fact]
        public void GameHandlesThePress_ForAnOreNotTakenOrAnItemNotTheFuel()
        {
            ItemDrop.ItemData wood = Item(_player.GetInventory(), "Wood", 5);
            ItemDrop.ItemData ore = Item(_player.GetInventory(), "CopperOre", 5);
            Item(_player.GetInventory(), "Coal", 5);

            // Explicitly passed items that are not accepted are refused by the game's own checks,
            // and nothing is taken from the 15 items.
            Assert.False(_smelter.OnAddOre(null, _player, wood));
            Assert.False(_smelter.OnAddFuel(null, _player, ore));

            Assert.Empty(_smelter.m_queue);
            Assert.Equal(0f, _smelter.m_fuel);
            Assert.Equal(15, Count(_player.GetInventory()));
        }
    }
}
