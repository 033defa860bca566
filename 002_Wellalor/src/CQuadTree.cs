/*
 * Stores objects in a quadtree keyed by rectangles, so area, ray and cone queries visit only cells
 * whose bounds pass the query's test. CQuadTree holds the root cell and the maximum depth.
 * Initialize must run first, because every call except Draw goes straight to Root. Each CCell
 * splits its bounds at an integer midpoint into four quadrants and creates children lazily as
 * inserts descend. Values are kept in each cell's own list. Gather calls collect cells, not
 * values, and Prune drops empty branches after removals.
 */
using System.Collections.Generic;
using System.Collections;

using Microsoft.Xna.Framework;

namespace Wellalor
{
    public class CQuadTree
    {
        public CCell Root = null;
        /// <summary>
        /// Deepest cell level. Cells at this depth store values without splitting, so a depth of 3
        /// allows levels 0 to 3 under and including the root.
        /// </summary>
        public int Depth = 0;

        /// <summary>
        /// Quadrant names give the X side and then the Y side. Their values 0 to 3 double as
        /// indices into CCell.Children, while None lies outside the range the child loops visit.
        /// </summary>
        public enum EDivision 
        {
            MinMin,
            MinMax,
            MaxMin,
            MaxMax,
            None = 255
        }

        public void Initialize(Rectangle InArea, int InDepth)
        {
            Depth = InDepth;
            Root = new CCell(this, 0, null, InArea);
        }

        public CCell Insert(Rectangle Key, object Value)
        {
            return Root.Insert(Key, Value);
        }

        public bool Remove(Rectangle Key, object Value)
        {
            return Root.Remove(Key, Value);
        }

        public bool Remove(object Value)
        {
            return Root.Remove(Value);
        }

        public void Prune()
        {
            Root.Prune();
        }

        /// <summary>
        /// Appends matching cells to the caller's list without clearing it and returns only how
        /// many were added: a list holding 5 that grows to 8 returns 3. Cells are added parent
        /// before child, whether or not they hold values.
        /// </summary>
        public int Gather(Rectangle Key, List<CCell> Cells)
        {
            int StartCount = Cells.Count;
            Root.Gather(Key, Cells);
            return( Cells.Count - StartCount );
        }

        /// <summary>
        /// Counts additions the same way as the rectangle overload, with the ray test deciding
        /// which cells are visited.
        /// </summary>
        public int Gather(Vector2 RayOrigin, Vector2 RayAxis, List<CCell> Cells)
        {
            int StartCount = Cells.Count;
            Root.Gather(RayOrigin, RayAxis, Cells);
            return(Cells.Count - StartCount);
        }

        /// <summary>
        /// Counts additions the same way as the rectangle overload, with the cone test deciding
        /// which cells are visited.
        /// </summary>
        public int Gather(Vector2 ConeOrigin, Vector2 ConeAxis, float ConeAngle, List<CCell> Cells)
        {
            int StartCount = Cells.Count;
            Root.Gather(ConeOrigin, ConeAxis, ConeAngle, Cells);
            return(Cells.Count - StartCount);
        }

        public void Draw()
        {
            if (Root != null)
            {
                Root.Draw();
            }
        }

        public class CCell
        {
            public CQuadTree Tree;
            /// <summary>
            /// Quadrant children indexed by EDivision. A slot is null until an insert needs that
            /// quadrant, and Prune sets it back to null once its subtree is empty.
            /// </summary>
            public CCell[] Children = new CCell[4];
            public int Depth;
            public CCell Parent;
            /// <summary>
            /// Values held by this cell itself: those that reached max depth here or fit no single
            /// quadrant. Removal matches entries by reference.
            /// </summary>
            public ArrayList ValueList = new ArrayList();

            public Point Min;
            public Point Max;
            /// <summary>
            /// Split point of the cell. Integer division truncates, so X from 0 to 101 gives Med.X
            /// 50, a low quadrant 50 wide and a high one 51 wide, with no gap between them.
            /// </summary>
            public Point Med;

            public Rectangle Area
            {
                // Built from Min and Max on each access, so Width and Height are always Max minus
                // Min.
                get { return new Rectangle(Min.X, Min.Y, Max.X - Min.X, Max.Y - Min.Y); }
            }

            public CCell(CQuadTree InTree, int InDepth, CCell InParent, Rectangle InArea)
            {
                Tree = InTree;
                Depth = InDepth;
                Parent = InParent;

                Min.X = InArea.Left;
                Min.Y = InArea.Top;
                Max.X = InArea.Right;
                Max.Y = InArea.Bottom;

                Med.X = (Min.X + Max.X) / 2;
                Med.Y = (Min.Y + Max.Y) / 2;
            }

            public bool Intersect(Rectangle Key)
            {
                return MathHelper.IntersectRectangleVsRectangle(Area, Key);
            }

            /// <summary>
            /// On each axis the Min side runs from Min to Med and the Max side from Med to Max. Any
            /// other division value yields an empty rectangle.
            /// </summary>
            private Rectangle GetDivisionArea(EDivision Division)
            {
                Rectangle DivisionArea = new Rectangle();
                switch (Division)
                {
                    case EDivision.MinMin: 
                        DivisionArea.X = Min.X; DivisionArea.Y = Min.Y;
                        DivisionArea.Width = Med.X - DivisionArea.X;
                        DivisionArea.Height = Med.Y - DivisionArea.Y;
                        break;
                    case EDivision.MinMax: 
                        DivisionArea.X = Min.X; DivisionArea.Y = Med.Y;
                        DivisionArea.Width = Med.X - DivisionArea.X;
                        DivisionArea.Height = Max.Y - DivisionArea.Y;
                        break;
                    case EDivision.MaxMin: 
                        DivisionArea.X = Med.X; DivisionArea.Y = Min.Y; 
                        DivisionArea.Width = Max.X - DivisionArea.X;
                        DivisionArea.Height = Med.Y - DivisionArea.Y;
                        break;
                    case EDivision.MaxMax: 
                        DivisionArea.X = Med.X; DivisionArea.Y = Med.Y; 
                        DivisionArea.Width = Max.X - DivisionArea.X;
                        DivisionArea.Height = Max.Y - DivisionArea.Y;
                        break;
                }
                return DivisionArea;
            }

            /// <summary>
            /// Returns the cell that took the value, or null when Key misses this cell's area and
            /// nothing was stored. Below max depth it tries the quadrants in index order, creating
            /// a child where needed. A key that no single quadrant accepts, such as one straddling
            /// Med, stays in this cell.
            /// </summary>
            public CCell Insert(Rectangle Key, object Value)
            {
                if (MathHelper.IntersectRectangleVsRectangle(Area, Key))
                {
                    // at max depth, store into list
                    if (Depth == Tree.Depth)
                    {
                        ValueList.Add(Value);
                        return this;
                    }

                    // else descend the tree
                    int MatchCount = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        Rectangle DivisionArea = GetDivisionArea((EDivision)i);
                        if (MathHelper.FullyContains(DivisionArea, Key) &&
                            MathHelper.CanFullyContain(DivisionArea, Key))
                        {
                            if (Children[(int)i] == null)
                            {
                                Children[(int)i] = new CCell(Tree, Depth + 1, this, DivisionArea);
                            }
                            CCell Result = Children[(int)i].Insert(Key, Value);
                            if (Result != null)
                            {
                                // The first child that stores the value ends the search, so one
                                // insert places the value in one cell.
                                return Result;
                            }
                        }
                    }

                    // if not contained in any smaller cell, store in current cell
                    if (MatchCount == 0)
                    {
                        ValueList.Add(Value);
                        return this;
                    }
                }
                return null;
            }

            /// <summary>
            /// Searches only cells whose area overlaps Key, so Key should cover the area the value
            /// was inserted with. It checks this cell's list before its children and returns true
            /// after the first reference match, leaving any other copies in place.
            /// </summary>
            public bool Remove(Rectangle Key, object Value)
            {
                if (MathHelper.IntersectRectangleVsRectangle(Area, Key))
                {
                    for (int i = 0; i < ValueList.Count; i++)
                    {
                        if (ValueList[i] == Value)
                        {
                            ValueList.RemoveAt(i);
                            i--;
                            return true;
                        }
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        if (Children[i] != null)
                        {
                            if (Children[i].Remove(Key, Value))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Walks the whole tree depth-first with no area test, for callers without the key. It
            /// removes only the first reference match.
            /// </summary>
            public bool Remove(object Value)
            {
                for (int i = 0; i < ValueList.Count; i++)
                {
                    if (ValueList[i] == Value)
                    {
                        ValueList.RemoveAt(i);
                        return true;
                    }
                }

                for (int i = 0; i < 4; i++)
                {
                    if (Children[i] != null)
                    {
                        if (Children[i].Remove(Value))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Works bottom-up: each child is pruned first and then dropped if nothing under it
            /// holds a value. The cell it is called on is never removed, so the root survives.
            /// </summary>
            public void Prune()
            {
                for (int i = 0; i < 4; i++)
                {
                    if (Children[i] != null)
                    {
                        Children[i].Prune();
                        if (Children[i].HasValues() == false)
                        {
                            Children[i] = null;
                        }
                    }
                }
            }

            /// <summary>
            /// True when this cell or any descendant holds a value, so one deep value keeps the
            /// whole chain of empty cells above it.
            /// </summary>
            public bool HasValues()
            {
                if (ValueList.Count > 0)
                    return true;

                for (int i = 0; i < 4; i++ )
                {
                    if( Children[i] != null )
                    {
                        if (Children[i].HasValues())
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Adds this cell and recurses only on overlap, so a missed cell skips its whole
            /// subtree. Callers must read each returned cell's ValueList themselves.
            /// </summary>
            public void Gather(Rectangle Key, List<CCell> Cells)
            {
                if (MathHelper.IntersectRectangleVsRectangle(Area, Key))
                {
                    Cells.Add(this);

                    for (int i = 0; i < 4; i++)
                    {
                        if (Children[i] != null)
                        {
                            Children[i].Gather(Key, Cells);
                        }
                    }
                }
            }

            public void Gather(Vector2 RayOrigin, Vector2 RayAxis, List<CCell> Cells)
            {
                // The ray test fills these distances, but only its hit or miss result is used
                // here.
                float Distance1 = 0.0f;
                float Distance2 = 0.0f;
                if (MathHelper.IntersectRayVsRectangle(RayOrigin, RayAxis, Area, ref Distance1, ref Distance2))
                {
                    Cells.Add(this);

                    for (int i = 0; i < 4; i++)
                    {
                        if (Children[i] != null)
                        {
                            Children[i].Gather(RayOrigin, RayAxis, Cells);
                        }
                    }
                }
            }

            public void Gather(Vector2 ConeOrigin, Vector2 ConeAxis, float ConeAngle, List<CCell> Cells)
            {
                // The cone test's output values are discarded; only its hit or miss result decides
                // inclusion.
                Vector2 OutIntersection = Vector2.Zero;
                float OutNearDistance = 0.0f;
                float OutFarDistance = 1.0f;

                if (MathHelper.IntersectConeVsRectangle(ConeOrigin, ConeAxis, ConeAngle, Area, ref OutIntersection, ref OutNearDistance, ref OutFarDistance))
                {
                    Cells.Add(this);

                    for (int i = 0; i < 4; i++)
                    {
                        if (Children[i] != null)
                        {
                            Children[i].Gather(ConeOrigin, ConeAxis, ConeAngle, Cells);
                        }
                    }
                }
            }

            public void Draw()
            {
                // Tints each cell by depth: blue is Depth times 24, so a depth 3 cell gets 72, and
                // alpha is fixed at 32.
                Color DrawColor = Color.Orange;
                DrawColor.B = (byte)(Depth * 24);
                DrawColor.A = (byte)32;

                // Every existing cell is drawn, whether or not it holds values.
                Graphics.SceneDrawer.AddRectangle(Area, DrawColor);

                for (int i = 0; i < 4; i++)
                {
                    if (Children[i] != null)
                    {
                        Children[i].Draw();
                    }
                }
            }
        }
    }
}
