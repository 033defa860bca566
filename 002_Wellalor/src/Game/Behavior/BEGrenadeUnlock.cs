/*
 * Pickup behavior: when the player's game object collides with it, the configured grenade mod is
 * unlocked in the player state and the pickup deactivates its own game object. Only the mod entry
 * ID is saved.
 */
using System;
using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    public class BEGrenadeUnlock : IBehavior
    {
        public static readonly string TypeCode = "BEGrenadeUnlock";
        public override string GetInstanceTypeCode() { return TypeCode; }


        #region Variables


        public string GrenadeModEntryID
        {
            get { return _GrenadeModEntryID; }
            set { _GrenadeModEntryID = value; }
        }
        /// <summary>
        /// Passed unchanged to UnlockGrenadeMod; defaults to an empty string.
        /// </summary>
        private string _GrenadeModEntryID = "";

        /// <summary>
        /// Set on first pickup so that later collisions unlock nothing more.
        /// </summary>
        bool _PickedUp = false;

        #endregion


        public BEGrenadeUnlock(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void OnCollide(CGameObject collisionObject)
        {
            // Only the global player object triggers the unlock; any other collider is ignored.
            if (collisionObject == Globals.PlayerGameObject && _PickedUp == false)
            {
                Globals.PlayerState.UnlockGrenadeMod(_GrenadeModEntryID);
                _PickedUp = true;
                _GameObject.Active = false;
            }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("GrenadeModEntryID", _GrenadeModEntryID);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load() == true)
            {
                if (PropertyStream.Check("GrenadeModEntryID", PropertyType.String)) { _GrenadeModEntryID = PropertyStream.Value_String; }
            }
        }
    }
}
