/*
 * Slides a named descendant of the enemy's object out while the controller is assaulting and back
 * when it is not. Start searches the owner's child tree for the extender and records its local
 * Location as the origin; until that succeeds, Update does nothing. Each frame, the extender moves
 * by ExtendDistance scaled by elapsed milliseconds over ExtendRate, or back by RetractRate. It
 * stops once its X passes origin plus distance, or returns to origin. Only X decides when it
 * stops; Y moves in proportion.
 */
using System;

using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;
using Wellalor.Data;

namespace Wellalor.Game.AI_Modules
{
internal class AIMProject : IAIModule
{
    // code
    public static readonly string TypeCode = "AIMProject";
    public override string GetInstanceTypeCode() { return TypeCode; }

    // variables
    private float _ExtendRate;
    /// <summary>
    /// Milliseconds for a full extension. With distance (100, 0), rate 500 and a 16 ms frame, each
    /// step adds 16/500 × 100 = 3.2 units, about 32 frames in all.
    /// </summary>
    public float ExtendRate
    {
        get { return _ExtendRate; }
        set { _ExtendRate = value; }
    }

    /// <summary>
    /// Milliseconds for a full retraction, used the same way as ExtendRate.
    /// </summary>
    private float _RetractRate;
    public float RetractRate
    {
        get { return _RetractRate; }
        set { _RetractRate = value; }
    }

    /// <summary>
    /// Null until Start finds a match; Update is a no-op while it is null.
    /// </summary>
    private CGameObject _Extender;

    private Vector2 _ExtendDistance;
    /// <summary>
    /// Offset from the origin at full extension, in the extender's local space.
    /// </summary>
    public Vector2 ExtendDistance
    {
        get { return _ExtendDistance; }
        set { _ExtendDistance = value; }
    }

    /// <summary>
    /// Extender's Location when found; it is the retract target and the base of the extend target.
    /// </summary>
    private Vector2 _Origin;

    /// <summary>
    /// Matched against each child's Name by exact string equality.
    /// </summary>
    private string _ExtenderName;
    public string ExtenderName
    {
        get { return _ExtenderName; }
        set { _ExtenderName = value; }
    }

    // load and save

    public override void Save(CPropertyStream PropertyStream)
    {
        // Written as a float2 and read back with AsVector2.
        PropertyStream.Save_Float32x2("ExtendDistance", new float2(_ExtendDistance));
        PropertyStream.Save_Float32("ExtendRate", _ExtendRate);
        PropertyStream.Save_Float32("RetractRate", _RetractRate);
        PropertyStream.Save_String("ExtenderName", _ExtenderName);
        PropertyStream.Save_Done();
    }

    public override void Load(CPropertyStream PropertyStream)
    {
        while (PropertyStream.Load())
        {
            if (PropertyStream.Check("ExtendRate", PropertyType.Float32)) _ExtendRate = PropertyStream.Value_Float32;
            else if (PropertyStream.Check("RetractRate", PropertyType.Float32)) _RetractRate = PropertyStream.Value_Float32;
            else if (PropertyStream.Check("ExtendDistance", PropertyType.Float32x2)) _ExtendDistance = PropertyStream.Value_Float32x2.AsVector2();
            else if (PropertyStream.Check("ExtenderName", PropertyType.String)) _ExtenderName = PropertyStream.Value_String;
        }
    }

    // code code

    public AIMProject()
        : base()
    {
        activeType = true;
        // A zero X means Update never moves the extender.
        _ExtendDistance = Vector2.Zero;
    }

    public override void Start()
    {
        // Runs once, so an extender added to the tree later is not picked up.
        SearchForExtender(GameObject);
    }

    public override void Update(GameTime gameTime, BEEnemyController tController)
    {
        if (_Extender != null)
        {
            if (tController.IsAssaulting)
            {
                // Direction is taken from the sign of distance X, so the part stops
                // once it passes the extended X position; when that distance is exactly zero it never
                // moves.
                if ((_ExtendDistance.X < 0 && _Extender.Location.X > _Origin.X + _ExtendDistance.X)
                || (_ExtendDistance.X > 0 && _Extender.Location.X < _Origin.X + _ExtendDistance.X))
                {
                    // The step is not clamped, so the last one can carry the extender past the
                    // target by up to one step before the test stops it.
                    _Extender.Location += _ExtendDistance * (gameTime.ElapsedGameTime.Milliseconds / _ExtendRate);
                }
            }
            else
            {
                // Mirror of the extend test: it moves back only while X is still on the extended
                // side of the origin.
                if ((_ExtendDistance.X < 0 && _Extender.Location.X < _Origin.X)
                    || (_ExtendDistance.X > 0 && _Extender.Location.X > _Origin.X))
                {
                    _Extender.Location -= _ExtendDistance * (gameTime.ElapsedGameTime.Milliseconds / _RetractRate);
                }
            }
        }
    }

    /// <summary>
    /// Depth-first search. break ends only the loop where the match was found, so siblings later in
    /// outer loops are still searched, and a later match replaces the earlier one.
    /// </summary>
    private void SearchForExtender(CGameObject BaseObject)
    {
        if (BaseObject.Children != null)
        {
            foreach (CGameObject testObject in BaseObject.Children)
            {
                if (testObject.Name == ExtenderName)
                {
                    _Extender = testObject;
                    // Uses local Location, the same field Update moves, rather than LocationWorld.
                    _Origin = testObject.Location;
                    break;
                }
                else
                {
                    SearchForExtender(testObject);
                }
            }
        }
    }
}
}
