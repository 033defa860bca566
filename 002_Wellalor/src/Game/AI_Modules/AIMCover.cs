/*
 * Makes an enemy stop and hold still at a cover point. OnCollide starts cover when the enemy
 * touches an object carrying a BECoverPoint, has a current target more than 100 units beyond the
 * covered side, and wins a random roll against the cover chance. It then records the cover point
 * and the enemy's position. Each Update re-checks those conditions, passes the result to the
 * controller's TakingCover flag, and freezes movement while cover holds. Only the chance is saved
 * and loaded; cover state always starts empty.
 */
using System;

using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;
using Wellalor.Data;

namespace Wellalor.Game.AI_Modules
{
internal class AIMCover : IAIModule
{
    // code
    public static readonly string TypeCode = "AIMCover";
    public override string GetInstanceTypeCode() { return TypeCode; }

    // variables

    private bool _TakingCover;

    /// <summary>
    /// Compared against Random.NextDouble(), which lies in [0, 1). A value of 0.25 takes cover on
    /// roughly one touch in four, and 1 or more takes cover on every qualifying touch.
    /// </summary>
    private float _CoverPrecent;
    public float CoverChance
    {
        get { return _CoverPrecent; }
        set { _CoverPrecent = value; }
    }

    private BECoverPoint _CurrentCover;

    private Vector2 _CoverLocation;

    // code code

    public AIMCover()
        : base()
    {
        // OnCollide acts only when the controller's Active equals this value, so only active
        // controllers take cover.
        activeType = true;
    }

    public override void Update(GameTime gameTime, BEEnemyController tController)
    {
        // check if taking cover and worth taking cover
        if (_TakingCover && _CurrentCover != null)
        {

            // verify the target is in line with the cover obstructor
            if (tController.SensorModule.CurrentTarget != null)
            {
                if (tController.SensorModule.CurrentTarget.Active)
                {
                    // Same side test as OnCollide, but inclusive, so cover ends once the target
                    // comes within 100 units. With LeftCover and the enemy at X 500, a target at
                    // 400 ends cover and one at 399 keeps it.
                    if (_CurrentCover.LeftCover && tController.GameObject.LocationWorld.X - 100 <= tController.SensorModule.CurrentTarget.LocationWorld.X)
                        _TakingCover = false;
                    else if (_CurrentCover.RightCover && tController.GameObject.LocationWorld.X + 100 >= tController.SensorModule.CurrentTarget.LocationWorld.X)
                        _TakingCover = false;
                }
                else _TakingCover = false;
            }
            else _TakingCover = false;

            // Exact vector equality, so any change in LocationWorld since cover began ends it.
            if (_CoverLocation != tController.GameObject.LocationWorld) _TakingCover = false;
        }
        // Written every frame, so the controller sees false on the first frame any check fails.
        tController.TakingCover = _TakingCover;
        // With no cover point, the checks above are skipped until a new collision sets one.
        if (!_TakingCover) _CurrentCover = null;
        else
        {
            // Keeping the enemy still keeps LocationWorld equal to _CoverLocation; any drift would
            // end cover next frame through the equality check.
            tController.MovementVector = Vector2.Zero;
            tController.MoveOverride = true;
        }
    }

    public override void OnCollide(CGameObject collideObject, BEEnemyController tController)
    {
        // cover point
        BECoverPoint cp = collideObject.FindBehavior(BECoverPoint.TypeCode) as BECoverPoint;
        CGameObject target = tController.SensorModule.CurrentTarget;
        // Needs both a cover point on the touched object and a current target; otherwise nothing
        // changes.
        if (cp != null && target != null)
        {
            // correct controller
            if (tController.Active == activeType)
            {
                // check if it needs correct side
                if (cp.LeftCover && tController.GameObject.LocationWorld.X - 100 > target.LocationWorld.X)
                {
                    // evaluate whether to take cover
                    if (Globals.Random.NextDouble() <= _CoverPrecent)
                    {
                        _TakingCover = true;
                        _CurrentCover = cp;
                        // Snapshot that Update compares against each frame.
                        _CoverLocation = tController.GameObject.LocationWorld;
                    }
                }
                else if (cp.RightCover && tController.GameObject.LocationWorld.X + 100 < target.LocationWorld.X)
                {
                    // evaluate whether to take cover
                    if (Globals.Random.NextDouble() <= _CoverPrecent)
                    {
                        _TakingCover = true;
                        _CurrentCover = cp;
                        _CoverLocation = tController.GameObject.LocationWorld;
                    }
                }
            }
        }
    }

    public override void Save(CPropertyStream PropertyStream)
    {
        // Only the chance is written; the cover point, location and flag are runtime state.
        PropertyStream.Save_Float32("CoverPrecent", _CoverPrecent);
        PropertyStream.Save_Done();
    }

    public override void Load(CPropertyStream PropertyStream)
    {
        // Reads properties until the stream ends; names other than CoverPrecent are passed over.
        while (PropertyStream.Load())
        {
            if (PropertyStream.Check("CoverPrecent", PropertyType.Float32)) _CoverPrecent = PropertyStream.Value_Float32;
        }
    }
}
}
