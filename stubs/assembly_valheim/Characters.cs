// Stand-in for the game's characters, attacks and animation events (assembly_valheim).
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour { }

public class Humanoid : Character
{
    public Attack m_currentAttack;
    public ItemDrop.ItemData m_rightItem;

    public bool InAttack() => m_currentAttack != null;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;
}

public class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area, TriggerProjectile }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public float m_attackRange = 1.5f, m_attackAngle = 90f;

    /// <summary>Starts the swing: the character is attacking with the weapon and its animation
    /// plays at normal speed. No start while the character is already attacking.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start(Humanoid character, object body, object zanim, CharacterAnimEvent animEvent, object visEquipment, ItemDrop.ItemData weapon)
    {
        if (character == null || weapon == null || character.InAttack()) return false;
        character.m_currentAttack = this;
        if (animEvent && animEvent.m_animator) animEvent.m_animator.speed = 1f;
        return true;
    }
}

public class CharacterAnimEvent : MonoBehaviour
{
    internal Animator m_animator;
    Character m_character;

    void Awake()
    {
        m_animator = GetComponent<Animator>();
        m_character = GetComponent<Character>();
    }

    /// <summary>The animation event that sets the animation speed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Speed(float speed)
    {
        m_animator.speed = speed;
    }
}
