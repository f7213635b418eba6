// Stand-in for the game the plug-in runs in: the classes it patches and reads, each doing the plain
// work its callers need. Names, and the private members looked up by name, follow the plug-in's use.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;
    public PlayerProfile m_playerProfile;

    private void Awake()
    {
        instance = this;
    }

    public PlayerProfile GetPlayerProfile()
    {
        return m_playerProfile;
    }
}

public class PlayerProfile
{
    public long m_playerID;

    public long GetPlayerID()
    {
        return m_playerID;
    }
}

/// <summary>Replaces the $tokens it knows; others stay as they are.</summary>
public class Localization
{
    public static Localization instance;
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string> { { "KEY_Use", "E" } };

    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", delegate(Match token)
        {
            string word;
            return m_words.TryGetValue(token.Groups[1].Value, out word) ? word : token.Value;
        });
    }
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }
}

public class Character : MonoBehaviour
{
    /// <summary>Shows the text as a console line.</summary>
    public void Message(MessageHud.MessageType type, string msg, int amount, Sprite icon, bool important)
    {
        Console.WriteLine("[" + name + " sees] " + msg);
    }
}

public class Humanoid : Character
{
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory()
    {
        return m_inventory;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public int m_stack = 1;
        public bool m_cheated;
        public GameObject m_dropPrefab;
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item)
    {
        m_inventory.Add(item);
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    /// <summary>Takes amount off the stack; an emptied stack leaves the inventory.</summary>
    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
    }
}

/// <summary>The network view of an object: delivers the RPCs its owner registers.</summary>
public class ZNetView : MonoBehaviour
{
    private readonly Dictionary<string, Action<object[]>> m_functions = new Dictionary<string, Action<object[]>>();
    private bool m_owner;

    /// <summary>Valid while the view is on a live object.</summary>
    public bool IsValid()
    {
        return gameObject != null;
    }

    public bool IsOwner()
    {
        return m_owner;
    }

    public void ClaimOwnership()
    {
        m_owner = true;
    }

    public void Register(string name, Action<object[]> function)
    {
        m_functions[name] = function;
    }

    public void InvokeRPC(string method, params object[] parameters)
    {
        m_functions[method](parameters);
    }
}

public class Switch : MonoBehaviour
{
}

public class TombStone : MonoBehaviour
{
}

public class Container : MonoBehaviour
{
    public bool m_private;
    public long m_creator;
    public bool m_inUse;
    private ZNetView m_nview;
    private readonly Inventory m_inventory = new Inventory();

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    /// <summary>A private chest opens for its creator alone.</summary>
    private bool CheckAccess(long playerID)
    {
        return !m_private || playerID == m_creator;
    }

    public bool IsInUse()
    {
        return m_inUse;
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }
}

/// <summary>A ward: inside its radius, only its owner has access.</summary>
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public float m_radius = 10f;
    public long m_owner;

    private void Awake()
    {
        m_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        m_allAreas.Remove(this);
    }

    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        long playerID = Game.instance.GetPlayerProfile().GetPlayerID();
        foreach (PrivateArea area in m_allAreas)
        {
            if (area.m_owner != playerID && Vector3.Distance(point, area.transform.position) <= area.m_radius + radius)
                return false;
        }
        return true;
    }
}

/// <summary>
/// Every ore- or fuel-taking machine. The queue and the fuel, which the game keeps in the object's
/// network data, are plain fields here.
/// </summary>
public class Smelter : MonoBehaviour
{
    public string m_name = "Smelter";
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    public float m_addOreAnimationDuration;
    /// <summary>The drop prefab names of the ores it takes.</summary>
    public List<string> m_allowedOre = new List<string>();
    /// <summary>The queued ore: prefab name and cheated flag.</summary>
    public List<KeyValuePair<string, bool>> m_queue = new List<KeyValuePair<string, bool>>();
    public float m_fuel;
    public bool m_animating;
    private ZNetView m_nview;
    private float m_addedOreTime;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register("RPC_AddOre", delegate(object[] args)
        {
            m_queue.Add(new KeyValuePair<string, bool>((string)args[0], (bool)args[1]));
        });
        m_nview.Register("RPC_AddFuel", delegate(object[] args)
        {
            m_fuel += 1f;
        });
    }

    /// <summary>The game's own Use on the ore input: one item per press.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        if (item == null) item = FindCookableItem(user.GetInventory());
        if (item == null || !IsItemAllowed(item.m_dropPrefab.name) || GetQueueSize() >= m_maxOre) return false;
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddOre", item.m_dropPrefab.name, item.m_cheated);
        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name, 0, null, false);
        m_addedOreTime = Time.time;
        if (m_addOreAnimationDuration > 0f) SetAnimation(true);
        return true;
    }

    /// <summary>The game's own Use on the fuel input: one fuel item per press.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        string fuelName = m_fuelItem.m_itemData.m_shared.m_name;
        if (item == null)
        {
            item = user.GetInventory().GetAllItems().Find(delegate(ItemDrop.ItemData it)
            {
                return it.m_shared.m_name == fuelName;
            });
        }
        if (item == null || item.m_shared.m_name != fuelName || GetFuel() > m_maxFuel - 1f) return false;
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddFuel");
        user.Message(MessageHud.MessageType.Center, "$msg_added " + fuelName, 0, null, false);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddOre()
    {
        if (!m_nview.IsValid()) return "";
        return Localization.instance.Localize(m_name + " ore " + GetQueueSize() + "/" + m_maxOre + "\n[$KEY_Use] Add ore");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddFuel()
    {
        if (!m_nview.IsValid()) return "";
        return Localization.instance.Localize(m_name + " fuel " + GetFuel() + "/" + m_maxFuel + "\n[$KEY_Use] Add fuel");
    }

    private ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            if (item.m_dropPrefab != null && IsItemAllowed(item.m_dropPrefab.name)) return item;
        }
        return null;
    }

    private bool IsItemAllowed(string itemName)
    {
        return m_allowedOre.Contains(itemName);
    }

    private int GetQueueSize()
    {
        return m_queue.Count;
    }

    private float GetFuel()
    {
        return m_fuel;
    }

    private void SetAnimation(bool active)
    {
        m_animating = active;
    }
}
