// Stand-in for the game's own classes (global namespace, as the mod uses them), which no registry serves.
// Only the members that src/, the example and the tests call. Harmony binds the mod's patches by these
// names; the patched methods are kept from being inlined so that the patches reach every caller.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

public class Skills
{
    public enum SkillType
    {
        None,
        Swords,
        Clubs
    }
}

public class HitData
{
    public DamageTypes m_damage;
    public float m_pushForce;
    public Vector3 m_point;

    public struct DamageTypes
    {
        public float m_blunt;
        public float m_slash;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public void Modify(float multiplier)
        {
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public Skills.SkillType m_skillType;
            public HitData.DamageTypes m_damages;
            public float m_attackForce;
        }
    }
}

/// <summary>
/// Holds the game's item prefabs: a sword and a club, each with a blade-long mesh.
/// </summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    private readonly List<GameObject> _items = new List<GameObject>();

    private void Awake()
    {
        instance = this;
        _items.Add(CreateItem("SwordIron", Skills.SkillType.Swords, new HitData.DamageTypes { m_slash = 35f }));
        _items.Add(CreateItem("Club", Skills.SkillType.Clubs, new HitData.DamageTypes { m_blunt = 12f }));
    }

    /// <summary>
    /// Finds a prefab by the hash of its name.
    /// </summary>
    public GameObject GetItemPrefab(int hash)
    {
        return _items.Find(item => item.name.GetHashCode() == hash);
    }

    private GameObject CreateItem(string itemName, Skills.SkillType skillType, HitData.DamageTypes damages)
    {
        GameObject item = new GameObject(itemName);
        item.transform.SetParent(transform, false);
        ItemDrop itemDrop = item.AddComponent<ItemDrop>();
        itemDrop.m_itemData.m_dropPrefab = item;
        itemDrop.m_itemData.m_shared.m_skillType = skillType;
        itemDrop.m_itemData.m_shared.m_damages = damages;
        itemDrop.m_itemData.m_shared.m_attackForce = 20f;

        GameObject model = new GameObject("model");
        model.transform.SetParent(item.transform, false);
        model.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0f, 0f, 0.5f), new Vector3(0.1f, 0.03f, 1.2f)) };
        model.AddComponent<MeshRenderer>();
        return item;
    }
}

public class Character : MonoBehaviour
{
    public float m_jumpForce = 8f;
    private Vector3 _velocity;

    public Vector3 GetVelocity() => _velocity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump(bool force)
    {
        _velocity = Vector3.up * m_jumpForce;
    }
}

public class Humanoid : Character
{
    private ItemDrop.ItemData _rightItem;

    public ItemDrop.ItemData GetCurrentWeapon() => _rightItem;

    /// <summary>
    /// Puts the item in the right hand, or empties the hand for null, and shows it.
    /// </summary>
    public void EquipItem(ItemDrop.ItemData item)
    {
        _rightItem = item;
        GetComponent<VisEquipment>().SetRightHandEquipped(item == null ? 0 : item.m_dropPrefab.name.GetHashCode(), 0);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public float m_foodHealth = 50f;
    public float m_foodStamina = 80f;
    public float m_maxCarryWeight = 300f;
    private float _maxHealth;
    private float _maxStamina;

    public float GetMaxHealth() => _maxHealth;

    public float GetMaxStamina() => _maxStamina;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMaxHealth(float health, bool flashBar)
    {
        _maxHealth = health;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMaxStamina(float stamina, bool flashBar)
    {
        _maxStamina = stamina;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    /// <summary>
    /// There are no run skill or equipment modifiers here, so the factor is 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetRunSpeedFactor() => 1f;

    private void Update()
    {
        SetMaxHealth(m_foodHealth, true);
        SetMaxStamina(m_foodStamina, true);
    }
}

public class VisEquipment : MonoBehaviour
{
    public Transform m_rightHand;
    private int _currentRightItemHash;
    private GameObject _rightItemInstance;

    /// <summary>
    /// Replaces the shown right-hand item when the hash changes; 0 shows nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetRightHandEquipped(int hash, int variant)
    {
        if (_currentRightItemHash == hash)
        {
            return false;
        }

        _currentRightItemHash = hash;
        if (_rightItemInstance != null)
        {
            Destroy(_rightItemInstance);
            _rightItemInstance = null;
        }
        if (hash != 0)
        {
            _rightItemInstance = AttachItem(hash, variant, m_rightHand, true, false, 0);
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private GameObject AttachItem(int itemHash, int variant, Transform joint, bool enableEquipEffects, bool backAttach, int slot)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(itemHash);
        return prefab == null ? null : Object.Instantiate(prefab, joint);
    }
}

public class Attack
{
    public Humanoid m_character;

    /// <summary>
    /// One melee hit with the character's current weapon at the point, passed through ModifyDamage.
    /// </summary>
    public HitData Hit(Vector3 point)
    {
        HitData hitData = new HitData { m_point = point };
        ItemDrop.ItemData weapon = m_character.GetCurrentWeapon();
        if (weapon != null)
        {
            hitData.m_damage = weapon.m_shared.m_damages;
            hitData.m_pushForce = weapon.m_shared.m_attackForce;
        }
        ModifyDamage(hitData, 1f);
        return hitData;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ModifyDamage(HitData hitData, float damageFactor)
    {
        hitData.m_damage.Modify(damageFactor);
    }
}

/// <summary>
/// Spawns the local player as the game's player prefab is: a capsule, the player and its equipment with
/// a right-hand joint.
/// </summary>
public static class Game
{
    public static Player SpawnPlayer()
    {
        GameObject playerObject = new GameObject("Player");
        CapsuleCollider capsule = playerObject.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 1f, 0f);
        capsule.height = 2f;
        capsule.radius = 0.5f;

        GameObject rightHand = new GameObject("RightHand");
        rightHand.transform.SetParent(playerObject.transform, false);
        rightHand.transform.localPosition = new Vector3(0.35f, 1.1f, 0.3f);
        playerObject.AddComponent<VisEquipment>().m_rightHand = rightHand.transform;

        Player.m_localPlayer = playerObject.AddComponent<Player>();
        return Player.m_localPlayer;
    }
}

/// <summary>
/// The game console: a typed line runs the command registered under its first word.
/// </summary>
public class Terminal
{
    private static readonly Dictionary<string, ConsoleCommand> Commands = new Dictionary<string, ConsoleCommand>();

    public void TryRunCommand(string text)
    {
        string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0 && Commands.TryGetValue(words[0], out ConsoleCommand command))
        {
            command.Run(this, words);
        }
    }

    public virtual void AddString(string text)
    {
        Console.WriteLine(text);
    }

    public class ConsoleCommand
    {
        private readonly Action<Terminal, string[]> _action;

        /// <summary>
        /// Registers the command. The action gets the console and the typed words, the command first.
        /// </summary>
        public ConsoleCommand(string command, Action<Terminal, string[]> action)
        {
            _action = action;
            Commands[command] = this;
        }

        internal void Run(Terminal terminal, string[] words)
        {
            _action(terminal, words);
        }
    }
}
