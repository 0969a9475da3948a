using System;
using System.Collections.Generic;
using UnityEngine;

namespace TrophyPedestal
{
    // ====================================================================
    //  One per placed pedestal. Size, colour and trophy turn live in the
    //  ZDO, so every player sees the same hologram; each client builds its
    //  own copy of it.
    // ====================================================================

    internal class Pedestal : MonoBehaviour
    {
        // Persisted
        const string KeySize = "brilara_pedestal_size";
        /// <summary>
        /// These keys and RPC names must be the same on every client. Renaming a key loses values
        /// already stored.
        /// </summary>
        const string KeyColor = "brilara_pedestal_color";

        // RPCs (handled by the ZDO owner)
        const string RpcSize = "BrilaraPedestal_Size";
        const string RpcColor = "BrilaraPedestal_Color";

        // Turning the *trophy* (independent of the hologram). Whole steps.
        const string KeyTrophyTurn = "brilara_pedestal_trophyturn";
        const string RpcTrophyTurn = "BrilaraPedestal_TrophyTurn";

        /// <summary>
        /// Registry read by Ego.Count. Entries are added in Awake and removed in OnDestroy.
        /// </summary>
        internal static readonly List<Pedestal> All = new List<Pedestal>();
        /// <summary>
        /// NaN equals no angle, so the first ApplyTrophyTurn always poses the bone.
        /// </summary>
        float _shownTrophyAngle = float.NaN;

        // Size 0 = "fit to pedestal". The rest are fractions of the real creature.
        internal static readonly float[] Sizes =
            { 0f, 0.05f, 0.10f, 0.15f, 0.20f, 0.25f, 0.33f, 0.50f, 0.75f, 1f, 1.25f, 1.5f, 2f, 2.5f, 3f };

        // ---- components ----------------------------------------------------
        ZNetView _nview;
        Piece _piece;
        Hologram.Instance _holo;
        Transform _attach;            // the ItemStand's trophy-attach bone
        Quaternion _attachBase;       // the bone's pose relative to the pedestal, at rest

        // ---- sync cache ------------------------------------------------------
        string _shownItem;            // which trophy (if any) the hologram was built for
        int _shownColor = -1;
        /// <summary>
        /// -1 matches no revision, so the first check always rebuilds.
        /// </summary>
        int _shownRevision = -1;
        float _nextCheck;
        float _spin;
        bool _registered;
        // ---- accessors -------------------------------------------------------
        internal bool Valid
        {
            get { return _nview != null && _nview.IsValid(); }
        }

        internal string Item
        {
            get { return Valid ? _nview.GetZDO().GetString(ZDOVars.s_item, "") : ""; }
        }

        internal bool HasTrophy
        {
            get { return !string.IsNullOrEmpty(Item); }
        }

        internal int SizeIndex
        {
            // Out-of-range stored values read as the nearest valid size.
            get { return Valid ? Mathf.Clamp(_nview.GetZDO().GetInt(KeySize, 0), 0, Sizes.Length - 1) : 0; }
        }

        internal int ColorIndex
        {
            // Not clamped here. ColorFor and HoverExtra wrap it.
            get { return Valid ? _nview.GetZDO().GetInt(KeyColor, 0) : 0; }
        }

        internal long Creator
        {
            get { return _piece != null ? _piece.GetCreator() : 0L; }
        }

        // stored in steps (see TrophyTurnStep) so different clients agree exactly
        internal int TrophyTurn
        {
            get { return Valid ? _nview.GetZDO().GetInt(KeyTrophyTurn, 0) : 0; }
        }

        float TrophyAngle
        {
            // For example, with a 15° step, turn 5 gives 75° and turn -1 gives 345°.
            get { return Mathf.Repeat(TrophyTurn * Plugin.TrophyTurnStep.Value, 360f); }
        }

        // ---------------------------------------------------------------- life

        void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _piece = GetComponent<Piece>();

            // Remember the mount bone's rest pose relative to the pedestal, so the trophy can be turned from it.
            var stand = GetComponent<ItemStand>();
            _attach = stand != null ? stand.m_attachOther : null;
            if (_attach != null) _attachBase = Quaternion.Inverse(transform.rotation) * _attach.rotation;

            // Random start so neighbouring holograms don't spin in step.
            _spin = UnityEngine.Random.Range(0f, 360f);

            All.Add(this);
        }

        void Start()
        {
            TryRegister();
        }

        void TryRegister()
        {
            // The ZDO can still be missing at Start, so every Request call retries registration
            // before sending.
            if (_registered || _nview == null || _nview.GetZDO() == null) return;

            _nview.Register<int>(RpcSize, RPC_Size);
            _nview.Register(RpcColor, RPC_Color);
            _nview.Register<int>(RpcTrophyTurn, RPC_TrophyTurn);

            _registered = true;
        }

        void OnDestroy()
        {
            All.Remove(this);
            Hologram.Destroy(_holo);
        }

        // ---------------------------------------------------------------- client

        internal void RequestSize(int delta) { TryRegister(); _nview.InvokeRPC(RpcSize, delta); }
        internal void RequestColor() { TryRegister(); _nview.InvokeRPC(RpcColor); }
        internal void RequestTrophyTurn(int delta) { TryRegister(); _nview.InvokeRPC(RpcTrophyTurn, delta); }

        // ---------------------------------------------------------------- server

        void RPC_TrophyTurn(long sender, int delta)
        {
            // Any client may send the RPC, but only the ZDO owner writes, so the value has a
            // single writer.
            if (!_nview.IsOwner()) return;

            // A 15° step gives 24 steps. A step below 1° counts as 1°, which gives 360 steps.
            int steps = Mathf.Max(1, Mathf.RoundToInt(360f / Mathf.Max(1f, Plugin.TrophyTurnStep.Value)));
            // Wraps both ways: with 24 steps, 23 + 1 becomes 0 and 0 - 1 becomes 23.
            int next = ((TrophyTurn + delta) % steps + steps) % steps;

            _nview.GetZDO().Set(KeyTrophyTurn, next);
        }

        // ---- the TROPHY's turn (steps stored in the ZDO) -------------------

        // Pose the trophy's mount bone: its rest pose, yawed about the pedestal's own vertical axis.
        void ApplyTrophyTurn()
        {
            if (_attach == null) return;

            float angle = TrophyAngle;
            // The bone is touched only when the stored angle changes.
            if (angle == _shownTrophyAngle) return;
            _shownTrophyAngle = angle;

            _attach.rotation = transform.rotation * Quaternion.Euler(0f, angle, 0f) * _attachBase;
        }

        void RPC_Size(long sender, int delta)
        {
            if (!_nview.IsOwner()) return;
            // Clamps without wrapping: growing at the largest size leaves it there.
            _nview.GetZDO().Set(KeySize, Mathf.Clamp(SizeIndex + delta, 0, Sizes.Length - 1));
        }

        void RPC_Color(long sender)
        {
            if (!_nview.IsOwner()) return;
            // Cycles 0 through 9, then back to 0.
            _nview.GetZDO().Set(KeyColor, (ColorIndex + 1) % Hologram.ColorNames.Length);
        }

        // ---------------------------------------------------------------- update

        void Update()
        {
            // A headless instance has nothing to draw, so it builds no holograms.
            if (Plugin.Headless || !Valid) return;

            ApplyTrophyTurn();

            // cheap difference check - the hologram is only rebuilt if the trophy/colour/visuals actually changed
            if (Time.time >= _nextCheck)
            {
                _nextCheck = Time.time + 0.25f;
                string item = Item; int color = ColorIndex;
                // A change to VisualRevision forces every pedestal to rebuild, even with the same
                // trophy and colour.
                if (item != _shownItem || color != _shownColor || Plugin.VisualRevision != _shownRevision)
                    Rebuild(item, color);
            }

            // Null when there is no trophy, no creature for it, or the build failed.
            if (_holo?.Root == null) return;

            // The modulo keeps the angle small however long the game runs.
            _spin = (_spin + Plugin.SpinSpeed.Value * Time.deltaTime) % 360f;

            var t = _holo.Root.transform;
            t.localRotation = Quaternion.Euler(0f, _spin, 0f);
            t.localScale = Vector3.one * Scale();
            // Bobs ±0.04 m with a period of about 4.8 s (2π / 1.3).
            t.localPosition = new Vector3(0f, BaseY() + Mathf.Sin(Time.time * 1.3f) * 0.04f, 0f);
        }

        // Above the trophy (which sits at PedestalPiece.TrophyY on the attach bone).
        static float BaseY() { return PedestalPiece.TrophyY + Plugin.HoverHeight.Value; }

        void Rebuild(string item, int color)
        {
            // The state is recorded before building, so a failing build isn't retried every
            // quarter second.
            _shownItem = item; _shownColor = color; _shownRevision = Plugin.VisualRevision;
            Hologram.Destroy(_holo);
            _holo = null;

            var prefab = TrophyMap.Creature(item);
            if (prefab == null) return;

            try
            {
                // Hologram sits above the trophy slot (see PedestalPiece.TrophyY).
                _holo = Hologram.Build(prefab, transform, new Vector3(0f, BaseY(), 0f), color);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Couldn't make a hologram of " + prefab.name + ": " + e.Message);
            }
        }

        // Explicit size wins; otherwise squeeze the creature into the configured height.
        float Scale()
        {
            int i = SizeIndex;
            // Any index above 0 is a fixed fraction of the creature's real size.
            if (i > 0) return Sizes[i];

            if (_holo == null) return 1f;
            var ls = _holo.LifeSize;
            // width is handled by the cap too, so a wide boar doesn't stick out
            float size = Mathf.Max(ls.y, Mathf.Max(ls.x, ls.z) * 0.8f);

            // For example, a LifeSize of (1.2, 0.9, 2.0) gives max(0.9, 1.6) = 1.6, so FitSize 1.0
            // scales by 0.625. Anything under 1 cm stays at scale 1.
            return size > 0.01f ? Plugin.FitSize.Value / size : 1f;
        }

        // extra lines for the pedestal's hover text (see PedestalPiece)
        internal string HoverExtra()
        {
            if (!Valid) return "";

            string s = "";

            string item = Item;
            if (!string.IsNullOrEmpty(item))
            {
                var c = TrophyMap.Creature(item);
                var ch = c != null ? c.GetComponent<Character>() : null;
                s += ch != null ? "\nHologram: <color=#7fdcff>" + Localization.instance.Localize(ch.m_name) + "</color>"
                                : "\n<color=#ff8080>No creature found for this trophy</color>";
            }

            int i = SizeIndex;
            string shown;
            if (i == 0)
            {
                shown = $"Auto ({Plugin.FitSize.Value:0.#} m)";
            }
            else
            {
                shown = $"{Sizes[i] * 100f:0}% of real size";
                if (_holo != null) shown += $" ({_holo.LifeSize.y * Sizes[i]:0.#} m tall)";
            }

            s += $"\n[<color=yellow><b>{Key(Plugin.BiggerKey.Value)}</b></color>/<color=yellow><b>{Key(Plugin.SmallerKey.Value)}</b></color>] Size: {shown}";

            if (!string.IsNullOrEmpty(item))
                s += $"\n[<color=yellow><b>{Key(Plugin.TurnTrophyKey.Value)}</b></color>] Turn trophy ({TrophyAngle:0}°, hold Shift to turn back)";

            // Wrapped the same way ColorFor wraps it, so any stored value names a colour.
            s += $"\n[<color=yellow><b>{Key(Plugin.ColorKey.Value)}</b></color>] Color: {Hologram.ColorNames[((ColorIndex % Hologram.ColorNames.Length) + Hologram.ColorNames.Length) % Hologram.ColorNames.Length]}";

            return s;
        }

        static string Key(KeyCode k)
        {
            // These two keys are shown as symbols rather than enum names.
            if (k == KeyCode.Minus) return "-";
            if (k == KeyCode.Equals) return "+";
            return k.ToString();
        }
    }
}
