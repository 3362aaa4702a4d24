// The host's part, on the stand-ins in stubs/: makes the game's world, loads the plugin as BepInEx does,
// then plays the lines typed on standard input, one frame of the game after each.
using System;
using System.Globalization;
using UnityEngine;

namespace Sydabex.Valheim.OdinRedPowerMod.Example
{
    internal static class Program
    {
        private const float FrameTime = 0.02f;

        private static void Main()
        {
            new GameObject("ObjectDB").AddComponent<ObjectDB>();
            Player player = Game.SpawnPlayer();
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Terminal terminal = new Terminal();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (words.Length == 0 ? "" : words[0])
                {
                    case "equip":
                        GameObject prefab = words.Length < 2 ? null : ObjectDB.instance.GetItemPrefab(words[1].GetHashCode());
                        if (prefab == null)
                        {
                            Console.WriteLine("Böyle bir eşya yok.");
                            break;
                        }
                        player.EquipItem(prefab.GetComponent<ItemDrop>().m_itemData);
                        break;
                    case "unequip":
                        player.EquipItem(null);
                        break;
                    case "attack":
                        float distance = words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 2f;
                        PrintHit(new Attack { m_character = player }.Hit(player.transform.position + Vector3.forward * distance));
                        break;
                    case "jump":
                        player.Jump(false);
                        Console.WriteLine("launch velocity " + player.GetVelocity() + ", jump force " + player.m_jumpForce.ToString(CultureInfo.InvariantCulture));
                        break;
                    case "wait":
                        for (float waited = 0f; waited < float.Parse(words[1], CultureInfo.InvariantCulture); waited += FrameTime)
                        {
                            GameLoop.RunFrame(FrameTime);
                        }
                        break;
                    case "show":
                        Show(player);
                        break;
                    default:
                        terminal.TryRunCommand(line);
                        break;
                }
                GameLoop.RunFrame(FrameTime);
            }
        }

        private static void PrintHit(HitData hit)
        {
            HitData.DamageTypes damage = hit.m_damage;
            string[] names = { "blunt", "slash", "fire", "frost", "lightning", "poison", "spirit" };
            float[] values = { damage.m_blunt, damage.m_slash, damage.m_fire, damage.m_frost, damage.m_lightning, damage.m_poison, damage.m_spirit };
            for (int i = 0; i < names.Length; i++)
            {
                if (values[i] != 0f)
                {
                    Console.WriteLine(names[i] + " " + values[i].ToString(CultureInfo.InvariantCulture));
                }
            }
            Console.WriteLine("push force " + hit.m_pushForce.ToString(CultureInfo.InvariantCulture));
        }

        private static void Show(Player player)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "max health {0}, max stamina {1}, max carry weight {2}, run speed factor {3}",
                player.GetMaxHealth(), player.GetMaxStamina(), player.GetMaxCarryWeight(), player.GetRunSpeedFactor()));
            foreach (Transform transform in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                if (transform.parent == null)
                {
                    ShowTree(transform, "");
                }
            }
        }

        private static void ShowTree(Transform transform, string indent)
        {
            Console.WriteLine(indent + transform.name + " " + transform.localPosition);
            foreach (Component component in transform.gameObject.GetComponents<Component>())
            {
                Console.WriteLine(indent + "  - " + Describe(component));
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                ShowTree(transform.GetChild(i), indent + "    ");
            }
        }

        private static string Describe(Component component)
        {
            string type = component.GetType().Name;
            switch (component)
            {
                case LineRenderer line:
                    return string.Format(CultureInfo.InvariantCulture, "{0}: {1} points, first {2}, width {3:F3}..{4:F3}, start colour {5}",
                        type, line.positionCount, line.positionCount > 0 ? line.GetPosition(0).ToString() : "-", line.startWidth, line.endWidth, line.startColor);
                case TrailRenderer trail:
                    return string.Format(CultureInfo.InvariantCulture, "{0}: time {1}, width {2:F3}", type, trail.time, trail.widthMultiplier);
                case ParticleSystem particles:
                    return string.Format(CultureInfo.InvariantCulture, "{0}: rate {1}, playing {2}", type, particles.emission.rateOverTime.constant, particles.isPlaying);
                case Light light:
                    return string.Format(CultureInfo.InvariantCulture, "{0}: colour {1}, range {2:F3}, intensity {3:F3}", type, light.color, light.range, light.intensity);
                default:
                    return type;
            }
        }
    }
}
