using System.Collections.Generic;
using UnityEngine;

namespace TrophyPedestal
{
    // ====================================================================
    //  Builds the hologram above a pedestal.
    //
    //  We instantiate the creature's actual prefab and then *remove what would
    //  make it a creature*: the MonoBehaviours (AI, animation events, zsync,
    //  audio...), colliders, rigidbodies, joints and lights. What's left is
    //  the character's own skinned meshes + bones, posed by its own Animator,
    //  rendered over the pedestal with a see-through tinted material.
    //
    //  That gives an exact, living replica for every creature without a
    //  single hand-made model.
    // ====================================================================

    internal static class Hologram
    {
        /// <summary>
        /// Root holds the replica and is rebuilt or destroyed as a whole. The light sits on its own
        /// object under the pedestal, so Destroy removes both. LifeSize is the bounds measured
        /// upright at local scale 1, and automatic sizing divides by it.
        /// </summary>
        internal sealed class Instance
        {
            public GameObject Root;
            public Vector3 LifeSize;
            public Light Light;
            public Color Color;
        }

        // Nine colours to pick from, plus index 0 for the configured default colour.
        internal static readonly string[] ColorNames =
            { "Default", "Blue", "Cyan", "Green", "Gold", "Orange", "Red", "Pink", "Purple", "White" };

        // Index 0 is never read: ColorFor hands out the configured colour for it.
        static readonly Color[] Palette =
        {
            Color.clear,   // Default
            new Color(0.25f, 0.50f, 1.00f), // Blue
            new Color(0.30f, 0.95f, 1.00f), // Cyan
            new Color(0.30f, 1.00f, 0.45f), // Green
            new Color(1.00f, 0.80f, 0.25f), // Gold
            new Color(1.00f, 0.50f, 0.15f), // Orange
            new Color(1.00f, 0.25f, 0.20f), // Red
            new Color(1.00f, 0.45f, 0.85f), // Pink
            new Color(0.70f, 0.40f, 1.00f), // Purple
            new Color(0.95f, 0.95f, 1.00f), // White
        };

        internal static Color ColorFor(int index)
        {
            var baseColor = Plugin.DefaultColor.Value;         // the base colour the config lets you pick
            // Wraps any int, negatives included, into the palette. For example, -1 becomes 9 and
            // 10 becomes 0.
            index = ((index % Palette.Length) + Palette.Length) % Palette.Length;
            if (index == 0) return baseColor;                  // the configured colour, untouched

            var c = Palette[index];
            c.a = baseColor.a;                                 // the base colour's opacity applies to every glow
            return c;
        }

        static Shader _shader;

        // One material per source material *and* per colour - the pedestals on screen
        // may not all want the same colour, so a single shared pair wouldn't do.
        static readonly Dictionary<long, Material> Mats = new Dictionary<long, Material>();
        /// <summary>
        /// Every material of one colour, so Pulse can retint them without walking renderers.
        /// </summary>
        static readonly Dictionary<int, List<Material>> MatsByColor = new Dictionary<int, List<Material>>();

        // Forget every cached hologram material.
        internal static void ClearMaterials()
        {
            Mats.Clear();
            MatsByColor.Clear();
        }

        // The source's texture stays; the colour comes from the palette.
        static Material HoloMaterial(Material src, int colorIndex)
        {
            // The source material's instance ID goes in the high bits and the colour index in the
            // low 16. For example, ID 5 with colour 3 gives (5 << 16) ^ 3 = 327683. A missing
            // source material counts as ID 0, so it gets one plain material per colour.
            long key = ((long)(src != null ? src.GetInstanceID() : 0) << 16) ^ (colorIndex & 0xFFFF);
            // A destroyed cached material compares equal to null, so a new one is made and
            // overwrites the entry.
            if (Mats.TryGetValue(key, out var m) && m != null) return m;

            if (_shader == null)
                _shader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Transparent");

            m = new Material(_shader)
            {
                color = ColorFor(colorIndex),
                renderQueue = 3100,   // after opaque + alpha-test, so the glow shows the same behind rock as in the open
            };
            // Only the main texture and its tiling and offset carry over.
            if (src != null && src.HasProperty("_MainTex") && src.mainTexture != null)
            {
                m.mainTexture = src.mainTexture;
                m.mainTextureScale = src.mainTextureScale;
                m.mainTextureOffset = src.mainTextureOffset;
            }

            Mats[key] = m;

            if (!MatsByColor.TryGetValue(colorIndex, out var list))
                MatsByColor[colorIndex] = list = new List<Material>();
            list.Add(m);

            return m;
        }

        // A slow, gentle pulse - the glow's opacity breathes, the hologram doesn't move.
        internal static void Pulse()
        {
            // k swings between 0.64 and 1.0 about every 2.6 s (2π / 2.4). The colour is re-read
            // from config each frame, so a changed default colour shows without a rebuild.
            float k = 0.82f + 0.18f * Mathf.Sin(Time.time * 2.4f);
            foreach (var kv in MatsByColor)
            {
                var c = ColorFor(kv.Key);
                c.a *= k;
                foreach (var m in kv.Value)
                    if (m != null) m.color = c;
            }
        }

        // ---------------------------------------------------------------- build

        internal static Instance Build(GameObject creature, Transform parent, Vector3 localPos, int colorIndex)
        {
            var root = new GameObject("BrilaraHologram");
            root.SetActive(false);                 // build inactive, then flip on: the Animator starts once, at the final rest pose
            root.transform.SetParent(parent, false);
            root.transform.localPosition = localPos;

            // creature root, lifted so its feet (origin) sit on the pedestal top
            var model = new GameObject("model");
            model.transform.SetParent(root.transform, false);

            // With worldPositionStays false, the clone keeps the prefab's local pose under the
            // model node.
            var copy = Object.Instantiate(creature, model.transform, false);
            copy.name = creature.name;

            Strip(copy);
            // Gear is attached before the material pass below, so its renderers get hologram
            // materials too.
            if (Plugin.ShowGear.Value) AddGear(creature, copy);

            // skinned meshes + particles + trails are renderers; parenting isn't enough
            foreach (var r in copy.GetComponentsInChildren<Renderer>(true))
            {
                if (IsEffect(r)) continue;   // effect renderers keep their own materials

                var src = r.sharedMaterials;
                var dst = new Material[src.Length];
                for (int i = 0; i < src.Length; i++)
                    dst[i] = HoloMaterial(src[i], colorIndex);
                r.sharedMaterials = dst;

                // a hologram shouldn't throw shadows or be light-probed by the terrain it floats over
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;

                // Skinned bounds are recomputed each frame, so the scaled, animated replica isn't
                // culled by stale bounds.
                if (r is SkinnedMeshRenderer smr) smr.updateWhenOffscreen = true;
            }

            foreach (var an in copy.GetComponentsInChildren<Animator>(true))
            {
                an.applyRootMotion = false;        // would walk the replica off the pedestal
                // Animation events would look for the receivers that Strip removed.
                an.fireEvents = false;
                an.cullingMode = AnimatorCullingMode.AlwaysAnimate;

                // Speed 0 holds the replica in its starting pose.
                if (!Plugin.Animate.Value) an.speed = 0f;
            }

            // Centre the replica in X/Z and stand it on the pedestal.
            root.transform.rotation = Quaternion.identity;
            root.transform.localScale = Vector3.one;
            // The object is activated before measuring, because the loop below sees only active
            // renderers. The measurement is taken unrotated, so LifeSize is the creature's own
            // size.
            root.SetActive(true);
            bool found = false;
            Bounds b = default;
            foreach (var r in copy.GetComponentsInChildren<Renderer>())
            {
                if (IsEffect(r) || !r.enabled) continue;
                if (!found) { b = r.bounds; found = true; }
                else b.Encapsulate(r.bounds);
            }

            var rootPos = root.transform.position;
            // With no visible renderer, a 1 m cube resting on the root is used instead: nothing
            // shifts and LifeSize is 1×1×1.
            if (!found) b = new Bounds(rootPos + Vector3.up * 0.5f, Vector3.one);

            // Moves the bounds centre over the root in X/Z and the bounds bottom to the root's
            // height. For example, a centre 0.3 m to the right and a bottom 0.1 m low shift the
            // model by (-0.3, +0.1, 0).
            model.transform.position -= new Vector3(b.center.x - rootPos.x, b.min.y - rootPos.y, b.center.z - rootPos.z);
            // The world-identity rotation was only needed for measuring. Update sets the spin from
            // here on.
            root.transform.localRotation = Quaternion.identity;

            var inst = new Instance { Root = root, LifeSize = b.size, Color = ColorFor(colorIndex) };

            if (Plugin.Glow.Value)
            {
                var go = new GameObject("BrilaraHologramGlow");
                go.transform.SetParent(parent, false);
                // The light is a sibling of Root, not its child, so it neither spins nor scales
                // with the hologram.
                go.transform.localPosition = localPos + Vector3.up * 0.3f;

                var l = go.AddComponent<Light>();
                l.type = LightType.Point;
                // The light always uses full alpha, whatever opacity the glow has.
                l.color = new Color(inst.Color.r, inst.Color.g, inst.Color.b, 1f);
                l.intensity = 1.3f;
                l.range = 4f;
                l.shadows = LightShadows.None;
                inst.Light = l;
            }

            return inst;
        }

        internal static void Destroy(Instance inst)
        {
            if (inst == null) return;
            if (inst.Root != null) Object.Destroy(inst.Root);
            if (inst.Light != null) Object.Destroy(inst.Light.gameObject);
        }

        static bool IsEffect(Renderer r)
        {
            return r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer;
        }

        // Remove the brain, leave the body. Loops so that removing one MonoBehaviour
        // can't reveal another that depends on it.
        static void Strip(GameObject go)
        {
            // Destroying a component that another one requires fails, so some components survive a
            // pass. Reverse order removes later ones first, and repeated passes (at most 4) pick
            // up the rest.
            for (int pass = 0; pass < 4; pass++)
            {
                var all = go.GetComponentsInChildren<MonoBehaviour>(true);
                if (all.Length == 0) break;
                for (int i = all.Length - 1; i >= 0; i--)
                    if (all[i] != null) Object.DestroyImmediate(all[i]);
            }

            // Joints go before rigidbodies because a Joint requires a Rigidbody.
            foreach (var j in go.GetComponentsInChildren<Joint>(true)) Object.DestroyImmediate(j);
            foreach (var rb in go.GetComponentsInChildren<Rigidbody>(true)) Object.DestroyImmediate(rb);
            foreach (var c in go.GetComponentsInChildren<Collider>(true)) Object.DestroyImmediate(c);
            foreach (var s in go.GetComponentsInChildren<AudioSource>(true)) Object.DestroyImmediate(s);
            foreach (var l in go.GetComponentsInChildren<Light>(true)) Object.DestroyImmediate(l);
        }

        // Creatures hold their weapon/shield on the VisEquipment hand bones.
        // Clone the hand-held items they spawn with onto the same bones of the copy.
        static void AddGear(GameObject creature, GameObject copy)
        {
            var humanoid = creature.GetComponent<Humanoid>();
            var vis = creature.GetComponent<VisEquipment>();
            // Gear is shown only for creatures that have both a Humanoid and a VisEquipment.
            if (humanoid == null || vis == null) return;

            var items = new List<GameObject>();
            if (humanoid.m_defaultItems != null)
                items.AddRange(humanoid.m_defaultItems);
            if (humanoid.m_randomWeapon != null && humanoid.m_randomWeapon.Length > 0)
                items.Add(humanoid.m_randomWeapon[0]);
            if (humanoid.m_randomShield != null && humanoid.m_randomShield.Length > 0)
                items.Add(humanoid.m_randomShield[0]);
            if (humanoid.m_randomSets != null && humanoid.m_randomSets.Length > 0 &&
                humanoid.m_randomSets[0].m_items != null)
                items.AddRange(humanoid.m_randomSets[0].m_items);

            Transform rh = Mirror(vis.m_rightHand, creature.transform, copy.transform);
            Transform lh = Mirror(vis.m_leftHand, creature.transform, copy.transform);

            // The first weapon goes to the right hand. A second weapon, bow, shield or left-handed
            // two-hander takes the left hand if it is still free. Everything else is skipped.
            bool routedWeapon = false, routedShield = false;
            foreach (var prefab in items)
            {
                var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop == null) continue;

                Transform hand = null;
                switch (drop.m_itemData.m_shared.m_itemType)
                {
                    case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                    case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                    case ItemDrop.ItemData.ItemType.Torch:
                        if (!routedWeapon) { hand = rh; routedWeapon = true; }
                        else if (!routedShield) { hand = lh; routedShield = true; }
                        break;
                    case ItemDrop.ItemData.ItemType.Bow:
                    case ItemDrop.ItemData.ItemType.Shield:
                    case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                        if (!routedShield) { hand = lh; routedShield = true; }
                        break;
                }
                if (hand == null) continue;

                // the item's "attach" child is the model that is held in the hand
                var src = prefab.transform.Find("attach");
                if (src == null) continue;

                var g = Object.Instantiate(src.gameObject, hand, false);
                // Sits exactly at the bone's origin, the same way it is held in the game.
                g.transform.localPosition = Vector3.zero;
                g.transform.localRotation = Quaternion.identity;
                Strip(g);
            }
        }

        // Route a transform down the attach-bone path so it lands on the same bone
        // of the copy. If any bone name is missing the mapping changes the meaning
        // of the whole path, so fail instead of gluing gear to the wrong part.
        static Transform Mirror(Transform t, Transform srcRoot, Transform dstRoot)
        {
            // A creature without this hand bone gets nothing in that hand.
            if (t == null) return null;

            var names = new List<string>();
            // Collects bone names up to, but not including, the source root. For example, Hand_R,
            // Spine, Armature becomes "Armature/Spine/Hand_R" after the reverse.
            for (var n = t; n != null && n != srcRoot; n = n.parent) names.Add(n.name);
            names.Reverse();

            // A bone that is the root itself maps to the copy's root. Find returns null when the
            // path doesn't exist in the copy.
            return names.Count == 0 ? dstRoot : dstRoot.Find(string.Join("/", names.ToArray()));
        }
    }
}
