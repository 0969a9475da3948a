using HarmonyLib;
using UnityEngine;

namespace TrophyPedestal
{
    // ====================================================================
    //  The buildable pedestal: a copy of the game's plain item stand with
    //  a Pedestal on it, in the hammer's build table, and the pedestal's
    //  lines in the stand's hover text.
    // ====================================================================

    [HarmonyPatch]
    internal static class PedestalPiece
    {
        internal const string Name = "BrilaraPedestal";

        // The trophy's attach point, above the pedestal's origin.
        internal const float TrophyY = 0.25f;

        // Once per scene, when ZNetScene wakes.
        [HarmonyPatch(typeof(ZNetScene), "Awake"), HarmonyPostfix]
        static void AddPiece(ZNetScene __instance)
        {
            var stand = __instance.GetPrefab("itemstandh");
            var hammer = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("Hammer") : null;
            if (stand == null || hammer == null) return;

            // Made under an inactive holder, like every prefab, so nothing on it wakes.
            var holder = new GameObject("BrilaraPrefabs");
            holder.SetActive(false);
            var go = Object.Instantiate(stand, holder.transform, false);
            go.name = Name;
            go.GetComponent<ItemStand>().m_attachOther.localPosition = new Vector3(0f, TrophyY, 0f);
            go.AddComponent<Pedestal>();

            var piece = go.GetComponent<Piece>();
            piece.m_name = "Trophy pedestal";
            piece.m_description = "Shows a hologram of the creature whose trophy stands on it.";

            __instance.m_prefabs.Add(go);
            __instance.m_namedPrefabs[Name.GetStableHashCode()] = go;
            hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.Add(go);
        }

        [HarmonyPatch(typeof(ItemStand), nameof(ItemStand.GetHoverText)), HarmonyPostfix]
        static void HoverText(ItemStand __instance, ref string __result)
        {
            var ped = __instance.GetComponent<Pedestal>();
            if (ped != null) __result += ped.HoverExtra();
        }
    }
}
