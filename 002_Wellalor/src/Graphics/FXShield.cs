/*
 * Draws an energy shield as a grid of staggered, pincushion-distorted quads around a game object.
 * The constructor builds the cells once. Update eases the displayed strength toward Strength and
 * lowers each cell's Ping. PingFromDirection raises Ping on cells facing a given direction. Draw
 * sends each visible cell to SceneDrawer as a refraction quad, plus an additive blue quad that
 * drifts outward while the cell is pinged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wellalor.Game;
using Wellalor.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Wellalor.Graphics
{
    class FXShield
    {
        /// <summary>
        /// One quad of the shield. Origin is its distorted centre scaled by Size, OriginNormalized
        /// is the unit direction of that centre, DepthBias is a small depth offset that grows with
        /// distance from the middle, and Ping is the cell's current flash level.
        /// </summary>
        public class CCell
        {
            public Vector2 Origin;
            public Vector2 OriginNormalized;
            public VertexPositionColorTexture[] Vertices;
            public float DepthBias = 0;
            public float Ping = 0;
            public float Dialation = 0.3f;
        }

        public Texture2D Texture;

        public float Strength = 0;
        private float _StrengthAnimated = 0;
        public Color Color = Color.White;
        public float Scale = 1.0f;
        public float Depth = 0.4f;

        private CCell[] _CellArray;

        private static Vector2 Pincushion(Vector2 v)
        {
            // Scales v by 1 - 3.1·|v|², pulling points in more the farther out they are. For
            // example, (0.2, 0) has |v|² 0.04 and becomes (0.1752, 0).
            return v - v * (v.LengthSquared() * 3.1f);
        }

        private static Vector3 Pincushion(Vector3 v)
        {
            return v - v * (v.LengthSquared() * 3.1f);
        }

        public FXShield(int Rows, int Size)
        {
            List<CCell> CellList = new List<CCell>();

            // Cell size in normalized units; Rows 4 gives 0.25.
            float cs = 1.0f / (float)Rows;

            float yAdvance;

            float y = -0.31f;

            // Builds Rows + 2 rows, each half a cell lower than the last. Each row has Rows / 2
            // cells, and odd rows that are neither first nor last get one more cell and start 0.75
            // cells further left. With Rows 4 the counts per row are 2, 3, 2, 3, 2, 2.
            for (int r = 0; r < Rows + 2; r++)
            {

                int RowSize = Rows / 2;
                // yAdvance holds the x position of the current cell. It starts at -0.305 and steps
                // 1.5 cells right per cell.
                yAdvance = -0.305f;

                if (r == 0)
                {
                }
                else if (r == Rows + 1)
                {
                }
                else if (r % 2 == 1)
                {
                    RowSize++;
                    yAdvance -= (cs + cs * 0.5f) * 0.5f;
                }

                for (int i = 0; i < RowSize; i++)
                {
                    FXShield.CCell newCell = new FXShield.CCell();

                    newCell.OriginNormalized.X = yAdvance + cs * 0.5f;
                    newCell.OriginNormalized.Y = y + cs * 0.5f;
                    // The centre gets the same distortion as the corners and is then scaled by
                    // Size into Origin.
                    newCell.OriginNormalized = FXShield.Pincushion(newCell.OriginNormalized);
                    newCell.DepthBias = newCell.OriginNormalized.Length() * 0.001f;
                    newCell.Origin = newCell.OriginNormalized * Size;
                    // Normalized only after Origin has been taken from it, so Origin keeps the
                    // distance while OriginNormalized keeps only the direction.
                    newCell.OriginNormalized.Normalize();

                    newCell.Vertices = new VertexPositionColorTexture[4];

                    // Corners are (x, y), (x + cs, y), (x, y + cs) and (x + cs, y + cs), matched
                    // to texture coordinates (0,0), (1,0), (0,1) and (1,1).
                    newCell.Vertices[0].Position = FXShield.Pincushion(new Vector3(yAdvance, y, 0)) * Size;
                    newCell.Vertices[0].Color = Color.White;
                    newCell.Vertices[0].TextureCoordinate = new Vector2(0, 0);
                    newCell.Vertices[1].Position = FXShield.Pincushion(new Vector3(yAdvance + cs, y, 0)) * Size;
                    newCell.Vertices[1].Color = Color.White;
                    newCell.Vertices[1].TextureCoordinate = new Vector2(1, 0);
                    newCell.Vertices[2].Position = FXShield.Pincushion(new Vector3(yAdvance, y + cs, 0)) * Size;
                    newCell.Vertices[2].Color = Color.White;
                    newCell.Vertices[2].TextureCoordinate = new Vector2(0, 1);
                    newCell.Vertices[3].Position = FXShield.Pincushion(new Vector3(yAdvance + cs, y + cs, 0)) * Size;
                    newCell.Vertices[3].Color = Color.White;
                    newCell.Vertices[3].TextureCoordinate = new Vector2(1, 1);

                    CellList.Add(newCell);

                    yAdvance += cs + cs * 0.5f;
                }

                y += cs * 0.5f;
            }

            _CellArray = CellList.ToArray();
        }

        public void Update(float DeltaTime)
        {
            // Animate the strength variables
            if (Strength > _StrengthAnimated)
            {
                // A rising Strength is approached gradually, with a step of DeltaTime × 20 passed
                // to Traverse. A falling Strength takes effect at once.
                _StrengthAnimated = MathHelper.Traverse(_StrengthAnimated, Strength, DeltaTime * 20.0f);
            }
            else
            {
                _StrengthAnimated = Strength;
            }

            // Update the individual cells
            for (int i = 0; i < _CellArray.Length; i++)
            {
                // Ping drops by DeltaTime on each update, and the result goes through Saturate.
                _CellArray[i].Ping = MathHelper.Saturate(_CellArray[i].Ping - DeltaTime);
            }
        }

        public void Draw(CGameObject GameObject)
        {
            CCell Cell;

            // Tint factor for cells that are not pinged: 5% of the animated strength.
            float PingStrength = _StrengthAnimated * 0.05f;

            for (int i = 0; i < _CellArray.Length; i++)
            {
                Cell = _CellArray[i];

                // This local Strength hides the field. A cell shows at the larger of the shield's
                // animated strength and its own Ping.
                float Strength = MathHelper.Max(_StrengthAnimated, Cell.Ping);

                if (Strength > 0)
                {
                    Color c = this.Color;
                    // Alpha is 150 at strength 1; strength 0.5 gives 75.
                    c.A = (byte)(Strength * 150f);
                    // Dialation is 1 - Ping². A fresh ping of 1 gives 0 and Ping 0.5 gives 0.75.
                    // The blue quad therefore starts in place at Scale, then moves up to 10 units
                    // outward and grows toward Scale + 1 as the ping fades.
                    float Dialation = 1.0f - Cell.Ping * Cell.Ping;
                    if (Cell.Ping != 0)
                    {
                        // Drawn with additive blending, tinted blue in proportion to Ping, at 0.05
                        // less depth than the cell's refraction quad.
                        SceneDrawer.AddQuad(
                            EBlendMode.Add,
                            this.Texture,
                            Cell.Vertices,
                            GameObject.LocationWorld + Cell.OriginNormalized * 10.0f * Dialation,
                            Color.Blue*Cell.Ping,
                            GameObject.Scene.Camera.RotationRadians + GameObject.RotationWorld,
                            Cell.Origin,
                            Scale + Dialation,
                            Depth + Cell.DepthBias - 0.05f);
                    }
                    // The tint is scaled by the larger of Ping and PingStrength, so cells that are
                    // not pinged still refract faintly.
                    c *= MathHelper.Max(Cell.Ping, PingStrength);
                    // Rotation adds the camera's rotation to the object's world rotation, so
                    // GameObject.Scene.Camera must be set when Draw runs.
                    SceneDrawer.AddQuad(
                        EBlendMode.Refract,
                        this.Texture,
                        Cell.Vertices,
                        GameObject.LocationWorld,
                        c,
                        GameObject.Scene.Camera.RotationRadians + GameObject.RotationWorld,
                        Cell.Origin,
                        Scale * Strength,
                        Depth + Cell.DepthBias);


                }
            }
        }

        /// <summary>
        /// Direction is compared with OriginNormalized, so it belongs in the same unit-direction
        /// space. Between two unit vectors the distance lies from 0 to 2.
        /// </summary>
        public void PingFromDirection(Vector2 Direction)
        {
            CCell Cell;

            for (int i = 0; i < _CellArray.Length; i++)
            {
                Cell = _CellArray[i];

                // A cell facing Direction gets Saturate(1.5) × Strength, and one facing directly
                // away gets Saturate(-0.5) × Strength. The target Strength is used here, not the
                // animated value.
                float Ping = MathHelper.Saturate(1.5f - (Cell.OriginNormalized - Direction).Length()) * Strength;
                // Pings only rise here; Update is what lowers them.
                Cell.Ping = MathHelper.Max(Cell.Ping, Ping);
            }
        }
    }
}
