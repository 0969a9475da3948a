// Stand-in for the game (Valheim): the types the plug-in touches, single player, where the
// local peer owns every networked object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    // The same number on every machine and run, unlike string.GetHashCode.
    public static int GetStableHashCode(this string s)
    {
        unchecked
        {
            int h = 5381;
            foreach (char c in s) h = (h * 33) ^ c;
            return h;
        }
    }
}

public static class ZDOVars
{
    public static readonly int s_item = "item".GetStableHashCode();
}

public class ZDO
{
    readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
    readonly Dictionary<int, string> _strings = new Dictionary<int, string>();

    public int GetInt(string name, int defaultValue) => _ints.TryGetValue(name.GetStableHashCode(), out var v) ? v : defaultValue;
    public void Set(string name, int value) => _ints[name.GetStableHashCode()] = value;
    public string GetString(int hash, string defaultValue) => _strings.TryGetValue(hash, out var v) ? v : defaultValue;
    public void Set(int hash, string value) => _strings[hash] = value;
}

public class ZNetView : MonoBehaviour
{
    ZDO m_zdo;
    readonly Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    // A prefab's view never wakes, so it has no ZDO; a placed object gets its own.
    void Awake() { m_zdo = new ZDO(); }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    // Single player: the local peer owns every ZDO.
    public bool IsOwner() => IsValid();

    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;

    // Delivered to the owner's handler, the local peer's here, sent by the local player.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method.GetStableHashCode(), out var f))
            f.DynamicInvoke(new object[] { Player.m_localPlayer.GetPlayerID() }.Concat(parameters).ToArray());
    }
}

public class Piece : MonoBehaviour
{
    public string m_name = "", m_description = "";
    long m_creator;
    public void SetCreator(long uid) => m_creator = uid;
    public long GetCreator() => m_creator;
}

public class PieceTable : ScriptableObject
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public Sprite GetIcon() => m_shared.m_icons.FirstOrDefault();

        public enum ItemType { Material, OneHandedWeapon, Bow, Shield, Trophy, TwoHandedWeapon, Torch, Tool, TwoHandedWeaponLeft }

        public class SharedData
        {
            public ItemType m_itemType;
            public Sprite[] m_icons = new Sprite[0];
            public PieceTable m_buildPieces;
        }
    }
}

public class ItemStand : MonoBehaviour
{
    public string m_name = "";
    public Transform m_attachOther;

    ZDO Zdo => GetComponent<ZNetView>().GetZDO();
    string Item => Zdo.GetString(ZDOVars.s_item, "");

    // Stores the item's prefab name; the stand takes anything.
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (Item != "") return false;
        Zdo.Set(ZDOVars.s_item, item.m_dropPrefab.name);
        return true;
    }

    // Takes the item off.
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (Item == "") return false;
        Zdo.Set(ZDOVars.s_item, "");
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name) + (Item == "" ? "\n[E] Hang an item" : "\n[E] Take " + Item);
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();
    public class Drop { public GameObject m_prefab; }
}

public class VisEquipment : MonoBehaviour
{
    public Transform m_leftHand, m_rightHand;
}

public class Skills
{
    public enum SkillType { Swords }
}

public struct DamageTypes
{
    public float m_damage;
    public void Modify(float multiplier) { m_damage *= multiplier; }
}

public class HitData
{
    public DamageTypes m_damage;
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "", m_category = "", m_startMessage = "";
    public MessageHud.MessageType m_startMessageType;
    public float m_ttl, m_time;
    public Sprite m_icon;

    public int NameHash() => name.GetStableHashCode();
    public StatusEffect Clone() => (StatusEffect)Copy();
    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifyStaminaRegen(ref float staminaRegen) { }
    public virtual string GetTooltipString() => "";
}

public class SEMan
{
    readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(se => se.NameHash() == nameHash);

    // A copy of the template, unless one of that name is already there.
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime)
    {
        // resetTime is ignored here: an effect already present keeps its time and null is
        // returned, whereas the game resets that effect's time when resetTime is true.
        if (GetStatusEffect(statusEffect.NameHash()) != null) return null;
        var se = statusEffect.Clone();
        se.m_time = 0f;
        m_statusEffects.Add(se);
        if (se.m_startMessage != "") MessageHud.instance.ShowMessage(se.m_startMessageType, se.m_startMessage);
        return se;
    }

    public void Update(float dt)
    {
        foreach (var se in m_statusEffects.ToArray())
            if ((se.m_time += dt) > se.m_ttl && se.m_ttl > 0f) m_statusEffects.Remove(se);
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (var se in m_statusEffects) se.ModifyAttack(skill, ref hitData);
    }

    public void ModifyStaminaRegen(ref float staminaRegen)
    {
        foreach (var se in m_statusEffects) se.ModifyStaminaRegen(ref staminaRegen);
    }
}

public class Character : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 25f;
    readonly SEMan m_seman = new SEMan();

    public SEMan GetSEMan() => m_seman;
    public bool IsDead() => m_health <= 0f;
    protected void Update() => m_seman.Update(Time.deltaTime);
}

public class Humanoid : Character
{
    public GameObject[] m_defaultItems, m_randomWeapon, m_randomShield;
    public ItemSet[] m_randomSets;
    public class ItemSet { public GameObject[] m_items; }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public long m_playerID;
    public GameObject m_hovering;
    public long GetPlayerID() => m_playerID;
    public GameObject GetHoverObject() => m_hovering;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    void Awake() { instance = this; }
    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        instance = this;
        foreach (var p in m_prefabs) m_namedPrefabs[p.name.GetStableHashCode()] = p;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out var p) ? p : null;
}

public class Localization
{
    public static readonly Localization instance = new Localization();
    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    // "$enemy_boar" becomes its word; an unknown token stays as it is.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var w) ? w : m.Value);
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;
    public enum MessageType { TopLeft }
    void Awake() { instance = this; }
    /// <summary>
    /// Prints to the console in this stub; the game shows the text on the HUD.
    /// </summary>
    public void ShowMessage(MessageType type, string text) => Console.WriteLine($"[{type}] {text}");
}
