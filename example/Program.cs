// The start: the host's part only. The loader stand-in loads the plug-in, the world starts, and the
// commands typed on stdin run one a line (see README.md). Started with -nographics it is headless.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

Host.Start();
Console.WriteLine("ready: build PIECE X Z [CREATOR] | hang N ITEM | take N | hover N | key KEY [shift] | move X Z | wait SECONDS | set SECTION KEY VALUE | show");
// Reads until standard input ends, when ReadLine gives null; every reply already ends in a
// newline, so Write is used rather than WriteLine.
for (string line; (line = Console.ReadLine()) != null;) Console.Write(Host.Run(line));

public static class Host
{
    /// <summary>
    /// Every piece built, in order; the N in a command is an index into this list. Entries are
    /// never removed, so indexes stay fixed and Show skips pieces that have been destroyed, which
    /// compare equal to null.
    /// </summary>
    public static readonly List<GameObject> Pieces = new List<GameObject>();

    public static void Start()
    {
        // Invariant culture makes float.Parse read "1.5" and the reply formats write a dot on
        // every machine; under a comma-decimal locale the numbers typed would be rejected or
        // misread.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Chainloader.Start(Path.Combine(AppContext.BaseDirectory, "TrophyPedestal.dll"));
        World.Start();
    }

    /// <summary>
    /// A bad index throws FormatException and one out of range throws ArgumentOutOfRangeException,
    /// an ArgumentException; Run turns both into an error reply.
    /// </summary>
    static ItemStand Stand(string n) => Pieces[int.Parse(n)].GetComponent<ItemStand>();

    public static string Run(string line)
    {
        // Runs of spaces count as one; a blank line gives no words, so the switch sees null and
        // the reply is empty.
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var player = Player.m_localPlayer;
        try
        {
            switch (a.FirstOrDefault())
            {
                case null: return "";
                case "build":
                    // Only pieces in the Hammer's build table can be built, found by exact,
                    // case-sensitive prefab name.
                    var pieces = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces;
                    var prefab = pieces.Find(p => p.name == a[1]);
                    if (prefab == null) return $"no {a[1]} in the hammer's build table\n";
                    var go = UnityEngine.Object.Instantiate(prefab);
                    go.transform.position = new Vector3(float.Parse(a[2]), 0f, float.Parse(a[3]));
                    // An optional fifth word is the creator's player ID, so a fifth word 7 makes
                    // player 7 the creator; without it the local player is the creator.
                    go.GetComponent<Piece>().SetCreator(a.Length > 4 ? long.Parse(a[4]) : player.GetPlayerID());
                    Pieces.Add(go);
                    // One frame runs so the new piece's behaviours get Start and one Update before
                    // the reply.
                    Time.Frame();
                    // The reply gives the index later commands use: the first piece built is 0.
                    return $"built {Pieces.Count - 1} {a[1]}\n";
                case "hang":
                    var item = ObjectDB.instance.GetItemPrefab(a[2]);
                    if (item == null) return $"no item {a[2]}\n";
                    // A false from UseItem is reported as the stand being full.
                    return Stand(a[1]).UseItem(player, item.GetComponent<ItemDrop>().m_itemData) ? $"hung {a[2]}\n" : "the stand holds an item already\n";
                case "take":
                    return Stand(a[1]).Interact(player, false, false) ? "taken\n" : "nothing to take\n";
                case "hover":
                    // Sets the player's hovered object so the plug-in's Update finds this piece on
                    // the next frame, then prints the stand's hover text as it is now.
                    player.m_hovering = Pieces[int.Parse(a[1])];
                    return Stand(a[1]).GetHoverText() + "\n";
                case "key":
                    // Key names match the KeyCode enum without regard to case; an unknown name
                    // throws ArgumentException.
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                    if (a.Length > 2 && a[2] == "shift") Input.Press(key, KeyCode.LeftShift); else Input.Press(key);
                    // The press lasts only this frame, since the frame runner clears held keys at
                    // its end.
                    Time.Frame();
                    return $"pressed {string.Join(" ", a.Skip(1))}\n";
                case "move":
                    player.transform.position = new Vector3(float.Parse(a[1]), 0f, float.Parse(a[2]));
                    return "moved\n";
                case "wait":
                    // Frames run at a fixed thirtieth of a second, so "wait 2" runs 60 frames; the
                    // reply shows the clock after them.
                    Time.Run(float.Parse(a[1]));
                    return $"time {Time.time:0.00}\n";
                case "set":
                    // Sets an entry of the first loaded plug-in, found by section and key, from
                    // its text form.
                    Chainloader.Plugins[0].Config[a[1], a[2]].SetSerializedValue(a[3]);
                    return $"{a[1]}.{a[2]} = {a[3]}\n";
                case "show":
                    return Show();
                default:
                    return $"unknown command {a[0]}\n";
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is KeyNotFoundException)
        {
            // Only parse, argument, index and missing-key errors become an error reply; any other
            // exception, such as one from a missing player or a piece without an ItemStand, leaves
            // Run and ends the program.
            return $"error: {e.Message}\n";
        }
    }

    /// <summary>
    /// Heading of a rotation in degrees, 0 to 360: the forward axis is rotated and its angle in the
    /// ground plane measured from +Z towards +X. A quarter turn about Y sends forward to (1,0,0),
    /// and atan2(1,0) gives 90; a turn of -90 gives -90, which adding 360 before the modulo makes
    /// 270.
    /// </summary>
    public static float Yaw(Quaternion q)
    {
        var f = q * new Vector3(0f, 0f, 1f);
        return (float)((Math.Atan2(f.x, f.z) * 180.0 / Math.PI + 360.0) % 360.0);
    }

    static string Rgba(Color c) => $"{c.r:0.00},{c.g:0.00},{c.b:0.00},{c.a:0.00}";

    /// <summary>
    /// Builds the report: one line per surviving piece with its creator, the item name stored in
    /// its ZDO and its mount's heading, then its hologram details, then the player's position,
    /// effects and their pull on a probe hit and on stamina regen.
    /// </summary>
    static string Show()
    {
        var s = "";
        for (int i = 0; i < Pieces.Count; i++)
        {
            var go = Pieces[i];
            if (go == null) continue;
            var stand = go.GetComponent<ItemStand>();
            string item = go.GetComponent<ZNetView>().GetZDO().GetString(ZDOVars.s_item, "");
            s += $"{i} {go.name} creator {go.GetComponent<Piece>().GetCreator()} item {(item == "" ? "-" : item)} mount {Yaw(stand.m_attachOther.rotation):0}\n";

            // The hologram is found as a direct child by name; without one the piece reports
            // "hologram none" and its other details are skipped.
            var root = go.transform.Find("BrilaraHologram");
            if (root == null) { s += "  hologram none\n"; continue; }
            // GetComponentsInChildren lists the object's own Transform first, so index 1 is the
            // first child of "model", the object reported as the copy.
            var copy = root.Find("model").gameObject.GetComponentsInChildren<Transform>(true)[1].gameObject;
            var renderers = copy.GetComponentsInChildren<Renderer>(true);
            // Counts, in the copy and below and inactive ones included, the components of the
            // kinds listed that are still present.
            int left = copy.GetComponentsInChildren<Component>(true).Count(c => c is MonoBehaviour || c is Collider || c is Rigidbody || c is Joint || c is AudioSource || c is Light);
            var animator = copy.GetComponentsInChildren<Animator>(true).FirstOrDefault();
            var gear = copy.GetComponentsInChildren<Transform>(true).Where(t => t.name == "attach(Clone)").Select(t => t.parent.name);
            var glow = go.transform.Find("BrilaraHologramGlow");
            // Scale shows only the x axis, and the colour is that of the first renderer's first
            // material; a copy without renderers throws IndexOutOfRangeException here, which Run
            // reports as an error.
            s += $"  hologram {copy.name} scale {root.localScale.x:0.000} height {root.localPosition.y:0.00} yaw {Yaw(root.localRotation):0}"
               + $" renderers {renderers.Length} left {left} color {Rgba(renderers[0].sharedMaterials[0].color)}"
               + $" animator {(animator != null ? animator.speed.ToString("0.0") : "-")} gear {string.Join(",", gear.DefaultIfEmpty("-"))}"
               + $" glow {(glow != null ? Rgba(glow.GetComponent<Light>().color) : "none")}\n";
        }

        var player = Player.m_localPlayer;
        var sem = player.GetSEMan();
        s += $"player at {player.transform.position.x:0.#},{player.transform.position.z:0.#}\n";
        foreach (var se in sem.GetStatusEffects())
            s += $"  effect {se.m_name} ttl {se.m_ttl:0.#} time {se.m_time:0.0} tooltip {se.GetTooltipString().Replace("\n", " | ")}\n";
        // A probe: a 100-point hit and a regen of 10 pass through every current effect's
        // modifiers, so the printed pairs show their combined effect; with no effect that changes
        // them it reads 100 -> 100 and 10 -> 10.
        var hit = new HitData();
        hit.m_damage.m_damage = 100f;
        sem.ModifyAttack(Skills.SkillType.Swords, ref hit);
        float regen = 10f;
        sem.ModifyStaminaRegen(ref regen);
        return s + $"  hit 100 -> {hit.m_damage.m_damage:0.#}, stamina regen 10 -> {regen:0.#}\n";
    }
}
