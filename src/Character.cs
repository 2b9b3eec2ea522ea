/*
 * Holds the player's state: inventory and gold, experience and level, skill levels, quests,
 * one-time flags, movement limits and the weapon set. The equipped weapon is an integer index,
 * cycled with wraparound by NextWeapon and PreviousWeapon. It is cast back to a WeaponID to key
 * the Weapons dictionary, so the keys must run from 0 to Weapons.Count - 1. Weapon is a plain
 * record of one weapon's name, icon, cooldown, damage, bullets per shot and special effect.
 */
using System;
using System.Collections.Generic;

namespace BrothersForeverNS
{
    /// <summary>
    /// The player.
    /// </summary>
    public class Character : Agent
    {
        public Inventory Inventory = new Inventory(0);
        public int XP;
        public int NewLevelXP = 100;
        public int Level = 1;
        public int GrowthPoints;
        public Dictionary<Skill, int> SkillLevels = new Dictionary<Skill, int>();
        public int equippedWeaponID = (int)WeaponID.Pistol;
        public List<Quest> Quests = new List<Quest>();
        public List<string> Onetimes = new List<string>();
        public float MaxVitesse = 8f;
        public float MaxRunVitesse = 14f;
        public float CriticalHPlevel = 3f;
        public int CriticalAmmoLevel = 20;
        public Dictionary<WeaponID, Weapon> Weapons;

        public Character(Dictionary<WeaponID, Weapon> weapons = null)
        {
            Weapons = weapons;
            Ammo = 100;
            // Health and Damage start at level 1; other skills get no entry.
            SkillLevels.Add(Skill.Health, 1);
            SkillLevels.Add(Skill.Damage, 1);
        }

        /// <summary>
        /// Player.Gold and Player.Inventory.Gold are one value.
        /// </summary>
        public int Gold
        {
            get { return Inventory.Gold; }
            set { Inventory.Gold = value; }
        }

        public Weapon EquippedWeapon
        {
            // Dictionary indexing throws if Weapons lacks the key.
            get { return Weapons[(WeaponID)equippedWeaponID]; }
        }

        public void NextWeapon()
        {
            // With three weapons, 0 goes to 1, and 2 wraps back to 0.
            equippedWeaponID = (equippedWeaponID + 1) % Weapons.Count;
        }

        public void PreviousWeapon()
        {
            // Adding Count - 1 instead of subtracting 1 keeps the dividend non-negative. From 0
            // with three weapons, (0 + 3 - 1) % 3 = 2.
            equippedWeaponID = (equippedWeaponID + Weapons.Count - 1) % Weapons.Count;
        }

        public Quest GetQuest(string id)
        {
            // Linear search: the first quest with the ID wins, and null is returned if none
            // matches.
            foreach (Quest q in Quests)
            {
                if (q.ID == id)
                    return q;
            }
            return null;
        }
    }

    public class Weapon
    {
        public string Name;
        public Texture2DID Icon;
        public TimeSpan Cooldown;
        public float Damage;
        public int BulletsPerShot;
        public WeaponSpecialEffect SpecialEffect;

        public Weapon(string name, Texture2DID icon, TimeSpan cooldown, float damage, int bulletsPerShot, WeaponSpecialEffect specialEffect)
        {
            Name = name;
            Icon = icon;
            Cooldown = cooldown;
            Damage = damage;
            BulletsPerShot = bulletsPerShot;
            SpecialEffect = specialEffect;
        }

        public string DisplayName
        {
            // Uses the DisplayName of an Item made from the weapon's Name.
            get { return new Item(Name).DisplayName; }
        }
    }
}
