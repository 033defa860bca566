/*
 * Turns a game object into a one-time weapon pickup. Start marks the object as a pickup collider
 * and caches the database entry. Each update checks whether the object's world collision box
 * overlaps the player's. On the first overlap, an ID found in the weapon database is unlocked in
 * the player state and equipped, and the object is then deactivated. Only the weapon ID goes
 * through the property stream.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Data;
using Wellalor.Game.Database;

namespace Wellalor.Game.Behavior
{
    public class BEWeaponUnlock : IBehavior
    {
        /// <summary>
        /// Returned by GetInstanceTypeCode to identify this behavior type.
        /// </summary>
        public static readonly string TypeCode = "BEWeaponUnlock";

        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        private string _WeaponEntryID;
        private CWeaponEntry _WeaponEntry;


        private bool _PickedUp = false;
        [System.ComponentModel.Description("The WeaponEntryID of the weapon in the database that this weapon unlock references.")]
        public string WeaponEntryID { get { return _WeaponEntryID; } set { _WeaponEntryID = value; Start(); } }

        public BEWeaponUnlock(CGameObject baseObj) : base(baseObj) { }
        public override void Start()
        {
            _GameObject.CollisionType = ECollisionType.Pickup;
            _WeaponEntry = Globals.WeaponDatabase.FindWeaponEntry(_WeaponEntryID);
        }
        public override void Update(GameTime gameTime)
        {
            // The flag limits the pickup to one trigger, even while the player stays overlapping.
            if (!_PickedUp)
            {
                if (_GameObject.CollisionBoxWorld.Intersects(Globals.PlayerGameObject.CollisionBoxWorld))
                {
                    // An ID missing from the dictionary still consumes the pickup below, but
                    // unlocks and equips nothing.
                    if (Globals.WeaponDatabase.WeaponEntryDictionary.ContainsKey(_WeaponEntryID))
                    {
                        if (Globals.PlayerControllerBehavior != null && Globals.PlayerControllerBehavior.EquippedWeapon != null)
                        {
                            // Sounds of the weapon being replaced are stopped before the new one
                            // is equipped.
                            Globals.PlayerControllerBehavior.EquippedWeapon.StopAllSounds();
                        }

                        Globals.PlayerState.UnlockWeapon(_WeaponEntryID);
                        Globals.PlayerControllerBehavior.SetEquippedWeapon(_WeaponEntryID);
                    }
                    _PickedUp = true;
                    _GameObject.Active = false;
                }
            }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("WeaponEntryID", _WeaponEntryID);
            // Closes this behavior's block of properties in the stream.
            PropertyStream.Save_Done();
        }
        public override void Load(CPropertyStream PropertyStream)
        {
            // Entries whose name or type is not WeaponEntryID as a string are read and ignored.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("WeaponEntryID", PropertyType.String)) _WeaponEntryID = PropertyStream.Value_String;
            }
        }
    }
}
