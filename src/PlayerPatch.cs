/*
 * Harmony patches on Player, Character and Attack apply the power's bonuses while
 * Plugin.IsPowerActive holds for that player, each amount read per player through Plugin with a
 * built-in default. Prefixes raise the incoming maximum health and stamina, and postfixes scale
 * carry weight and run speed. The jump prefix boosts the stored jump force for one call only, and
 * its postfix puts the saved value back. The attack patch scales the damage factor, and separately
 * adds element damage to sword hits when the weapon effect setting is on.
 */
using HarmonyLib;
using UnityEngine;

namespace Sydabex.Valheim.OdinRedPowerMod
{
    [HarmonyPatch(typeof(Player), "Update")]
    internal static class PlayerUpdatePatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance)
        {
            // Runs after the game's own Update, so Plugin.UpdatePlayer sees the state that frame
            // left behind.
            Plugin.UpdatePlayer(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), "SetMaxHealth", new System.Type[] { typeof(float), typeof(bool) })]
    internal static class MaxHealthFoodPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Player __instance, ref float health)
        {
            if (Plugin.IsPowerActive(__instance))
            {
                // Added to the argument before SetMaxHealth runs, so the bonus is flat: with the
                // default, a value of 75 passed in becomes 175.
                health += Plugin.GetPlayerValue(__instance, "sydabex.odinredpowermod.health", 100f);
            }
        }
    }

    [HarmonyPatch(typeof(Player), "SetMaxStamina", new System.Type[] { typeof(float), typeof(bool) })]
    internal static class MaxStaminaFoodPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Player __instance, ref float stamina)
        {
            if (Plugin.IsPowerActive(__instance))
            {
                stamina += Plugin.GetPlayerValue(__instance, "sydabex.odinredpowermod.stamina", 200f);
            }
        }
    }

    [HarmonyPatch(typeof(Player), "GetMaxCarryWeight")]
    internal static class CarryWeightPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance, ref float __result)
        {
            if (Plugin.IsPowerActive(__instance))
            {
                // Multiplies the already computed result, so it stacks on whatever the original
                // included: 300 with the default 1.5 becomes 450.
                __result *= Plugin.GetPlayerValue(__instance, "sydabex.odinredpowermod.carry", 1.5f);
            }
        }
    }

    [HarmonyPatch(typeof(Player), "GetRunSpeedFactor")]
    internal static class RunSpeedPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance, ref float __result)
        {
            if (Plugin.IsPowerActive(__instance))
            {
                __result *= Plugin.GetPlayerValue(__instance, "sydabex.odinredpowermod.run", 1.2f);
            }
        }
    }

    [HarmonyPatch(typeof(Character), "Jump", new System.Type[] { typeof(bool) })]
    internal static class JumpHeightPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Character __instance, ref float ___m_jumpForce, out float __state)
        {
            // The unmodified force is saved before any change so the postfix can restore it;
            // Harmony hands __state from this prefix to the matching postfix.
            __state = ___m_jumpForce;

            // Jump is declared on Character, so other characters reach this patch too; the cast
            // limits the boost to players.
            Player player = __instance as Player;
            if (player != null && Plugin.IsPowerActive(player))
            {
                float targetHeightFactor = Plugin.GetPlayerValue(player, "sydabex.odinredpowermod.jump", 1.5f);
                // The setting is a height factor; jump height grows with the square of launch
                // speed, so the force is scaled by the square root, e.g. 1.5 gives about 1.225
                // times the force.
                ___m_jumpForce *= Mathf.Sqrt(targetHeightFactor);
            }
        }

        [HarmonyPostfix]
        private static void Postfix(ref float ___m_jumpForce, float __state)
        {
            // Restores the field after the jump so the multiplier applies once per call instead of
            // compounding on every jump.
            ___m_jumpForce = __state;
        }
    }

    [HarmonyPatch(typeof(Attack), "ModifyDamage", new System.Type[] { typeof(HitData), typeof(float) })]
    internal static class AttackDamagePatch
    {
        [HarmonyPrefix]
        private static void Prefix(ref float damageFactor, Humanoid ___m_character)
        {
            Player player = ___m_character as Player;
            if (player != null && Plugin.IsPowerActive(player))
            {
                // damageFactor is the argument ModifyDamage receives, so the multiplier folds into
                // the game's own scaling: the default 1.25 turns a 0.8 factor into 1.0.
                damageFactor *= Plugin.GetPlayerValue(player, "sydabex.odinredpowermod.damage", 1.25f);
            }
        }

        [HarmonyPostfix]
        private static void Postfix(HitData hitData, Humanoid ___m_character)
        {
            Player player = ___m_character as Player;
            // The elemental add-on does not check IsPowerActive; it depends only on the
            // weaponfx.enabled setting and on the weapon being a sword.
            if (player == null || hitData == null || !Plugin.GetPlayerBool(player, "sydabex.odinredpowermod.weaponfx.enabled", false))
            {
                return;
            }

            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            if (weapon == null || weapon.m_shared == null || weapon.m_shared.m_skillType != Skills.SkillType.Swords)
            {
                return;
            }

            // Clamping keeps any stored index within 0 to 6, so negatives fall to fire and 6 or
            // anything above selects earth in the default case.
            int element = Mathf.Clamp(
                Plugin.GetPlayerInt(player, "sydabex.odinredpowermod.weaponfx.element", 0),
                0, 6);
            string damageKey;
            float damageDefault;

            switch (element)
            {
                case 0:
                    damageKey = "sydabex.odinredpowermod.weaponfx.damage.fire";
                    damageDefault = 6f;
                    break;
                case 1:
                    damageKey = "sydabex.odinredpowermod.weaponfx.damage.frost";
                    damageDefault = 6f;
                    break;
                case 2:
                    damageKey = "sydabex.odinredpowermod.weaponfx.damage.lightning";
                    damageDefault = 6f;
                    break;
                case 3:
                    damageKey = "sydabex.odinredpowermod.weaponfx.damage.poison";
                    damageDefault = 6f;
                    break;
                case 4:
                    damageKey = "sydabex.odinredpowermod.weaponfx.damage.spirit";
                    damageDefault = 6f;
                    break;
                case 5:
                    damageKey = "sydabex.odinredpowermod.weaponfx.damage.blood";
                    damageDefault = 6f;
                    break;
                default:
                    damageKey = "sydabex.odinredpowermod.weaponfx.damage.earth";
                    damageDefault = 6f;
                    break;
            }

            float effectDamage = Mathf.Max(0f, Plugin.GetPlayerValue(player, damageKey, damageDefault));
            if (effectDamage <= 0f)
            {
                return;
            }

            switch (element)
            {
                case 0: hitData.m_damage.m_fire += effectDamage; break;
                case 1: hitData.m_damage.m_frost += effectDamage; break;
                case 2: hitData.m_damage.m_lightning += effectDamage; break;
                case 3: hitData.m_damage.m_poison += effectDamage; break;
                case 4: hitData.m_damage.m_spirit += effectDamage; break;
                // Blood has no damage type of its own here and is added as slash damage.
                case 5: hitData.m_damage.m_slash += effectDamage; break;
                default:
                    // Earth adds blunt damage plus half as much push force: the default 6 gives 6
                    // blunt and 3 push.
                    hitData.m_damage.m_blunt += effectDamage;
                    hitData.m_pushForce += effectDamage * 0.5f;
                    break;
            }

            // Lightning also draws a bolt, but only for hits within 30 units of the player, so
            // distant hits spawn no visuals.
            if (element == 2 &&
                Vector3.Distance(player.transform.position, hitData.m_point) <= 30f)
            {
                CreateLightningStrikeVisual(hitData.m_point);
            }
        }

        private static void CreateLightningStrikeVisual(Vector3 impactPoint)
        {
            // Tries an unlit particle shader, then the sprite shader; with neither found the bolt
            // is skipped.
            Shader lineShader = Shader.Find("Particles/Standard Unlit");
            if (lineShader == null)
            {
                lineShader = Shader.Find("Sprites/Default");
            }
            if (lineShader == null)
            {
                return;
            }

            GameObject visual = new GameObject("OdinRedPower_LightningStrike");
            LineRenderer line = visual.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.positionCount = 8;
            line.startWidth = 0.075f;
            line.endWidth = 0.018f;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            Material material = new Material(lineShader)
            {
                name = "OdinRedPower_LightningStrikeMaterial",
                hideFlags = HideFlags.HideAndDontSave,
                color = new Color(0.65f, 0.9f, 1f, 1f)
            };
            line.material = material;
            line.startColor = Color.white;
            line.endColor = new Color(0.28f, 0.72f, 1f, 0.95f);

            // The bolt's top sits 3.5 to 5.5 units above the impact and up to 0.45 sideways, so
            // each strike leans a little differently.
            Vector3 sky = impactPoint + new Vector3(
                Random.Range(-0.45f, 0.45f),
                Random.Range(3.5f, 5.5f),
                Random.Range(-0.45f, 0.45f));
            Vector3 axis = impactPoint - sky;
            // side and depth are two axes perpendicular to the bolt used for jitter; when the bolt
            // is nearly parallel to world forward the cross product is near zero, so world right
            // is used instead.
            Vector3 side = Vector3.Cross(axis.normalized, Vector3.forward);
            if (side.sqrMagnitude < 0.01f)
            {
                side = Vector3.Cross(axis.normalized, Vector3.right);
            }
            side.Normalize();
            Vector3 depth = Vector3.Cross(axis.normalized, side).normalized;

            for (int i = 0; i < line.positionCount; i++)
            {
                float t = i / (float)(line.positionCount - 1);
                Vector3 point = Vector3.Lerp(sky, impactPoint, t);
                if (i > 0 && i < line.positionCount - 1)
                {
                    // Jitter shrinks from 0.32 near the top to 0.08 near the ground, so the bolt
                    // converges on the hit point; the first and last points stay exact.
                    float jitter = Mathf.Lerp(0.32f, 0.08f, t);
                    point += side * Random.Range(-jitter, jitter);
                    point += depth * Random.Range(-jitter, jitter);
                }
                line.SetPosition(i, point);
            }

            GameObject lightObject = new GameObject("OdinRedPower_LightningImpactLight");
            lightObject.transform.SetParent(visual.transform, false);
            lightObject.transform.position = impactPoint;
            Light flash = lightObject.AddComponent<Light>();
            flash.type = LightType.Point;
            flash.color = new Color(0.42f, 0.78f, 1f, 1f);
            flash.range = 3.2f;
            flash.intensity = 2.5f;
            flash.shadows = LightShadows.None;

            // The bolt and its child light vanish after 0.16 seconds; the material is destroyed on
            // its own because a material made with new Material is not destroyed with the
            // GameObject using it.
            Object.Destroy(visual, 0.16f);
            Object.Destroy(material, 0.2f);
        }
    }
}
