using System.Globalization;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace Sydabex.Valheim.OdinRedPowerMod
{
    /// <summary>
    /// The mod's entry class, loaded by BepInEx. Every setting is a string in the player's saved custom
    /// data under a key that starts with the GUID, written by the odinredpower console command.
    /// </summary>
    [BepInPlugin(PluginGuid, "Odin Red Power", "1.0.0")]
    internal sealed class Plugin : BaseUnityPlugin
    {
        private const string PluginGuid = "sydabex.odinredpowermod";

        private static ManualLogSource _logger;

        private void Awake()
        {
            _logger = Logger;
            new Harmony(PluginGuid).PatchAll();
            new Terminal.ConsoleCommand("odinredpower", SetPlayerSetting);
        }

        /// <summary>
        /// Runs after every Player.Update. The aura throttles its own reads.
        /// </summary>
        internal static void UpdatePlayer(Player player)
        {
            RedAuraVisual aura = player.GetComponent<RedAuraVisual>();
            if (aura == null)
            {
                aura = player.gameObject.AddComponent<RedAuraVisual>();
            }
            aura.RefreshFromPlayerData(player);
            WeaponElementVisual.CleanupIfNoSwordEquipped(player);
        }

        internal static bool IsPowerActive(Player player)
        {
            return GetPlayerBool(player, PluginGuid + ".active", false);
        }

        /// <summary>
        /// A missing key or a value that does not parse gives the default.
        /// </summary>
        internal static float GetPlayerValue(Player player, string key, float defaultValue)
        {
            string text;
            float value;
            return player.m_customData.TryGetValue(key, out text) &&
                   float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                ? value
                : defaultValue;
        }

        internal static bool GetPlayerBool(Player player, string key, bool defaultValue)
        {
            string text;
            bool value;
            return player.m_customData.TryGetValue(key, out text) && bool.TryParse(text, out value) ? value : defaultValue;
        }

        internal static int GetPlayerInt(Player player, string key, int defaultValue)
        {
            string text;
            int value;
            return player.m_customData.TryGetValue(key, out text) &&
                   int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? value
                : defaultValue;
        }

        internal static void LogWarning(string message)
        {
            _logger.LogWarning(message);
        }

        /// <summary>
        /// odinredpower &lt;setting&gt; &lt;value&gt;: stores the value for the local player.
        /// </summary>
        private static void SetPlayerSetting(Terminal terminal, string[] words)
        {
            Player player = Player.m_localPlayer;
            if (words.Length < 3 || player == null)
            {
                terminal.AddString("Kullanım: odinredpower <ayar> <değer>");
                return;
            }

            string key = PluginGuid + "." + words[1];
            player.m_customData[key] = words[2];
            terminal.AddString("Kaydedildi: " + key + " = " + words[2]);
        }
    }
}
