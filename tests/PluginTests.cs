/*
 * Integration tests that drive the power mod through its console command and check the stats, hits
 * and visuals it changes. A single world holding the plugin is built once for the whole run
 * through a static field. Each test spawns a fresh local player and types settings as console
 * lines. It then steps the game loop in fixed frames, because some effects only appear after a
 * frame runs. Dispose removes that player so the next test starts clean.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The patches and the scene belong to the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sydabex.Valheim.OdinRedPowerMod.Tests
{
    /// <summary>
    /// Each test gets a newly spawned local player in the world that the plugin was loaded into once, as the
    /// example loads it; settings are typed through the console command and the game's frames are stepped.
    /// </summary>
    public sealed class PluginTests : IDisposable
    {
        /// <summary>
        /// Every stepped frame lasts 0.02 seconds, so a wait is measured as a whole number of these
        /// frames.
        /// </summary>
        private const float FrameTime = 0.02f;
        /// <summary>
        /// A static initializer runs once for the type, so the world and plugin are built before
        /// the first test and shared by all later tests.
        /// </summary>
        private static readonly Terminal GameConsole = LoadPlugin();
        private readonly Player _player = Game.SpawnPlayer();

        public void Dispose()
        {
            // Unity's Object.Destroy takes effect only at the end of a frame, so one frame is run
            // to actually remove the player before the next test spawns its own.
            Object.Destroy(_player.gameObject);
            GameLoop.RunFrame(FrameTime);
        }

        [Fact]
        public void CommandStoresSettingThatJobsRead()
        {
            // The confirmation echoes the full stored key and value. The following frame lifts max
            // health from the base 50 to 150.
            Assert.Equal("Kaydedildi: sydabex.odinredpowermod.active = true", Type("odinredpower active true"));
            Run(FrameTime);
            Assert.Equal(150f, _player.GetMaxHealth());

            // A line with a setting name but no value gets the usage answer.
            Assert.StartsWith("Kullanım", Type("odinredpower health"));
            // With no local player there is nowhere to store the value. The command answers with
            // usage, and the key never reaches the player's custom data.
            Player.m_localPlayer = null;
            Assert.StartsWith("Kullanım", Type("odinredpower health 5"));
            Assert.False(_player.m_customData.ContainsKey("sydabex.odinredpowermod.health"));
        }

        [Fact]
        public void MaxHealthAddsHealthSettingWhileActive()
        {
            Run(FrameTime);
            // Health changes show only after a frame has run. The base value is 50, the default
            // bonus is 100, and a health setting of 30 gives 50 + 30 = 80.
            Assert.Equal(50f, _player.GetMaxHealth());
            Type("odinredpower active true");
            Run(FrameTime);
            Assert.Equal(150f, _player.GetMaxHealth());
            Type("odinredpower health 30");
            Run(FrameTime);
            Assert.Equal(80f, _player.GetMaxHealth());
        }

        [Fact]
        public void MaxStaminaAddsStaminaSettingWhileActive()
        {
            Type("odinredpower active true");
            Run(FrameTime);
            Assert.Equal(280f, _player.GetMaxStamina());
        }

        [Fact]
        public void CarryWeightIsMultiplied()
        {
            Type("odinredpower active true");
            // Carry weight and run speed are checked with no frame stepped, so these getters
            // reflect the setting as soon as it is typed.
            Assert.Equal(450f, _player.GetMaxCarryWeight());
        }

        [Fact]
        public void RunSpeedIsMultiplied()
        {
            Assert.Equal(1f, _player.GetRunSpeedFactor());
            Type("odinredpower active true");
            Assert.Equal(1.2f, _player.GetRunSpeedFactor());
        }

        [Fact]
        public void JumpScalesLaunchByRootOfJumpFactorAndRestoresForce()
        {
            Character other = new GameObject("Boar").AddComponent<Character>();
            Type("odinredpower active true");

            _player.Jump(false);
            other.Jump(false);

            // The launch speed is the jump force 8 times the square root of a jump factor of 1.5,
            // about 9.798. Afterward the player's m_jumpForce must read 8 again, and another
            // Character jumping at the same time gets a plain 8.
            Assert.Equal(8f * Math.Sqrt(1.5), _player.GetVelocity().y, 4);
            Assert.Equal(8f, _player.m_jumpForce);
            Assert.Equal(8f, other.GetVelocity().y);
            Object.Destroy(other.gameObject);
        }

        [Fact]
        public void MeleeDamageFactorIsScaled()
        {
            Equip("SwordIron");
            Assert.Equal(35f, Hit(2f).m_damage.m_slash);
            Type("odinredpower active true");
            // A base slash of 35 becomes 43.75, which is a factor of 1.25.
            Assert.Equal(43.75f, Hit(2f).m_damage.m_slash);
        }

        [Theory]
        [InlineData(0, "m_fire")]
        [InlineData(1, "m_frost")]
        [InlineData(2, "m_lightning")]
        [InlineData(3, "m_poison")]
        [InlineData(4, "m_spirit")]
        [InlineData(5, "m_slash")]
        [InlineData(6, "m_blunt")]
        [InlineData(9, "m_blunt")]
        [InlineData(-1, "m_fire")]
        public void SwordElementAddsItsOwnDamageType(int element, string damageField)
        {
            Equip("SwordIron");
            Type("odinredpower weaponfx.enabled true");
            Type("odinredpower weaponfx.element " + element);

            HitData hit = Hit(2f);

            // DamageTypes is a struct, so it is boxed into an object here; reflection can then
            // raise the chosen field by 6 in place before the equality check.
            FieldInfo field = typeof(HitData.DamageTypes).GetField(damageField);
            object expected = new HitData.DamageTypes { m_slash = 35f };
            field.SetValue(expected, (float)field.GetValue(expected) + 6f);
            Assert.Equal((HitData.DamageTypes)expected, hit.m_damage);
            // Only the blunt element raises push force, from 20 to 23.
            Assert.Equal(damageField == "m_blunt" ? 23f : 20f, hit.m_pushForce);
        }

        [Fact]
        public void SwordElementDamageNeedsSwordAndPositiveDamage()
        {
            Type("odinredpower weaponfx.enabled true");
            Type("odinredpower weaponfx.damage.fire 0");
            Equip("SwordIron");
            // A damage setting of 0 adds nothing even on a sword. A club with 6 fire damage set
            // still deals only its own 12 blunt.
            Assert.Equal(0f, Hit(2f).m_damage.m_fire);

            Type("odinredpower weaponfx.damage.fire 6");
            Equip("Club");
            Assert.Equal(new HitData.DamageTypes { m_blunt = 12f }, Hit(2f).m_damage);
        }

        [Fact]
        public void LightningStrikeShowsWithinThirtyUnitsForOneSixthOfASecond()
        {
            Equip("SwordIron");
            Type("odinredpower weaponfx.enabled true");
            Type("odinredpower weaponfx.element 2");

            // A hit exactly 30 units away still shows a strike. After 7 frames (0.14 s) it is
            // still present, but after 9 frames (0.18 s) it is gone, which is past one sixth of a
            // second (about 0.167 s). At 30.5 units no strike appears.
            Hit(30f);
            Assert.True(StrikeExists());
            Run(0.14f);
            Assert.True(StrikeExists());
            Run(0.04f);
            Assert.False(StrikeExists());

            Hit(30.5f);
            Run(FrameTime);
            Assert.False(StrikeExists());
        }

        [Fact]
        public void GroundCircleFollowsPowerAndCircleSettings()
        {
            Run(FrameTime);
            Assert.Null(Circle());

            Type("odinredpower active true");
            Run(0.25f);
            LineRenderer circle = Circle();
            // The circle holds 64 points, so point 16 is a quarter turn around. With radius 0.65,
            // point 0 lies on x and point 16 lies on z.
            Assert.Equal(64, circle.positionCount);
            Assert.Equal(0.65f, circle.GetPosition(0).x, 5);
            Assert.Equal(0.65f, circle.GetPosition(16).z, 5);
            Assert.Equal(0.035f, circle.transform.localPosition.y, 5);
            Type("odinredpower circle.red 0.2");
            Run(0.25f);
            // Only the red channel follows the setting; green, blue and alpha stay at 0.055, 0.045
            // and 0.9.
            Assert.Equal(new Color(0.2f, 0.055f, 0.045f, 0.9f), circle.startColor);

            Type("odinredpower circle.enabled false");
            Run(0.25f);
            Assert.Null(Circle());
            Type("odinredpower circle.enabled true");
            Run(0.25f);
            Assert.NotNull(Circle());
            Type("odinredpower active false");
            Run(0.25f);
            Assert.Null(Circle());
        }

        [Fact]
        public void SwordVisualIsBuiltRebuiltAndRemoved()
        {
            Type("odinredpower weaponfx.enabled true");
            Equip("SwordIron");
            Run(FrameTime);
            Transform effect = Effect();
            Assert.Equal(3, effect.GetComponentsInChildren<LineRenderer>(true).Length);
            Assert.NotNull(effect.GetComponentInChildren<Light>(true));
            Assert.True(effect.GetComponentInChildren<ParticleSystem>(true).isPlaying);
            Assert.NotNull(effect.GetComponentInChildren<TrailRenderer>(true));

            Type("odinredpower weaponfx.element 2");
            Run(0.3f);
            // Changing the element swaps in a new effect object rather than changing the old one,
            // and the lightning element adds an arc line.
            Assert.NotSame(effect, Effect());
            Assert.Contains(Effect().GetComponentsInChildren<LineRenderer>(true), line => line.name == "OdinRedPower_LightningArc");

            // The effect goes away on a non-sword, on an empty hand, or when the effect setting is
            // off, and returns when a sword is equipped again.
            Equip("Club");
            Run(FrameTime);
            Assert.Null(Effect());
            Equip("SwordIron");
            Run(FrameTime);
            Assert.NotNull(Effect());
            _player.EquipItem(null);
            Run(FrameTime);
            Assert.Null(Effect());
            Equip("SwordIron");
            Type("odinredpower weaponfx.enabled false");
            Run(0.3f);
            Assert.Null(Effect());
        }

        [Fact]
        public void SettingThatDoesNotParseFallsBackToDefault()
        {
            Type("odinredpower active true");
            // A health value that does not parse counts as the default 100, so the total is still
            // 150. "yes" does not parse as true, so power turns off and health returns to 50. An
            // unparsed element falls back to fire.
            Type("odinredpower health lots");
            Run(FrameTime);
            Assert.Equal(150f, _player.GetMaxHealth());

            Type("odinredpower active yes");
            Run(FrameTime);
            Assert.Equal(50f, _player.GetMaxHealth());

            Equip("SwordIron");
            Type("odinredpower weaponfx.enabled true");
            Type("odinredpower weaponfx.element lightning");
            Assert.Equal(6f, Hit(2f).m_damage.m_fire);
        }

        private static Terminal LoadPlugin()
        {
            // The ObjectDB is made before the plugin is added; Equip later looks items up through
            // ObjectDB.instance.
            new GameObject("ObjectDB").AddComponent<ObjectDB>();
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            return new RecordingTerminal();
        }

        private static string Type(string line)
        {
            GameConsole.TryRunCommand(line);
            // The recorder keeps only the last string written, so this returns the final answer to
            // the command.
            return ((RecordingTerminal)GameConsole).LastAnswer;
        }

        private static void Run(float seconds)
        {
            // The 0.001 margin absorbs float drift as frame times add up; for example, 0.14
            // seconds runs exactly 7 frames, not 8.
            for (float elapsed = 0f; elapsed < seconds - 0.001f; elapsed += FrameTime)
            {
                GameLoop.RunFrame(FrameTime);
            }
        }

        private static bool StrikeExists()
        {
            return Object.FindObjectsOfType<Transform>().Any(transform => transform.name == "OdinRedPower_LightningStrike");
        }

        private void Equip(string itemName)
        {
            // The item prefab is found by the hash of its name, and its ItemDrop data is what gets
            // equipped.
            _player.EquipItem(ObjectDB.instance.GetItemPrefab(itemName.GetHashCode()).GetComponent<ItemDrop>().m_itemData);
        }

        private HitData Hit(float distance)
        {
            // A new Attack owned by the player hits a point the given distance straight ahead
            // along world forward.
            return new Attack { m_character = _player }.Hit(_player.transform.position + Vector3.forward * distance);
        }

        private LineRenderer Circle()
        {
            return _player.GetComponentsInChildren<LineRenderer>(true).FirstOrDefault(line => line.name == "OdinRedPower_GroundCircle");
        }

        private Transform Effect()
        {
            // The search includes inactive children, so a hidden effect still counts as present.
            return _player.GetComponentsInChildren<Transform>(true).FirstOrDefault(transform => transform.name == "OdinRedPower_WeaponEffect");
        }

        private sealed class RecordingTerminal : Terminal
        {
            public string LastAnswer { get; private set; }

            public override void AddString(string text)
            {
                LastAnswer = text;
            }
        }
    }
}
