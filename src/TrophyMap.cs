using System.Collections.Generic;
using UnityEngine;

namespace TrophyPedestal
{
    // ====================================================================
    //  Trophy item name -> the creature that drops it, read from the
    //  CharacterDrop of every prefab in ZNetScene.
    // ====================================================================

    internal static class TrophyMap
    {
        static ZNetScene _scene;
        static readonly Dictionary<string, GameObject> Creatures = new Dictionary<string, GameObject>();

        // Null for an empty name, an item no creature drops, and an item that isn't a trophy.
        internal static GameObject Creature(string item)
        {
            if (string.IsNullOrEmpty(item) || ZNetScene.instance == null) return null;

            // Built once for each ZNetScene.
            if (_scene != ZNetScene.instance)
            {
                _scene = ZNetScene.instance;
                Creatures.Clear();
                foreach (var prefab in _scene.m_prefabs)
                {
                    var drops = prefab != null ? prefab.GetComponent<CharacterDrop>() : null;
                    if (drops == null) continue;
                    foreach (var d in drops.m_drops)
                    {
                        var drop = d.m_prefab != null ? d.m_prefab.GetComponent<ItemDrop>() : null;
                        if (drop != null && drop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy && !Creatures.ContainsKey(d.m_prefab.name))
                            Creatures[d.m_prefab.name] = prefab;
                    }
                }
            }

            return Creatures.TryGetValue(item, out var creature) ? creature : null;
        }
    }
}
