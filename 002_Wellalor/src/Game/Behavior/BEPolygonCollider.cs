/*
 * Gives its object a polygon outline made of contact points, stored as offsets from the object's
 * world position. Start marks the object as an obstructor and sets its CollisionBox to the points'
 * axis-aligned bounds. Draw shows the closed outline only in debug mode. Save and Load keep the
 * points as a counted list of float2 values. By default there is one point at the origin, which
 * gives a zero-sized box.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
internal class BEPolygonCollider : IBehavior
{
    // code
    public static readonly string TypeCode = "BEPolygonCollider";
    public override string GetInstanceTypeCode() { return TypeCode; }

    /// <summary>
    /// Offsets that Draw adds to LocationWorld; the polygon is closed from the last point back to
    /// the first.
    /// </summary>
    private Vector2[] _ContactPoints;
    public Vector2[] ContactPoints
    {
        get { return _ContactPoints; }
        set { _ContactPoints = value; }
    }

    public BEPolygonCollider(CGameObject tempObj) : base(tempObj)
    {
        // points
        _ContactPoints = new Vector2[1];
        _ContactPoints[0] = Vector2.Zero;
    }

    public override void Start()
    {
        _GameObject.CollisionType = ECollisionType.Obstructor;

        // Seeds that the first point overwrites. With an empty array the loop never runs and the
        // box becomes X 1, Y 1, width -1, height -1.
        float left = 1;
        float right = 0;
        float top = 1;
        float bottom = 0;

        for (int i = 0; i < _ContactPoints.Length; i++)
        {
            Vector2 p = _ContactPoints[i];
            if (i == 0)
            {
                left = p.X;
                right = p.X;
                top = p.Y;
                bottom = p.Y;
            }
            else
            {
                if (p.X > right) right = p.X;
                if (p.X < left) left = p.X;
                // Y grows downward here, so bottom tracks the largest Y and top the smallest.
                if (p.Y > bottom) bottom = p.Y;
                if (p.Y < top) top = p.Y;
            }
        }
        // Int casts truncate toward zero. Points (-10.5, 0) and (20.7, 30) give X -10, width
        // (int)31.2 = 31, Y 0, height 30.
        _GameObject.CollisionBox = new Rectangle((int)left, (int)top, (int)(right - left), (int)(bottom - top));
    }

    public override void Update(GameTime gameTime)
    {
        // Do nothing
    }

    public override void Draw()
    {
        if (!Globals.DrawDebug) return;
        // A line needs two points.
        if (_ContactPoints.Length < 2) return;

        Vector2 World = _GameObject.LocationWorld;
        Vector2 p1, p2;

        // Joins each point to the next; the segment from the last point back to the first is added
        // after the loop.
        int loopCount = _ContactPoints.Length - 1;
        for (int i = 0; i < loopCount; i++)
        {
            p1 = _ContactPoints[i] + World;
            p2 = _ContactPoints[i + 1] + World;
            Graphics.SceneDrawer.AddLine(p1, p2, Color.Orange);
        }
        p1 = _ContactPoints[0] + World;
        p2 = _ContactPoints[_ContactPoints.Length - 1] + World;
        Graphics.SceneDrawer.AddLine(p1, p2, Color.Orange);
    }

    public override void Save(Data.CPropertyStream PropertyStream)
    {
        // Count header first, then one float2 per point, closed by the list end and the stream
        // end.
        PropertyStream.Save_List("ContactPoints", _ContactPoints.Length);
        foreach (Vector2 p in _ContactPoints)
        {
            PropertyStream.Save_Float32x2("ContactPoint", new float2(p.X, p.Y));
        }
        PropertyStream.Save_List_Done();
        PropertyStream.Save_Done();
    }

    public override void Load(Data.CPropertyStream PropertyStream)
    {
        while (PropertyStream.Load())
        {
            if (PropertyStream.Check("ContactPoints", Data.PropertyType.List))
            {
                PropertyStream.HandleListBegin();
                uint count = PropertyStream.GetListCount();
                // Replaces the default single point. An element whose name or type does not match
                // stays Vector2.Zero.
                _ContactPoints = new Vector2[count];
                for (int i = 0; i < count; i++)
                {
                    // Each list element takes exactly one Load call, so the count must match the
                    // elements written.
                    PropertyStream.Load();
                    if (PropertyStream.Check("ContactPoint", Data.PropertyType.Float32x2))
                        _ContactPoints[i] = PropertyStream.Value_Float32x2.AsVector2();
                }
                PropertyStream.HandleListEnd();
            }
        }
    }
}
}
