/*
 * Skill-tree node for an interface scene. Each node shows one skill from the skill database, links
 * itself to up to three parent nodes found by game object name, and lets the player spend
 * UpgradeNode items to unlock the skill. Start resolves the skill entry, icon, collision box and
 * parent links, adding this node to each parent's child list. OnInput opens a confirmation box and
 * sets _WaitingForDialog; Update polls that box, applies the purchase on Okay, and refreshes the
 * unlocked flag from the player state every frame. Draw tints the icon by state and, when the node
 * is highlighted, draws a tooltip panel with the cost and requirements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Wellalor.Data;
using Wellalor.Manager;
using Wellalor.Graphics;
using Wellalor.State;
using Wellalor.Interface;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Wellalor.Game.Database;

namespace Wellalor.Game.Behavior
{
    public class BESkillNode : IBehavior
    {
        public static readonly string TypeCode = "BESkillNode";
        public override string GetInstanceTypeCode() { return TypeCode; }

        #region Public Fields

        private string _SkillID; // The SkillEntry that this is associated with.
        /// <summary>
        /// Set by the SkillID setter; null when the ID isn't found in the database, in which case
        /// no icon is loaded and Draw shows nothing.
        /// </summary>
        private CSkillEntry _SkillEntry;
        private Texture2D _Texture_Icon;     // The icon for the skill.
        private Texture2D _Texture_ItemSelector;
        private Rectangle _Texture_ItemSelector_Edges = new Rectangle(90, 90, 90, 90);
        private Texture2D _DialogFrameTexture;

        [Browsable(false)]
        public CSkillEntry SkillEntry { get { return _SkillEntry; } }

        [Browsable(false)]
        public bool HasParents { get { return (_ParentA != "" || _ParentB != "" || _ParentC != ""); } }

        [Browsable(false)]
        public bool Unlocked { get { return _Unlocked; } }

        [Browsable(false)]
        public bool Unlockable
        {
            get
            {
                if (HasParents == true)
                {
                    bool A = false;
                    if (_ParentA != "")
                    {
                        if (Globals.PlayerState.GetSkillUnlock(_ParentA) != null) { A = true; } else { A = false; }
                    }
                    else { A = true; }
                    bool B = false;
                    if (_ParentB != "")
                    {
                        if (Globals.PlayerState.GetSkillUnlock(_ParentB) != null) { B = true; } else { B = false; }
                    }
                    else { B = true; }

                    bool C = false;
                    if (_ParentC != "")
                    {
                        if (Globals.PlayerState.GetSkillUnlock(_ParentC) != null) { C = true; } else { C = false; }
                    }
                    else { C = true; }

                    return (A == true && B == true && C == true);
                }
                else { return true; }
            }
        }

        [Browsable(false)]
        public bool Lockable
        {
            get
            {
                for (int i = 0; i < _ChildList.Count; i++)
                {
                    BESkillNode Child = _ChildList[i];
                    if (Child != null && Child.Unlocked == true)
                    {
                        for (int j = 0; j < Child._ParentList.Count; j++)
                        {
                            if (Child._ParentList[j] != this && Child._ParentList[j].Unlocked == true)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                return true;
            }
        }
            

        [Description("The SkillID of the skill that this skill node represents.")]
        public string SkillID
        {
            get { return _SkillID; }

            // Setting the ID re-resolves everything derived from it: the entry, the icon, the
            // collision size, and the word-wrapped name and description.
            set
            {
                _SkillID = value;
                _Texture_Icon = null;

                _SkillEntry = Globals.SkillDatabase.FindSkillEntry(_SkillID);
                _NameParsed = "";
                _DescriptionParsed = "";

                if (_SkillEntry != null)
                {
                    _Texture_Icon = Globals.ResourceManager.LoadTexture2D(_SkillEntry.IconSource);

                    if (_Texture_Icon != null)
                    {
                        // Sizes the collision box to the loaded icon.
                        GameObject.CollisionBox.Width = _Texture_Icon.Width;
                        GameObject.CollisionBox.Height = _Texture_Icon.Height;
                    }

                    // Both texts wrap at 420 pixels at their draw scales; the line counts returned
                    // by ref feed the tooltip height in Draw.
                    _NameParsed = InterfaceDrawer.DoWordWrap(_SkillEntry.Name, 420, Globals.FontBoldGlow, _FontScaleName, ref _NameLineCount);
                    _DescriptionParsed = InterfaceDrawer.DoWordWrap(_SkillEntry.Description, 420, Globals.FontNormal, _FontScaleDescription, ref _DescriptionLineCount);
                }
            }
        }

        [Description("This skill cannot be unlocked unless one of its parent skills is unlocked first.")]
        public string ParentA
        {
            get { return _ParentA; }
            set { _ParentA = value; }
        }

        [Description("This skill cannot be unlocked unless one of its parent skills is unlocked first.")]
        public string ParentB
        {
            get { return _ParentB; }
            set { _ParentB = value; }
        }

        [Description("This skill cannot be unlocked unless one of its parent skills is unlocked first.")]
        public string ParentC
        {
            get { return _ParentC; }
            set { _ParentC = value; }
        }


        #endregion


        #region Private Fields

        /// <summary>
        /// Mirror of the player state, refreshed in Start and on every Update.
        /// </summary>
        private bool _Unlocked = false;

        private string _ParentA = "";
        private string _ParentB = "";
        private string _ParentC = "";

        /// <summary>
        /// Resolved parent nodes and the reverse links, filled in Start, only for slots whose named
        /// object exists and carries a BESkillNode.
        /// </summary>
        public List<BESkillNode> _ParentList = new List<BESkillNode>(); 
        public List<BESkillNode> _ChildList = new List<BESkillNode>();

        /// <summary>
        /// Set whenever OnInput opens a dialog; Update consumes the shared dialog result only while
        /// this is set, and Cancel clears it.
        /// </summary>
        bool _WaitingForDialog = false;
        #endregion


        // Font Sizing:
        float _FontScaleName = 0.75f;
        /// <summary>
        /// The name and description scales are used both for word wrapping in the SkillID setter
        /// and for drawing, so wrapping and rendering stay in step.
        /// </summary>
        float _FontScaleDescription = 0.5f;
        string _NameParsed = "";
        int _NameLineCount = 0;
        string _DescriptionParsed = "";
        int _DescriptionLineCount = 0;


        public BESkillNode(CGameObject GameObject)
            : base(GameObject)
        {
        }


        /// <summary>
        /// Assigning SkillID to itself runs the setter, since Load only fills the field.
        /// </summary>
        public override void Start()
        {
            _WaitingForDialog = false;
            SkillID = _SkillID;

            _Texture_ItemSelector = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");

            _Unlocked = Globals.PlayerState.GetSkillUnlock(_SkillID) != null ? true : false;
            _DialogFrameTexture = Globals.ResourceManager.LoadTexture2D("Interface/DialogFrame");

            GameObject.UserInterfaceControl = true;
            // 64x64 is the fallback size when no icon loads; the size is replaced below from the
            // icon when one is found.
            GameObject.CollisionBox = new Rectangle(0, 0, 64, 64);

            _Texture_Icon = null;
            CSkillEntry Entry = Globals.SkillDatabase.FindSkillEntry(_SkillID);
            if (Entry != null)
            {
                _Texture_Icon = Globals.ResourceManager.LoadTexture2D(Entry.IconSource);
            }

            if (_Texture_Icon != null)
            {
                GameObject.CollisionBox = new Rectangle(0, 0, _Texture_Icon.Width, _Texture_Icon.Height);
            }


            // Each found parent also gets this node added to its child list, so the links run both
            // ways and don't depend on the parent having run Start.
            if (_ParentA != "")
            {
                CGameObject LinkObj = GameObject.Scene.FindGameObjectWithName(_ParentA);

                if (LinkObj != null)
                {
                    BESkillNode LinkItem = LinkObj.FindBehavior(TypeCode) as BESkillNode;
                    if (LinkItem != null)
                    {
                        _ParentList.Add(LinkItem);
                        LinkItem._ChildList.Add(this);
                    }
                }
            }

            if (_ParentB != "")
            {
                CGameObject LinkObj = GameObject.Scene.FindGameObjectWithName(_ParentB);

                if (LinkObj != null)
                {
                    BESkillNode LinkItem = LinkObj.FindBehavior(TypeCode) as BESkillNode;
                    if (LinkItem != null)
                    {
                        _ParentList.Add(LinkItem);
                        LinkItem._ChildList.Add(this);
                    }
                }
            }

            if (_ParentC != "")
            {
                CGameObject LinkObj = GameObject.Scene.FindGameObjectWithName(_ParentC);

                if (LinkObj != null)
                {
                    BESkillNode LinkItem = LinkObj.FindBehavior(TypeCode) as BESkillNode;
                    if (LinkItem != null)
                    {
                        _ParentList.Add(LinkItem);
                        LinkItem._ChildList.Add(this);
                    }
                }
            }
        }

        public void Cancel()
        {
            _WaitingForDialog = false;
        }

        public override void Update(GameTime GameTime)
        {
            // Re-reading the player state each frame keeps the node in step with unlocks made
            // elsewhere.
            _Unlocked = Globals.PlayerState.GetSkillUnlock(_SkillID) != null ? true : false;

            // Only nodes with _WaitingForDialog set read the shared confirmation box; a None
            // result means the player hasn't answered yet.
            if (_WaitingForDialog == true && GameObject.Scene.PlayState.ConfirmationBox.GetResult() != UIConfirmationBox.EResult.None)
            {
                if (GameObject.Scene.PlayState.ConfirmationBox.GetResult() == UIConfirmationBox.EResult.Okay)
                {
                    // The cost items are removed before the unlock; affordability was checked in
                    // OnInput when the dialog was opened.
                    Globals.PlayerState.RemoveItem("UpgradeNode", _SkillEntry.Cost);
                    Globals.PlayerState.UnlockSkill(_SkillID);
                    if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                    _Unlocked = true;
                }
                else
                {
                    if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
                }

                // Clearing the result stops it from being read again on the next frame.
                GameObject.Scene.PlayState.ConfirmationBox.ClearResult();
                _WaitingForDialog = false;
            }

            if (_GameObject.Highlighted)
            {
                // Speed is 700 units per second scaled by frame time, about 11.7 at 1/60 s. Each
                // camera axis is passed through MathHelper.Traverse toward a point 100 units right
                // of and below the node.
                float Speed = (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 700.0f;

                Vector2 Loc = GameObject.Scene.Camera.GameObject.Location;
                Vector2 TargLoc = _GameObject.Location + new Vector2(100.0f, 100.0f);

                Loc.X = MathHelper.Traverse(Loc.X, TargLoc.X, Speed);
                Loc.Y = MathHelper.Traverse(Loc.Y, TargLoc.Y, Speed);

                _GameObject.Scene.Camera.GameObject.Location = Loc;
            }
        }

        public override void Draw()
        {
            if (_Texture_Icon == null) return;

            Rectangle R = new Rectangle();
            R.X = (int)_GameObject.LocationWorld.X;
            R.Y = (int)_GameObject.LocationWorld.Y;
            R.Width = _Texture_Icon.Width;
            R.Height = _Texture_Icon.Height;
            // The default tint is half-strength gray, used when requirements aren't met; every
            // tint is scaled by the scene's opacity.
            Color C = (Color.Gray*0.5f) * GameObject.Scene.Opacity;


            if (Unlockable == true)
            {
                // Unlocked skills are drawn white and grown by 5 pixels on each side, and
                // unlockable but locked ones are dark cyan. An unlocked node whose parents are not
                // all unlocked falls through to gray.
                if (_Unlocked == true)
                {
                    C = Color.White * GameObject.Scene.Opacity;
                    R.X -= 5;
                    R.Y -= 5;
                    R.Width += 10;
                    R.Height += 10;
                }
                else
                {
                    C = Color.DarkCyan * GameObject.Scene.Opacity;
                }
            }

            SceneDrawer.AddSprite(EBlendMode.Mix, _Texture_Icon, R, null, C, 0, new Vector2(0, 0), 0, 0.5f);

            if (GameObject.Highlighted == true)
            {
                int UpgradeCount = Globals.PlayerState.GetItemCount("UpgradeNode");
                // Moves the shared selector frame onto this node's world collision box.
                _GameObject.Scene.SetSelectorAreaTarget(_GameObject.CollisionBoxWorld, 68);

                // Panel height adds up the text drawn below: a 10 margin, the name lines, 30 for
                // the cost line, the description lines, a 30 gap, one line per parent, then 50
                // more with parents or 10 without. Example: one name line, three description lines
                // and two parents give 10 + 1 bold line at 0.75 + 30 + 3 normal lines at 0.5 + 30
                // + 2 normal lines at 0.5 + 50.
                float Height = 0.0f;
                Height += 10;
                Height += Globals.FontBoldGlow.LineSpacing * (float)_NameLineCount * _FontScaleName;
                Height += 30;
                Height += Globals.FontNormal.LineSpacing * (float)_DescriptionLineCount * _FontScaleDescription;
                Height += 30.0f;
                Height += Globals.FontNormal.LineSpacing * (float)_ParentList.Count *_FontScaleDescription;
                Height += _ParentList.Count != 0 ? 50 : 10;

                Color C2 = Color.Cyan * GameObject.Scene.Opacity;

                // The panel is anchored 80 units right of and 20 above the node's location.
                Vector2 S = _GameObject.Location + new Vector2(80.0f, -20.0f);

                SceneDrawer.AddNinePatch(EBlendMode.Mix, _DialogFrameTexture, new Rectangle((int)S.X, (int)S.Y, 500, (int)Height), new Rectangle(50, 50, 50, 50), Color.White * GameObject.Scene.Opacity, 0.0f, Vector2.Zero, 1.0f, 0.1f);
                S.Y += 10;
                SceneDrawer.AddString(EBlendMode.Mix, Globals.FontBoldGlow, _NameParsed, S, Color.White * GameObject.Scene.Opacity, 0.0f, Vector2.Zero, _FontScaleName, 0.0f);
                S.X += 20;
                S.Y += Globals.FontBoldGlow.LineSpacing * (float)_NameLineCount * _FontScaleName + 10;

                string sCostStr = "Costs " + _SkillEntry.Cost.ToString() + "x Nano Batteries.";
                float Length = Globals.FontBoldGlow.MeasureString(sCostStr).X*0.40f;
                SceneDrawer.AddString(EBlendMode.Mix, Globals.FontBold, sCostStr, S, C2, 0.0f, Vector2.Zero, 0.4f, 0.0f);
                S.X += Length + 30;
                Color CColor = C2;
                // The current count turns red when the player can't afford the skill.
                if (UpgradeCount < _SkillEntry.Cost) CColor = Color.Red;

                SceneDrawer.AddString(EBlendMode.Mix, Globals.FontBold, "Current: " + UpgradeCount.ToString() + "x Nano Batteries.", S, CColor, 0.0f, Vector2.Zero, 0.4f, 0.0f);
                S.X -= (Length - 30);
                S.Y += 30;

                SceneDrawer.AddString(EBlendMode.Mix, Globals.FontNormal, _DescriptionParsed, S, C2, 0.0f, Vector2.Zero, _FontScaleDescription, 0.0f);
                S.Y += Globals.FontNormal.LineSpacing * (float)_DescriptionLineCount * _FontScaleDescription + 10;
                
                
                // Each parent name is drawn white once unlocked and orange while still required.
                if (_ParentList.Count > 0)
                {
                    S.X += 10;
                    SceneDrawer.AddString(EBlendMode.Mix, Globals.FontNormal, "Requires:", S, C2, 0.0f, Vector2.Zero, _FontScaleDescription, 0.0f);
                    S.X += 10;
                    S.Y += Globals.FontNormal.LineSpacing * _FontScaleDescription;
                    for (int i = 0; i < _ParentList.Count; i++)
                    {
                        BESkillNode N = _ParentList[i];
                        SceneDrawer.AddString(EBlendMode.Mix, Globals.FontNormal, N.SkillEntry.Name, S, (N.Unlocked == true ? Color.White : Color.Orange) * GameObject.Scene.Opacity, 0.0f, Vector2.Zero, _FontScaleDescription, 0.0f);
                        S.Y += Globals.FontNormal.LineSpacing * _FontScaleDescription;
                    }
                }
            }
        }

        /// <summary>
        /// Selecting an already unlocked node does nothing. Otherwise one of three dialogs opens: a
        /// purchase confirmation, an error for too few items, or an error for unmet parents. All
        /// three set _WaitingForDialog so that Update reads the answer, clears it and plays the
        /// confirm or reject sound.
        /// </summary>
        public override void OnInput()
        {
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect) == true)
            {
                if (_Unlocked == true) return;

                if (Unlockable == true)
                {
                    if (Globals.PlayerState.GetItemCount("UpgradeNode") >= _SkillEntry.Cost)
                    {
                        GameObject.Scene.PlayState.ConfirmationBox.Show("Unlock", _SkillEntry.Name, "Are you sure you want to make this upgrade?", UIConfirmationBox.EButtons.OkayCancel, null);
                        _WaitingForDialog = true;
                        if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                    }
                    else
                    {
                        GameObject.Scene.PlayState.ConfirmationBox.Show("Unlock", "Error", "Not enough nano nodes.", UIConfirmationBox.EButtons.Cancel, null);
                        _WaitingForDialog = true;
                        if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                    }
                }
                else
                {
                    GameObject.Scene.PlayState.ConfirmationBox.Show("Unlock", "Error", "This upgrade is missing requirements.", UIConfirmationBox.EButtons.Cancel, null);
                    _WaitingForDialog = true;
                    if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                }
            }
        }
        /// <summary>
        /// Only the ID and the parent slot strings persist; the unlock state comes from the player
        /// state.
        /// </summary>
        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("SkillID", _SkillID);
            PropertyStream.Save_String("ParentA", _ParentA);
            PropertyStream.Save_String("ParentB", _ParentB);
            PropertyStream.Save_String("ParentC", _ParentC);
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Unmatched keys are skipped, and the SkillID setter isn't run here, so Start must call
        /// it.
        /// </summary>
        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load() == true)
            {
                if (PropertyStream.Check("SkillID", PropertyType.String)) { _SkillID = PropertyStream.Value_String; }
                else if (PropertyStream.Check("ParentA", PropertyType.String)) { _ParentA = PropertyStream.Value_String; }
                else if (PropertyStream.Check("ParentB", PropertyType.String)) { _ParentB = PropertyStream.Value_String; }
                else if (PropertyStream.Check("ParentC", PropertyType.String)) { _ParentC = PropertyStream.Value_String; }
            }
        }

    }
}
