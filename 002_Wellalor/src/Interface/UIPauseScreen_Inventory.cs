/*
 * Runs the inventory page of the pause menu: a three-column grid of ten fixed weapon and item
 * slots, followed by the player's other regular and key items, plus a detail panel, an animated
 * selector and a nano fluid gauge. The constructor builds the fixed slots once, and
 * RefreshItemList rebuilds the rest from player state whenever the page is shown. Each Update
 * eases the scroll offset, lays out every cell's Area through _LayoutItems, moves the selection
 * from mouse, pad, keys or wheel, then opens the context menu or binds a hot key, and finally
 * moves the selector. Draw reads the Area values that Update computed. While the context menu or
 * one of the three overlays is showing, grid navigation is suspended, and leaving the menu hides
 * all of them at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game;
using Wellalor.Game.Database;
using Wellalor.Graphics;
using Wellalor.Manager;

namespace Wellalor.Interface
{
	public class UIPauseScreen_Inventory : IUserInterface
	{
		/// <summary>
		/// One grid cell, filled from one of three sources: a stack the player owns (Item), a fixed
		/// weapon slot (PermanentWeaponEntry, with PermanentItemEntry set to its ammo entry), or a
		/// fixed item slot (PermanentItemEntry). Each property checks these sources in its own
		/// order, so on weapon slots the quantity and nano actions act on the ammo entry.
		/// </summary>
		public class CInventoryItem
		{
			/// <summary>
			/// Rewritten by _LayoutItems on every Update; mouse hit-testing, the selector target
			/// and Draw all read it.
			/// </summary>
			public Rectangle Area;
			public CWeaponEntry PermanentWeaponEntry;
			public CItemEntry PermanentItemEntry;
			public CPlayerState.CItem Item;
			public Texture2D Icon;
				
			/// <summary>
			/// On a weapon slot the weapon name wins over the ammo entry, because the weapon is
			/// checked before PermanentItemEntry.
			/// </summary>
			public string Name
			{
				get
				{
					if (Item != null) { return Item.ItemEntry.Name; }
					else if (PermanentWeaponEntry != null) { return PermanentWeaponEntry.Name; }
					else if (PermanentItemEntry != null) { return PermanentItemEntry.Name; }
						else return "[no name]";
				}
			}
			
			public string Description
			{
				get
				{
					if(Item != null){ return Item.ItemEntry.Description; }
					else if (PermanentWeaponEntry != null) { return PermanentWeaponEntry.Description; }
					else if (PermanentItemEntry != null) { return PermanentItemEntry.Description; }	
						else return "[no description]";
				}
			}
			
			/// <summary>
			/// For a weapon slot this is the number of ammo items the player holds, not a count of
			/// weapons; an empty cell reports 0.
			/// </summary>
			public int Count
			{
				get
				{
					if(Item != null){ return Item.Count; }
					else if(PermanentWeaponEntry != null) { return Globals.PlayerState.GetItemCount(PermanentWeaponEntry.AmmoItemEntryID); }
					else if(PermanentItemEntry != null) { return Globals.PlayerState.GetItemCount(PermanentItemEntry.ID); }
						else return 0;
				}
			}
			
			/// <summary>
			/// Weapon slots fall through to their ammo entry's MaxStack; -1 comes back only when
			/// neither Item nor PermanentItemEntry is set, for example a weapon whose ammo entry
			/// was not found.
			/// </summary>
			public int MaxCount
			{
				get
				{
					if(Item != null){ return Item.ItemEntry.MaxStack; }
					else if (PermanentItemEntry != null) { return PermanentItemEntry.MaxStack; }
						else return -1;					
				}
			}
			
			/// <summary>
			/// Only weapon slots can be unavailable, until the player state holds an unlock for
			/// that weapon; item cells are always available.
			/// </summary>
			public bool Available
			{
				get
				{
					if(PermanentWeaponEntry != null)
					{
						return Globals.PlayerState.GetWeaponUnlock(PermanentWeaponEntry.ID) != null;
					}
					else return true;
				}
			}
			/// <summary>
			/// A weapon can be hot-keyed once it is unlocked; an item needs a non-empty
			/// OnUseScriptSource. When Item is set, the PermanentItemEntry check is skipped by the
			/// else-if.
			/// </summary>
			public bool CanHotKey
			{
				get
				{
					bool canHotKey = true;
					if (PermanentWeaponEntry == null) 
					{
						if (Item != null && Item.ItemEntry.OnUseScriptSource == "") 
						{ 
							canHotKey = false; 
						}
						else if (PermanentItemEntry != null && PermanentItemEntry.OnUseScriptSource == "") 
						{ 
							canHotKey = false; 
						}
					}
	
					if (!Available) { canHotKey = false; }
					return canHotKey;
				}
				
			}
			public bool CanUse
			{
				get
				{
					bool canUse = CanHotKey;
					// Consumables need at least one in stock, but weapon slots stay usable with
					// zero ammo because equipping does not spend any.
					if (Count <= 0 && PermanentWeaponEntry == null) { canUse = false; }
					return canUse;
				}
			}
			
			/// <summary>
			/// Reducing needs a positive NanoGenCount, at least one held and room left in the nano
			/// tank. A cell with neither Item nor PermanentItemEntry is limited only by the tank
			/// check.
			/// </summary>
			public bool CanReduce
			{
				get
				{
					bool CanReduce = true;
					if (Item != null && (Item.ItemEntry.NanoGenCount <= 0 || Count <= 0)) { CanReduce = false; }
					else if (PermanentItemEntry != null && (PermanentItemEntry.NanoGenCount <= 0 || Count <= 0)) { CanReduce = false; }
					
					if (Globals.PlayerState.NanoVolume >= Globals.PlayerState.NanoVolumeMax) { CanReduce = false; }
					
					return CanReduce;
				}
			}

			/// <summary>
			/// Fabricating needs a positive NanoGenCount, enough nano volume for the cost and room
			/// under MaxCount. Only permanent entries get the skill discount: a cost of 10 with a
			/// reduction of 0.5 needs a volume of 5, while an Item cell compares its raw cost.
			/// </summary>
			public bool CanFabricate
			{
				get 
				{
					// check if nano skills exist
					float breakdownReduction = 1.0F;
					
					// The level 2 skill is tested first, so its reduction replaces the level 1
					// value when both are unlocked.
					if (Globals.PlayerState.GetSkillUnlock("NanoEfficiency2") != null)
						breakdownReduction = Globals.NanoBreakdownReduction2;
					else if (Globals.PlayerState.GetSkillUnlock("NanoEfficiency1") != null)
						breakdownReduction = Globals.NanoBreadownReduction1;
					
					bool CanFabricate = true;
					
					if (Item != null && (Item.ItemEntry.NanoGenCount <= 0 || Item.ItemEntry.NanoGenCost > Globals.PlayerState.NanoVolume)) { CanFabricate = false; }
					else if (PermanentItemEntry != null && (PermanentItemEntry.NanoGenCount <= 0 || PermanentItemEntry.NanoGenCost * breakdownReduction > Globals.PlayerState.NanoVolume)) { CanFabricate = false; }
					
					// When MaxCount is -1, any count of zero or more blocks fabrication here.
					if (Count >= MaxCount) { CanFabricate = false; }
					
					return CanFabricate;
				}
			}
			
			/// <summary>
			/// Sets PermanentItemEntry to the weapon's ammo entry, so Count, Reduce and Fabricate
			/// on this cell act on ammo. If the weapon is not found, the cell keeps no entries and
			/// shows the placeholder name.
			/// </summary>
			public void InitializePermanentWeapon(string WeaponEntryID)
			{
				PermanentWeaponEntry = Globals.WeaponDatabase.FindWeaponEntry(WeaponEntryID);
				if (PermanentWeaponEntry != null)
				{
					Icon = Globals.ResourceManager.LoadTexture2D(PermanentWeaponEntry.TextureSourceHUD);
					PermanentItemEntry = Globals.ItemDatabase.FindItemEntry(PermanentWeaponEntry.AmmoItemEntryID);
				}
			}
			
			public void InitializePermanentItem(string ItemEntryID)
			{
				PermanentItemEntry = Globals.ItemDatabase.FindItemEntry(ItemEntryID);
				if (PermanentItemEntry != null)
				{
					// The grenade slot loads its icon path with an "Inv" suffix instead of the
					// plain icon source.
					if (ItemEntryID == "Grenade") 
					{
						Icon = Globals.ResourceManager.LoadTexture2D(PermanentItemEntry.IconSource+"Inv");
					}
					else 
					{
						Icon = Globals.ResourceManager.LoadTexture2D(PermanentItemEntry.IconSource);
					}
				}
			}
			
			/// <summary>
			/// Looks up the stack the player actually holds; if the player has none, Item and Icon
			/// stay null and the cell behaves as empty.
			/// </summary>
			public void InitializeItem(string ItemEntryID)
			{
				Item = Globals.PlayerState.FindItemWithItemEntryID(ItemEntryID);
				if (Item != null)
				{
					Icon = Globals.ResourceManager.LoadTexture2D(Item.ItemEntry.IconSource);
				}				
			}

			/// <summary>
			/// Priority is weapon, then owned stack, then fixed item, so a weapon slot equips the
			/// weapon and never uses its ammo. The Can* properties are not checked here.
			/// </summary>
			public void Use()
			{
				if (PermanentWeaponEntry != null)
				{
					Globals.PlayerControllerBehavior.SetEquippedWeapon(PermanentWeaponEntry.ID);
				}
				else if (Item != null)
				{
					Globals.PlayerState.UseItem(Item.ItemEntryID);
				}
				else if (PermanentItemEntry != null)
				{
					Globals.PlayerState.UseItem(PermanentItemEntry.ID);
				}
			}
			/// <summary>
			/// Weapon slots reach the else-if through their ammo entry, so reducing a weapon cell
			/// reduces its ammo. CanReduce is not checked here.
			/// </summary>
			public void Reduce()
			{
				if(Item != null)
				{
					Globals.PlayerState.ReduceItemToNanoFluid(Item.ItemEntryID);
				}
				else if(PermanentItemEntry != null) 
				{
					Globals.PlayerState.ReduceItemToNanoFluid(PermanentItemEntry.ID);
				}
			}
			
			/// <summary>
			/// Same routing as Reduce; the caller is expected to check CanFabricate first.
			/// </summary>
			public void Fabricate()
			{
				if(Item != null)
				{
					Globals.PlayerState.FabricateItemFromNanoFluid(Item.ItemEntryID);
				}
				else if(PermanentItemEntry != null) 
				{
					Globals.PlayerState.FabricateItemFromNanoFluid(PermanentItemEntry.ID);
				}
			}
		}

		/// <summary>
		/// Wraps both strings to 420 units and stores their line counts; Draw uses _NameLineCount
		/// to push the panel down below a name of several lines.
		/// </summary>
		public void SetNameAndDescription(string Name, string Description)
		{
			_Name = InterfaceDrawer.DoWordWrap(Name, 420, Globals.FontBoldGlow, _NameFontScale, ref _NameLineCount);
			_Description = InterfaceDrawer.DoWordWrap(Description, 420, Globals.FontBoldGlow, _DescriptionFontScale, ref _DescriptionLineCount);
		}

		public UIPauseScreen_Inventory_HotKeyOverlay HotKeyOverlay
		{
			get { return _HotKeyOverlay; }
		}
		
		public UIPauseScreen_Inventory_SkillOverlay ShieldCounterOverlay
		{
			get { return _ShieldCounterOverlay; }
		}
		
		public UIPauseScreen_Inventory_GrenadeModOverlay GrenadeModeOverlay
		{
			get { return _GrenadeModOverlay; }
		}

		/// <summary>
		/// Always ten cells, which take flat indices 0 to 9. _ItemList follows at index 10, as
		/// mapped by GetItemAtIndex.
		/// </summary>
		private CInventoryItem[] _PermanentItemList;
		
		private List<CInventoryItem> _ItemList = new List<CInventoryItem>();
		/// <summary>
		/// Flat index across both lists; row is index / 3 and column is index % 3.
		/// </summary>
		private int _SelectedItemIndex = 0;
		/// <summary>
		/// _ScrollOffsetRow is the top visible row, _ScrollOffset is its target pixel shift (zero
		/// or negative), and _ScrollOffsetCurrent is the eased shift that _LayoutItems applies to
		/// the cells.
		/// </summary>
		private int _ScrollOffset = 0;
		private int _ScrollOffsetRow = 0;
		private int _ScrollOffsetCurrent = 0;

		private string _Name;
		private int _NameLineCount;
		private string _Description;
		private int _DescriptionLineCount;

		private Texture2D _ItemFrameTexture;
		private Rectangle _ItemFrameTextureEdges;
		private UIPauseScreen_Inventory_ContextMenu _ContextMenu;
		private UIPauseScreen_Inventory_HotKeyOverlay _HotKeyOverlay;
		private UIPauseScreen_Inventory_SkillOverlay _ShieldCounterOverlay;
		private UIPauseScreen_Inventory_GrenadeModOverlay _GrenadeModOverlay;
		private Texture2D _SelectorTexture;
		private Rectangle _SelectorTextureEdges;
		/// <summary>
		/// The padded target of the selector, a float accumulator moving toward it, and the rounded
		/// rectangle that Draw uses.
		/// </summary>
		private Rectangle _SelectorAreaTarget;
		private Vector4 _SelectorAreaFloats;
		private Rectangle _SelectorArea;
		private int _ItemWidth;
		private int _ItemHeight;
		private int _ItemX;
		private int _ItemY;
		private int _ItemBottom;
		private int _NanoX;
		private int _NanoY;
		private int _NanoWidth;
		private int _NanoHeight;
		/// <summary>
		/// Set when Update closes the pause screen; the next Update that gets past the early return
		/// resets the overlays and rebuilds the list through OnShowingChanged.
		/// </summary>
		private bool LeftMenu = false;

		private float _NameFontScale = 1.0F;
		private float _DescriptionFontScale = .6F;

		/// <summary>
		/// Slot order fixes the grid positions: the six weapons fill rows 0 and 1, health, shield
		/// and grenade fill row 2, and the upgrade node sits at row 3, column 0, so the first
		/// dynamic item lands at row 3, column 1.
		/// </summary>
		public UIPauseScreen_Inventory(IUserInterface Parent)
		{
			_Parent = Parent;

			_Showing = false;
			
			_PermanentItemList = new CInventoryItem[10];
			_PermanentItemList[0] = new CInventoryItem();
			_PermanentItemList[0].InitializePermanentWeapon("Blaster");
			_PermanentItemList[1] = new CInventoryItem();
			_PermanentItemList[1].InitializePermanentWeapon("MachineGun");
			_PermanentItemList[2] = new CInventoryItem();
			_PermanentItemList[2].InitializePermanentWeapon("Shotgun");
			_PermanentItemList[3] = new CInventoryItem();
			_PermanentItemList[3].InitializePermanentWeapon("LaserBeam");
			_PermanentItemList[4] = new CInventoryItem();
			_PermanentItemList[4].InitializePermanentWeapon("RocketLauncher");
			_PermanentItemList[5] = new CInventoryItem();
			_PermanentItemList[5].InitializePermanentWeapon("LightningGun");
			_PermanentItemList[6] = new CInventoryItem();
			_PermanentItemList[6].InitializePermanentItem("HealthPack");
			_PermanentItemList[7] = new CInventoryItem();
			_PermanentItemList[7].InitializePermanentItem("ShieldPack");
			_PermanentItemList[8] = new CInventoryItem();
			_PermanentItemList[8].InitializePermanentItem("Grenade");
			_PermanentItemList[9] = new CInventoryItem();
			_PermanentItemList[9].InitializePermanentItem("UpgradeNode");

			_SelectorTexture = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");
			// Border sizes for nine-patch drawing, so the corners keep their size when the frame
			// is stretched to any cell.
			_SelectorTextureEdges = new Rectangle(90, 90, 90, 90);
			
			_ItemFrameTexture = Globals.ResourceManager.LoadTexture2D("Interface/GenericFrameLight");
			_ItemFrameTextureEdges = new Rectangle(20, 20, 20, 20);
			
			// Created once and reused; each one receives this page as its parent.
			_ContextMenu = new UIPauseScreen_Inventory_ContextMenu(this);
			_HotKeyOverlay = new UIPauseScreen_Inventory_HotKeyOverlay(this);
			_GrenadeModOverlay = new UIPauseScreen_Inventory_GrenadeModOverlay(this);
			_ShieldCounterOverlay = new UIPauseScreen_Inventory_SkillOverlay(this);

		}

		/// <summary>
		/// Opening rebuilds the dynamic list; closing snaps every overlay to hidden with zero
		/// opacity so none keeps fading on top of the next screen.
		/// </summary>
		public override void OnShowingChanged()
		{
			if (_Showing)
			{
				RefreshItemList();
			}
			else
			{
				_ContextMenu.Showing = false;
				_ContextMenu.Opacity = 0;
				_HotKeyOverlay.Showing = false;
				_HotKeyOverlay.Opacity = 0;
				_GrenadeModOverlay.Showing = false;
				_GrenadeModOverlay.Opacity = 0;
				_ShieldCounterOverlay.Showing = false;
				_ShieldCounterOverlay.Opacity = 0;				
			}
		}

		/// <summary>
		/// Cells are 300 by 110 in three columns. The grid origin is (-650, -195) and _ItemBottom
		/// is 135, which gives a visible band three rows tall; cells above or below it are still
		/// laid out but drawn faint.
		/// </summary>
		private void _LayoutItems() 
		{
			_ItemWidth = 300;
			_ItemHeight = 110;
			_ItemX = -(_ItemWidth * 3) / 2 - 200;
			_ItemY = -(_ItemHeight * 3) / 2 - 30;
			_ItemBottom = _ItemY + _ItemHeight * 3;

			int xc = 0;
			int yc = 0;
			int itemCount = GetItemCount();
			for(int i=0;i < itemCount; i++)
			{
				CInventoryItem item = GetItemAtIndex(i);
				item.Area.X = _ItemX + xc * _ItemWidth;
				// The eased scroll shift moves every row together, so selection and hit-testing
				// follow the animation.
				item.Area.Y = _ItemY + yc * _ItemHeight + _ScrollOffsetCurrent;
				item.Area.Width = _ItemWidth;
				item.Area.Height = _ItemHeight;
				
				xc++;
				if (xc >= 3)
				{
					xc = 0;
					yc++;
				}
			}
			
			// Clamps the top row to the range 0 to rowCount - 2 using integer division. With 16
			// cells, rowCount is 5 and the deepest top row is 3; with the ten fixed slots,
			// rowCount is at least 3.
			int rowCount = (GetItemCount() / 3);
			if (_ScrollOffsetRow < 0) _ScrollOffsetRow = 0;
			else if (_ScrollOffsetRow > rowCount - 2) _ScrollOffsetRow = rowCount - 2;
			
			// Converts rows to pixels, for example row 2 gives -220.
			_ScrollOffset = _ScrollOffsetRow * - _ItemHeight;
			
			// The nano gauge sits 50 below the grid and is 800 wide, starting at x -600.
			_NanoX = _ItemX + 50;
			_NanoY = _ItemBottom + 50;
			_NanoWidth = _ItemWidth * 3 - 100;
			_NanoHeight = 60;
		}
		public override void Update()
		{
			// The fade runs before the visibility check so a hidden page still fades out, taking
			// 0.1 s for a full change at 10 per second.
			_Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * (_Showing ? 10.0F : -10.0F));
			
			// Gate for grid input: open when the context menu and all three overlays are hidden,
			// or on a right click while only the context menu is up, so a right click elsewhere
			// can move the selection and reopen it.
			var mouseMoved = !_ContextMenu.Showing && !_HotKeyOverlay.Showing && !_GrenadeModOverlay.Showing && !_ShieldCounterOverlay.Showing;
			if (Globals.ControlManager.GetMousePressed(MouseButtons.Right) && !_HotKeyOverlay.Showing 
				&& !_GrenadeModOverlay.Showing && !_ShieldCounterOverlay.Showing)
			{
				mouseMoved = true;
			}
			
			// Everything below runs only while this page and its parent are both showing.
			if (!_Showing || !_Parent.Showing) { return; }
			
			// After a game load, selection goes back to the first cell and the list is rebuilt
			// from the new player state, then the flag is cleared so this happens once.
			if (Globals.LoadGame)
			{			
				_SelectedItemIndex = 0;				
				OnShowingChanged();				
				Globals.LoadGame = false;
			}

			// The menu button alone closes the whole pause screen, even with an overlay open, and
			// snaps every overlay to zero opacity. Pressing it together with back is left to the
			// branch below.
			if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMenu)
				&& !Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
			{
				_Parent.Showing = false;
				_ContextMenu.Showing = false;
				_ContextMenu.Opacity = 0;
				_HotKeyOverlay.Showing = false;
				_HotKeyOverlay.Opacity = 0;
				_GrenadeModOverlay.Showing = false;
				_GrenadeModOverlay.Opacity = 0;
				_ShieldCounterOverlay.Showing = false;
				_ShieldCounterOverlay.Opacity = 0;
				LeftMenu = true;
				if (Globals.MenuItemReject != null) 
					Globals.MenuItemReject.Play();
				return;
			}

			// Back closes the screen only when no overlay is up; otherwise the press is left to
			// the overlays, which are updated below.
			if (!_ContextMenu.Showing && !_HotKeyOverlay.Showing 
				&& !_GrenadeModOverlay.Showing && !_ShieldCounterOverlay.Showing) 
			{

				if ((Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack)
				     || Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMenu))) 
				{
					_Parent.Showing = false;
					_ContextMenu.Showing = false;
					_HotKeyOverlay.Showing = false;
					_GrenadeModOverlay.Showing = false;
					_ShieldCounterOverlay.Showing = false;
					LeftMenu = true;
					if (Globals.MenuItemReject != null) 
						Globals.MenuItemReject.Play();
					return;		
				}
			}

			if (LeftMenu)
			{
				OnShowingChanged();
				LeftMenu = false;
			}
		

			// The overlays and context menu are updated every frame, whether or not they are
			// showing.
			_GrenadeModOverlay.Update();
			_ShieldCounterOverlay.Update();
			_HotKeyOverlay.Update();
			_ContextMenu.Update();
			
			// The current shift moves toward the target by a step of elapsed seconds times 2000,
			// about 33 per frame at 60 fps, so one 110-unit row takes a few frames.
			_ScrollOffsetCurrent = (int)MathHelper.Traverse(_ScrollOffsetCurrent, _ScrollOffset, (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 2000.0F);
			_LayoutItems();
			
			Point mousePoint = new Point((int)Globals.ControlManager.MousePositionInterface.X, (int)Globals.ControlManager.MousePositionInterface.Y);

			CInventoryItem item = null;

			// Weapon-select inputs 0 to 3 bind the selected cell to that hot key. They take
			// precedence over navigation in the same frame, because the navigation branch is an
			// else-if.
			int hotKeyIndex = - 1;
			if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect0)) 
			{
				hotKeyIndex = 0;
			}
			else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect1)) 
			{
				hotKeyIndex = 1;
			}
			else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect2)) 
			{
				hotKeyIndex = 2;
			} 
			else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect3)) 
			{
				hotKeyIndex = 3;
			}
			else if(mouseMoved)
			{
				
				int totalItemCount = GetItemCount();
			
				int oldIndex = _SelectedItemIndex;
			
				// Mouse hit-testing applies only inside the visible band and only when the mouse
				// moved or was clicked; otherwise directional input steers the selection.
				if (mousePoint.Y > _ItemY && mousePoint.Y < _ItemBottom
					&& (Globals.ControlManager.MouseMoved || Globals.ControlManager.GetMousePressed(MouseButtons.Left) || Globals.ControlManager.GetMousePressed(MouseButtons.Right)))
				{
					for(int i=0; i < totalItemCount; i++)
					{
						item = GetItemAtIndex(i);
						if (item.Area.Contains(mousePoint))
						{
							if(_SelectedItemIndex != i) 
							{
								if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();	
							}
							_SelectedItemIndex = i;
							break;
						}
					}
				}
				else
				{
					// Left and right stay within the current row; the select sound plays even when
					// already at the edge.
					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuLeft))
					{
						int colIndex = _SelectedItemIndex % 3;
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
						if (colIndex != 0)
						{
							_SelectedItemIndex -= 1;
						}
					}
					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuRight))
					{
						int colIndex = _SelectedItemIndex % 3;
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
						if (colIndex != 2)
						{
							_SelectedItemIndex += 1;
							// Moving right from the last cell of a partial row clamps back to the
							// last existing cell.
							if (_SelectedItemIndex >= GetItemCount())
							{
								_SelectedItemIndex = GetItemCount() - 1;
							}
						}
					}
					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
					{
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
						if (_SelectedItemIndex >= 3)
						{
							_SelectedItemIndex -= 3;
						}

						// If the new row is above the top visible row, the view scrolls up to it.
						int rowIndex = _SelectedItemIndex / 3;
						if (rowIndex < _ScrollOffsetRow)
						{
							_ScrollOffsetRow = rowIndex;
							if (_ScrollOffsetRow < 0) _ScrollOffsetRow = 0;
						}
					}
					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
					{
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
						// Down moves only when a cell exists three places ahead, then scrolls so
						// the selection stays within rows _ScrollOffsetRow to _ScrollOffsetRow +
						// 2.
						if (_SelectedItemIndex + 3 < totalItemCount)
						{
							_SelectedItemIndex += 3;
						}

						int rowIndex = _SelectedItemIndex / 3;
						if (rowIndex > _ScrollOffsetRow + 2)
						{
							_ScrollOffsetRow = rowIndex - 2;
							if (_ScrollOffsetRow < 0) _ScrollOffsetRow = 0;
						}
					}
				}
				
				// Wheel steps are added as rows without a bound here; the next _LayoutItems call
				// clamps them.
				_ScrollOffsetRow += Globals.ControlManager.MouseWheel;
		
				// The clamp keeps the index valid if the list shrank; the detail text is rewrapped
				// only when the selection actually changed.
				_SelectedItemIndex = MathHelper.Clamp(_SelectedItemIndex, 0, GetItemCount() - 1);
				if (_SelectedItemIndex != oldIndex)
				{
					CInventoryItem newItem = GetItemAtIndex(_SelectedItemIndex);
					SetNameAndDescription(newItem.Name, newItem.Description);
				}

				bool openContextMenu = false;
				int contextX = 0;
				int contextY = 0;

				// Select opens the context menu at the cell's top-right corner. A right click
				// opens it at the pointer, but only over the selected cell, which the hit-test
				// above has just chosen.
				if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
				{

					item = GetItemAtIndex(_SelectedItemIndex);
					contextX = item.Area.Right;
					contextY = item.Area.Top;
					openContextMenu = true;
					if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();						
				}
				else if (Globals.ControlManager.GetMousePressed(MouseButtons.Right))
				{

					item = GetItemAtIndex(_SelectedItemIndex);
					if (item.Area.Contains(mousePoint))
					{
						contextX = mousePoint.X;
						contextY = mousePoint.Y;
						openContextMenu = true;
						if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();												
					}
				}

				if (openContextMenu)
				{
					_ContextMenu.Open(contextX, contextY, item);
				}						
			}
			
			// Repeats the CanHotKey test inline. Binding order is weapon, then fixed item (which
			// is the ammo entry on weapon slots, though the weapon is checked first), then owned
			// stack.
			if (hotKeyIndex != -1) 
			{
				item = GetItemAtIndex(_SelectedItemIndex);		
				bool canHotKey = true;
				if (item.PermanentWeaponEntry == null) 
				{
					if (item.Item != null && item.Item.ItemEntry.OnUseScriptSource == "") 
					{ 
						canHotKey = false; 
					}
					else if (item.PermanentItemEntry != null && item.PermanentItemEntry.OnUseScriptSource == "") 
					{ 
						canHotKey = false; 
					}
				}

				if (!item.Available) { canHotKey = false; }
	
				if (canHotKey)
				{
					// Hides the context menu before binding so it does not stay open behind the
					// hot-key overlay.
					_ContextMenu.Showing = false;
					
					if (item.PermanentWeaponEntry != null)
					{
						_HotKeyOverlay.BindWeapon(item.PermanentWeaponEntry.ID, hotKeyIndex);	
					}
					else if (item.PermanentItemEntry != null)
					{
						_HotKeyOverlay.BindItem(item.PermanentItemEntry.ID, hotKeyIndex);	
					}
					else if (item.Item != null)
					{
						_HotKeyOverlay.BindItem(item.Item.ItemEntryID, hotKeyIndex);
					}
				}

				
			}
			
			// The selector target tracks the selected cell every frame, including while the grid
			// is scrolling.
			SetSelectorAreaTarget(GetItemAtIndex(_SelectedItemIndex).Area);
			UpdateSelectorArea();
		}
		public override void Draw(SpriteBatch SpriteBatch)
		{
			// Effective opacity is the lower of this page's and its parent's; nothing is drawn at
			// zero.
			float opacity = MathHelper.Min(_Opacity, _Parent.Opacity);
			if (opacity == 0.0F) return;

			SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

			// The hot-key overlay dims the grid to 5% so the grid stays faintly visible; the
			// grenade and skill overlays fade it out completely.
			opacity = Microsoft.Xna.Framework.MathHelper.Lerp(opacity, 0.05F, _HotKeyOverlay.Opacity);	
			opacity = Microsoft.Xna.Framework.MathHelper.Lerp(opacity, 0.0F, _GrenadeModOverlay.Opacity);	
			opacity = Microsoft.Xna.Framework.MathHelper.Lerp(opacity, 0.0F, _ShieldCounterOverlay.Opacity);	
			if (opacity != 0.0F)
			{
				int itemCount = GetItemCount();
				for(int i=0; i < itemCount; i++)
				{
					CInventoryItem item = GetItemAtIndex(i);

					// Locked weapons are drawn gray at half alpha, and cells outside the visible
					// band are multiplied down to 10%.
					float opacity2 = item.Available ? 1.0F : 0.5F;
					Rectangle itemArea = item.Area;
					// Insets each cell by 5 on every side so neighbouring frames have gaps between
					// them.
					itemArea.X += 5;
					itemArea.Y += 5;
					itemArea.Width -= 10;
					itemArea.Height -= 10;

					if (itemArea.Top < _ItemY || itemArea.Bottom > _ItemBottom)
					{
						opacity2 *= 0.1F;
					}
					
					InterfaceDrawer.DrawNinePatch(SpriteBatch, _ItemFrameTexture, itemArea, (item.Available ? Color.DarkCyan : Color.Gray) * opacity * opacity2, _ItemFrameTextureEdges, 1.0F);
					
					Rectangle iconArea = new Rectangle();
					iconArea.X = itemArea.X + 15;
					iconArea.Y = itemArea.Y + 15;
					iconArea.Width = 70;
					iconArea.Height = 70;
					
					if (item.Icon != null)
					{
						InterfaceDrawer.Draw(SpriteBatch, item.Icon, iconArea, (item.Available ? Color.White : Color.Gray) * opacity * opacity2);
					}
					
					Vector2 position = new Vector2(itemArea.X + 95, itemArea.Y + 6);
					
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, item.Name, position, (item.Available ? Color.White : Color.Gray) * opacity * opacity2, 0.0F, Vector2.Zero, 0.55F, SpriteEffects.None, 0.0F);
					
					// The quantity line depends on the displayed name: "Nano Battery" shows only
					// its count, "Blaster" shows dashes, and every other cell shows count/max.
					position.X += 20;
					position.Y += 50;
					if (item.Name != "Nano Battery" && item.Name != "Blaster")
						InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, item.Count.ToString() + "/" + item.MaxCount.ToString(), position, (item.Available ? Color.Cyan : Color.Gray) * opacity * opacity2, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.0F);
					else if(item.Name == "Nano Battery")
						InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, item.Count.ToString(), position, (item.Available ? Color.Cyan : Color.Gray) * opacity * opacity2, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.0F);
					else if(item.Name == "Blaster")
						InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "---", position, (item.Available ? Color.Cyan : Color.Gray) * opacity * opacity2, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.0F);
				}
				
				// The name is drawn at a fixed position and then advances by its wrapped height
				// plus 20.
				Vector2 detailPos = new Vector2(280, -180);
				if (_Name != null) 
				{
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Name , detailPos, Color.White * opacity, 0.0F, Vector2.Zero, _NameFontScale, SpriteEffects.None, 0.0F);
					detailPos.Y += Globals.FontBoldGlow.LineSpacing * _NameFontScale * _NameLineCount;
					detailPos.Y += 20;
				}

				if (_Description != null)
				{
					detailPos.X += 20;
					// The description is drawn at a fixed point, not at detailPos.
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, _Description, new Vector2(300, -110), Color.Cyan * opacity, 0.0F, Vector2.Zero, _DescriptionFontScale, SpriteEffects.None, 0.0F);
				}
				
				// The selector is hidden under any overlay. Its second pass pulses cyan with
				// sin(20t) scaled by the context menu opacity, so the pulse appears only while
				// that menu is visible.
				if (!_HotKeyOverlay.Showing && !_GrenadeModOverlay.Showing && !_ShieldCounterOverlay.Showing)
				{
					Color selectorColor = Color.Lerp(Color.Transparent, Color.Cyan, ((float)Math.Sin(Globals.TimeManager.TotalGameTime.TotalSeconds * 20.0) * 0.5F + 0.5F) * _ContextMenu.Opacity);
					
					InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, Color.White * opacity, _SelectorTextureEdges, opacity);
					InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, selectorColor * opacity, _SelectorTextureEdges, opacity);
				}
				
				// Background frame first, then a fill inset by 10 on each side whose width scales
				// with the nano ratio. With an 800-wide gauge, 780 is left for the fill, and a
				// volume of 50 out of 200 fills 195.
				Rectangle nanoArea = new Rectangle(_NanoX, _NanoY, _NanoWidth, _NanoHeight);
				InterfaceDrawer.DrawNinePatch(SpriteBatch, _ItemFrameTexture, nanoArea, Color.Black * 0.5F * opacity, _ItemFrameTextureEdges, 1.0F);
				
				nanoArea.X += 10;
				nanoArea.Y += 10;
				nanoArea.Width -= 20;
				nanoArea.Height -= 20;
				// Casting the maximum to float keeps the ratio fractional instead of truncating it
				// to 0 or 1.
				nanoArea.Width = (int)((float)nanoArea.Width * (Globals.PlayerState.NanoVolume / (float)Globals.PlayerState.NanoVolumeMax));
				InterfaceDrawer.Draw(SpriteBatch, Globals.Pixel, nanoArea, Color.DarkCyan * opacity);
				
				string nanoText = "Raw Nano: " + Globals.PlayerState.NanoVolume.ToString() + "/" + Globals.PlayerState.NanoVolumeMax.ToString();
				float nanoTextScale = 0.6F;
				Vector2 nanoTextSize = Globals.FontNormal.MeasureString(nanoText);
				// Centres the label by subtracting half its measured width times the 0.6 draw
				// scale.
				InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, nanoText, new Vector2(_NanoX + _NanoWidth * 0.5F - nanoTextSize.X * 0.5F * nanoTextScale, _NanoY + 17), Color.White * opacity, 0.0F, Vector2.Zero, nanoTextScale, SpriteEffects.None, 0.0F);
			}
			
			// The batch ends before the overlays are drawn, so they appear on top of the grid.
			SpriteBatch.End();
			
			_ContextMenu.Draw(SpriteBatch);
			_HotKeyOverlay.Draw(SpriteBatch);
			_GrenadeModOverlay.Draw(SpriteBatch);
			_ShieldCounterOverlay.Draw(SpriteBatch);
			
			// The input prompts change with the active overlay; the skill overlay's prompts sit
			// higher than the others.
			if (_Showing)
			{
				SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
				if (_HotKeyOverlay.Showing)
				{
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 180), Color.White * _Parent.Opacity, 0.35F, CControlManager.EInput.MenuSelect, Vector2.Zero, "Confirm");
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 230), Color.White * _Parent.Opacity, 0.35F, CControlManager.EInput.MenuBack, Vector2.Zero, "Cancel");
				}
				else if(_GrenadeModOverlay.Showing)
				{
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 180), Color.White * _Parent.Opacity, 0.35F, CControlManager.EInput.MenuSelect, Vector2.Zero, "Enable/Disable");
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 230), Color.White * _Parent.Opacity, 0.35F, CControlManager.EInput.MenuBack, Vector2.Zero, "Cancel");
				}
				else if(_ShieldCounterOverlay.Showing)
				{
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 120), Color.White * _Parent.Opacity, 0.35F, CControlManager.EInput.MenuSelect, Vector2.Zero, "Enable/Disable");
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 170), Color.White * _Parent.Opacity, 0.35F, CControlManager.EInput.MenuBack, Vector2.Zero, "Cancel");
				}
				else
				{
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 180), Color.White * _Parent.Opacity, 0.35F, CControlManager.EInput.MenuSelect, Vector2.Zero, "Select");
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 230), Color.White * _Parent.Opacity, 0.35F, CControlManager.EInput.MenuBack, Vector2.Zero, "Back");
				}
				
				SpriteBatch.End();
			}
		}

		public int GetItemCount() { return _PermanentItemList.Length + _ItemList.Count; }
		/// <summary>
		/// An index past the end falls back to the last dynamic item, or to the first fixed slot
		/// when there are none, so this never returns null while the fixed array is filled.
		/// </summary>
		public CInventoryItem GetItemAtIndex(int Index)
		{
			if (Index < _PermanentItemList.Length) { return _PermanentItemList[Index]; }
			else if (Index - _PermanentItemList.Length < _ItemList.Count) return _ItemList[Index - _PermanentItemList.Length];
			else if (_ItemList.Count > 0) return _ItemList[_ItemList.Count - 1];
				else return _PermanentItemList[0];
		}
		/// <summary>
		/// Rebuilds the dynamic cells, skipping entries already shown in fixed slots and any whose
		/// ID contains "Ammo". Key items come after regular items, then the detail text for the
		/// current index is refreshed and the cells are laid out.
		/// </summary>
		public void RefreshItemList()
		{
			_ItemList.Clear();
			
			foreach (CPlayerState.CItem item in Globals.PlayerState.RegularItemList)
			{
				// these items are already in the four permanent slots or not used in this menu
				if (item.ItemEntryID == "HealthPack" || item.ItemEntryID == "ShieldPack" || item.ItemEntryID == "Grenade" 
					|| item.ItemEntryID.Contains("Ammo") || item.ItemEntryID == "UpgradeNode") 
				{ continue; }

				
				CInventoryItem inventoryItem = new CInventoryItem();
				inventoryItem.InitializeItem(item.ItemEntryID); 
				_ItemList.Add(inventoryItem);
			}

			foreach (CPlayerState.CItem item in Globals.PlayerState.KeyItemList)
			{
				CInventoryItem inventoryItem = new CInventoryItem();
				inventoryItem.InitializeItem(item.ItemEntryID);
				_ItemList.Add(inventoryItem);
			}

			CInventoryItem currentItem = GetItemAtIndex(_SelectedItemIndex);
			SetNameAndDescription(currentItem.Name, currentItem.Description);

			_LayoutItems();
		}			
		
		/// <summary>
		/// Pads the selector by 70 on each side around the cell, so a 300 by 110 cell gives a 440
		/// by 250 target.
		/// </summary>
		public void SetSelectorAreaTarget(Rectangle value)
		{
			const int padding = 70;
			_SelectorAreaTarget.X = value.X - padding;
			_SelectorAreaTarget.Y = value.Y - padding;
			_SelectorAreaTarget.Width = value.Width + padding * 2;
			_SelectorAreaTarget.Height = value.Height + padding * 2;
		}

		/// <summary>
		/// Each call covers 85% of the remaining distance, stepped per frame rather than by elapsed
		/// time. The float accumulator keeps the fractional progress that the integer rectangle
		/// would drop, and 0.5 is added before each int cast.
		/// </summary>
		public void UpdateSelectorArea()
		{
			_SelectorAreaFloats.X = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.X, (float) _SelectorAreaTarget.X, 0.85F);
			_SelectorAreaFloats.Y = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Y, (float) _SelectorAreaTarget.Y, 0.85F);
			_SelectorAreaFloats.Z = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Z, (float) _SelectorAreaTarget.Width, 0.85F);
			_SelectorAreaFloats.W = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.W, (float) _SelectorAreaTarget.Height, 0.85F);

			_SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5F);
			_SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5F);
			_SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5F);
			_SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5F);
		}
	}
}
