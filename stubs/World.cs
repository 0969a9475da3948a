// Stand-in for the game's world: a tiny one, with a beast, a humanoid, their drops, the hammer and
// its plain item stand, and the local player. Prefabs sit under an inactive holder, as assets do.
using UnityEngine;

/// <summary>
/// Builds a small test world in one call: prefabs sit under an inactive holder, each item prefab
/// gets a type, a placeholder icon and itself as drop prefab, creatures get renderers with set
/// bounds and drop lists, and the humanoid gets default gear and two hand transforms. ObjectDB and
/// ZNetScene are each filled while their GameObject is inactive and only then activated, so they
/// wake with their lists already in place; Start must run before either is used.
/// </summary>
public static class World
{
    static GameObject _prefabs;

    static GameObject Prefab(string name, params System.Type[] components)
    {
        var go = Child(_prefabs, name, Vector3.zero);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    static T Model<T>(GameObject go, Vector3 center, Vector3 size) where T : Renderer
    {
        var r = go.AddComponent<T>();
        r.localBounds = new Bounds(center, size);
        r.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { mainTexture = new Texture() } };
        return r;
    }

    static GameObject Item(string name, ItemDrop.ItemData.ItemType type)
    {
        var go = Prefab(name, typeof(ItemDrop));
        var data = go.GetComponent<ItemDrop>().m_itemData;
        data.m_shared.m_itemType = type;
        data.m_shared.m_icons = new[] { new Sprite() };   // blank placeholder art
        data.m_dropPrefab = go;
        return go;
    }

    static void Drops(GameObject creature, params GameObject[] items)
    {
        var drop = creature.AddComponent<CharacterDrop>();
        foreach (var item in items) drop.m_drops.Add(new CharacterDrop.Drop { m_prefab = item });
    }

    // Builds the world, then wakes ObjectDB and ZNetScene with it and places the local player (id 1) at the origin.
    public static void Start()
    {
        _prefabs = new GameObject("_Prefabs");
        _prefabs.SetActive(false);
        var loc = Localization.instance.m_translations;
        loc["enemy_boar"] = "Boar"; loc["enemy_skeleton"] = "Skeleton"; loc["piece_itemstand"] = "Item stand";

        var trophyBoar = Item("TrophyBoar", ItemDrop.ItemData.ItemType.Trophy);
        var meat = Item("RawMeat", ItemDrop.ItemData.ItemType.Material);
        var trophySkeleton = Item("TrophySkeleton", ItemDrop.ItemData.ItemType.Trophy);
        var eikthyr = Item("TrophyEikthyr", ItemDrop.ItemData.ItemType.Trophy);
        var sword = Item("SwordBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon);
        Model<Renderer>(Child(sword, "attach", Vector3.zero), new Vector3(0f, 0.4f, 0f), new Vector3(0.1f, 0.9f, 0.05f));
        var shield = Item("ShieldWood", ItemDrop.ItemData.ItemType.Shield);
        Model<Renderer>(Child(shield, "attach", Vector3.zero), Vector3.zero, new Vector3(0.6f, 0.6f, 0.1f));

        var stand = Prefab("itemstandh", typeof(ZNetView), typeof(Piece), typeof(ItemStand), typeof(Collider));
        stand.GetComponent<ItemStand>().m_name = "$piece_itemstand";
        stand.GetComponent<ItemStand>().m_attachOther = Child(stand, "attach", new Vector3(0f, 0.2f, 0f)).transform;
        Model<Renderer>(stand, new Vector3(0f, 0.1f, 0f), new Vector3(0.5f, 0.2f, 0.5f));

        var hammer = Item("Hammer", ItemDrop.ItemData.ItemType.Tool);
        var table = ScriptableObject.CreateInstance<PieceTable>();
        table.m_pieces.Add(stand);
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;

        var boar = Prefab("Boar", typeof(Animator), typeof(Collider), typeof(Rigidbody), typeof(AudioSource), typeof(Light));
        boar.AddComponent<Character>().m_name = "$enemy_boar";
        Model<SkinnedMeshRenderer>(Child(boar, "Visual", Vector3.zero), new Vector3(0f, 0.45f, 0.1f), new Vector3(0.8f, 0.9f, 1.6f));
        Drops(boar, trophyBoar, meat);

        var skeleton = Prefab("Skeleton", typeof(Animator), typeof(Collider), typeof(Rigidbody));
        var humanoid = skeleton.AddComponent<Humanoid>();
        humanoid.m_name = "$enemy_skeleton";
        humanoid.m_defaultItems = new[] { sword, shield };
        var visual = Child(skeleton, "Visual", Vector3.zero);
        Model<SkinnedMeshRenderer>(visual, new Vector3(0f, 0.9f, 0f), new Vector3(0.6f, 1.8f, 0.4f));
        var armature = Child(visual, "Armature", new Vector3(0f, 1f, 0f));
        var vis = skeleton.AddComponent<VisEquipment>();
        vis.m_rightHand = Child(armature, "Hand_R", new Vector3(0.35f, 0f, 0.1f)).transform;
        vis.m_leftHand = Child(armature, "Hand_L", new Vector3(-0.35f, 0f, 0.1f)).transform;
        Drops(skeleton, trophySkeleton);

        var db = new GameObject("_ObjectDB");
        db.SetActive(false);
        db.AddComponent<ObjectDB>().m_items.AddRange(new[] { trophyBoar, meat, trophySkeleton, eikthyr, sword, shield, hammer });
        db.SetActive(true);

        var scene = new GameObject("_NetScene");
        scene.SetActive(false);
        scene.AddComponent<ZNetScene>().m_prefabs.AddRange(new[] { boar, skeleton, stand, trophyBoar, meat, trophySkeleton, eikthyr, sword, shield, hammer });
        scene.SetActive(true);

        new GameObject("_MessageHud").AddComponent<MessageHud>();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer.m_playerID = 1L;
    }
}
