/*
 * Holds the figures for one hit of damage: who dealt it, the team and ally team, amount, armor
 * penetration, stun time, and an optional projectile, element and ammo type. The three
 * constructors fill the same core fields, and each of the last two sets one extra field. Every
 * field is public and can be changed after construction.
 */
using System;
using Wellalor.Game.Behavior;

namespace Wellalor.Game
{
    public class CDamageUnit
    {
        public BECharacter Character;
        public EDamageType Type;
        public String Team;
        public String AllyTeam;
        public float Amount;
        public float ArmorPenetrationPercent;
        public float StunTime;
        /// <summary>
        /// No constructor sets this, so it stays null unless a caller assigns it after building the
        /// unit.
        /// </summary>
        public BEProjectile ProjectileBehavior;
        /// <summary>
        /// Only the third constructor replaces this default, so units built by the other two report
        /// no element.
        /// </summary>
        public EElementType EType = EElementType.None;
        /// <summary>
        /// Only the second constructor replaces this empty default.
        /// </summary>
        public string AmmoType = "";

        public CDamageUnit(BECharacter Character, string Team, string AllyTeam, float Amount, EDamageType Type, float ArmorPenetrationPercent, float tStunTime)
        {
            this.Character = Character;
            this.Type = Type;
            this.Team = Team;
            this.AllyTeam = AllyTeam;
            this.Amount = Amount;
            this.ArmorPenetrationPercent = ArmorPenetrationPercent;
            // The stun time argument is stored as given, with no clamping, so zero or negative
            // values pass through unchanged.
            this.StunTime = tStunTime;
        }

        public CDamageUnit(BECharacter Character, string Team, string AllyTeam, float Amount, EDamageType Type, float ArmorPenetrationPercent, float tStunTime, string ammo)
        {
            this.Character = Character;
            this.Type = Type;
            this.Team = Team;
            this.AllyTeam = AllyTeam;
            this.Amount = Amount;
            this.ArmorPenetrationPercent = ArmorPenetrationPercent;
            this.StunTime = tStunTime;
            this.AmmoType = ammo;
        }

        public CDamageUnit(BECharacter Character, string Team, string AllyTeam, float Amount, EDamageType Type, float ArmorPenetrationPercent, float tStunTime, EElementType tEType)
        {
            this.Character = Character;
            this.Type = Type;
            this.Team = Team;
            this.AllyTeam = AllyTeam;
            this.Amount = Amount;
            this.ArmorPenetrationPercent = ArmorPenetrationPercent;
            this.StunTime = tStunTime;
            this.EType = tEType;
        }
    }
}
