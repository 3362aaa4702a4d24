/*
 * Two Harmony postfixes on VisEquipment keep WeaponElementVisual components on a player's
 * right-hand sword model. After AttachItem puts an item on the right hand, the item's prefab is
 * looked up by hash and checked for the Swords skill. RemoveOtherEffects is called with the new
 * object when it is a sword, and that object then gets the component and Initialize. After
 * SetRightHandEquipped with a non-sword hash, including 0 for nothing equipped, RemoveOtherEffects
 * is called with null.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace Sydabex.Valheim.OdinRedPowerMod
{
    /// <summary>
    /// Oyuncunun sağ eline takılan kılıç nesnelerine görsel element efekti ekler.
    /// Sağ ele kılıç dışında bir eşya takıldığında diğer efektler kaldırılır.
    /// </summary>
    [HarmonyPatch(typeof(VisEquipment), "AttachItem",
        new[] { typeof(int), typeof(int), typeof(Transform), typeof(bool), typeof(bool), typeof(int) })]
    internal static class VisEquipment_AttachItem_WeaponEffect_Patch
    {
        // m_rightHand is read by reflection and looked up once when the class is initialized; if
        // the lookup fails, every AttachItem call returns early.
        private static readonly FieldInfo RightHandField = AccessTools.Field(typeof(VisEquipment), "m_rightHand");

        [HarmonyPostfix]
        private static void Postfix(VisEquipment __instance, GameObject __result, object[] __args)
        {
            // Arguments are read by position: the item hash at 0, the target transform at 2, and the
            // back-attach flag at 4.
            if (__instance == null || __args == null || __args.Length < 5 ||
                !(__args[0] is int) || !(__args[2] is Transform))
            {
                return;
            }

            Transform rightHand = RightHandField == null ? null : RightHandField.GetValue(__instance) as Transform;
            Transform target = (Transform)__args[2];
            bool backAttach = __args[4] is bool && (bool)__args[4];
            // Only right-hand attachments that are not back attachments are handled.
            if (rightHand == null || target != rightHand || backAttach)
            {
                return;
            }

            // GetComponentInParent also matches a Player on the same object, and filters out
            // equipment that no player owns.
            Player player = __instance.GetComponentInParent<Player>();
            if (player == null)
            {
                return;
            }

            GameObject prefab = ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab((int)__args[0]);
            ItemDrop itemDrop = prefab == null ? null : prefab.GetComponent<ItemDrop>();
            bool swordItem = itemDrop != null && itemDrop.m_itemData != null &&
                             itemDrop.m_itemData.m_shared != null &&
                             itemDrop.m_itemData.m_shared.m_skillType == Skills.SkillType.Swords;

            // Called before the sword check so that switching to a non-sword also clears effects;
            // for a sword, the freshly attached object is passed in.
            WeaponElementVisual.RemoveOtherEffects(player, swordItem ? __result : null);
            if (!swordItem || __result == null)
            {
                return;
            }

            // Reuses an existing component if the object already has one, so reattaching doesn't
            // stack duplicates; Initialize runs either way.
            WeaponElementVisual effect = __result.GetComponent<WeaponElementVisual>();
            if (effect == null)
            {
                effect = __result.AddComponent<WeaponElementVisual>();
            }
            effect.Initialize(player);
        }
    }

    [HarmonyPatch(typeof(VisEquipment), "SetRightHandEquipped", new[] { typeof(int), typeof(int) })]
    internal static class VisEquipment_SetRightHandEquipped_WeaponEffect_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(VisEquipment __instance, object[] __args)
        {
            if (__instance == null)
            {
                return;
            }

            Player player = __instance.GetComponentInParent<Player>();
            if (player == null)
            {
                return;
            }

            // A missing or non-int first argument is treated as hash 0, which skips the lookup and
            // counts as not a sword.
            int itemHash = __args != null && __args.Length > 0 && __args[0] is int ? (int)__args[0] : 0;
            GameObject prefab = itemHash == 0 || ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab(itemHash);
            ItemDrop itemDrop = prefab == null ? null : prefab.GetComponent<ItemDrop>();
            bool swordItem = itemDrop != null && itemDrop.m_itemData != null &&
                             itemDrop.m_itemData.m_shared != null &&
                             itemDrop.m_itemData.m_shared.m_skillType == Skills.SkillType.Swords;
            if (!swordItem)
            {
                WeaponElementVisual.RemoveOtherEffects(player, null);
            }
        }
    }
}
