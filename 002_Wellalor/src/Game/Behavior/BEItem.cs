/*
 * Turns a game object into a pickup for an item database entry. Start sets pickup collision, can
 * point the static sprite at the entry's icon with a fallback texture, and loads the entry's
 * pickup sound. Each Update tests overlap with the player. On the first frame of an overlap it
 * adds Count, optionally shifted by Variance, to the player's state. A successful add deactivates
 * the object, while a return of 0 leaves it in place until the player leaves and touches it again.
 */
using System;
using System.ComponentModel;
using Wellalor.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Wellalor.Game.Behavior
{
	public class BEItem : IBehavior
	{
		public static readonly string TypeCode = "BEItem";
		public override string GetInstanceTypeCode()
		{
			return TypeCode;
		}

		string _ItemEntryID;
		/// <summary>
		/// Assigning through the property reruns Start, reloading the icon and the sound for the
		/// new entry.
		/// </summary>
		[Description("The ItemEntryID of the item in the database that this item is an instance of.")]
		public string ItemEntryID { get { return _ItemEntryID; } set { _ItemEntryID = value; Start(); } }

		int _Count = 1;
		/// <summary>
		/// The setter clamps to 1..9999, but Load writes the field directly with no clamp.
		/// </summary>
		[Description("The number of items in this stack.")]
		public int Count { get { return _Count; } set { _Count = MathHelper.Clamp(value, 1, 9999); } }

		[Description("If set to true, the sprite behavior will have its texture set to the referenced item enntry's icon.")]
		bool _UseIcon = true;
		/// <summary>
		/// This setter restarts the whole game object, not just this behavior.
		/// </summary>
		public bool UseIcon { get { return _UseIcon; } set { _UseIcon = value; GameObject.Start(); } }

		string _PickupFX;
		SoundEffect _PickupEffect; 
		public string SoundFX { get { return _PickupFX; } set { _PickupFX = value; } }

		[Description("The variance of the item count.")]
		int _Variance = 0;
		/// <summary>
		/// Through the setter the value is at least 1; 0, the default or a loaded value, turns the
		/// random shift off.
		/// </summary>
		public int Variance { get { return _Variance; } set { _Variance = MathHelper.Clamp( value, 1, 9999); } }

		/// <summary>
		/// _PickedUp stops all further work; TriedToPickUp allows one attempt per continuous
		/// overlap.
		/// </summary>
		bool _PickedUp = false;
		bool TriedToPickUp = false;

		public BEItem(CGameObject GameObject)
			: base (GameObject)
		{

		}

		public override void Start()
		{
			_GameObject.CollisionType = ECollisionType.Pickup;
			
			Wellalor.Game.Database.CItemEntry Item = Globals.ItemDatabase.FindItemEntry(_ItemEntryID);

			if (_UseIcon)
			{
				BEStaticSprite StaticSpriteBehavior = (BEStaticSprite)GameObject.FindBehavior(BEStaticSprite.TypeCode);

				if (StaticSpriteBehavior != null) 
				{
					if (Item != null)
					{
						StaticSpriteBehavior.TextureSource = Item.IconSource;
						// Falls back when the icon source yields no texture.
						if (StaticSpriteBehavior.Texture == null)
						{
							StaticSpriteBehavior.TextureSource = "Textures/Oops";
						}
					}
					else
					{
						StaticSpriteBehavior.TextureSource = "Textures/Oops";
					}
				}
			}

			// Any failure is swallowed, including a null Item when the ID is not found, leaving
			// _PickupEffect as it was.
			try
			{
				_PickupEffect = Globals.ResourceManager.LoadSoundEffect(Item.PickupSoundFX);
			}
			catch
			{
			}
		}

		public override void Update(GameTime gameTime)
		{
			if (_PickedUp == false)
			{
				if (_GameObject.CollisionBoxWorld.Intersects(Globals.PlayerGameObject.CollisionBoxWorld))
				{
					if (TriedToPickUp == false)
					{
						TriedToPickUp = true;

						int Count = _Count;
						// A loaded Count of 0 or less skips the add, and the object is still
						// consumed below.
						if (_Count > 0)
						{
							if (_Variance > 0)
							{
								// The shift is 1..Variance in either direction and never zero. For
								// example, with Count 5 and Variance 2 the result is one of 3, 4,
								// 6 or 7, and the result is kept at 1 or more.
								int V = Globals.Random.Next(1, _Variance + 1);

								int R = Globals.Random.Next(0, 2);

								if (R == 0)
								{
									Count = Count - V;
								}
								else
								{
									Count = Count + V;
								}

								Count = Math.Max(1, Count);
							}

							/// Lets add this entry to the Players inventory.
							if (Globals.PlayerState.AddItem(_ItemEntryID, Count, true) == 0)
							{
								// TriedToPickUp stays true, so no retry happens until the overlap
								// ends.
								return;
							}
							else 
							{
								if (_PickupEffect != null)
									_PickupEffect.Play();
							}
						}

						_PickedUp = true;
						if (_PickupEffect != null)
							_PickupEffect.Play();
						_GameObject.Active = false;
					}
				}
				else
				{
					// Ending the overlap re-arms the attempt for the next touch.
					TriedToPickUp = false;
				}
			}
		}

		/// <summary>
		/// Key names must match those checked in Load.
		/// </summary>
		public override void Save(CPropertyStream PropertyStream)
		{
			PropertyStream.Save_String("ItemEntryID", _ItemEntryID);
			PropertyStream.Save_String("PickupFX", _PickupFX);
			PropertyStream.Save_SInt32("Count", _Count);
			PropertyStream.Save_SInt32("UseIcon", (_UseIcon) ? 1 : 0);
			PropertyStream.Save_SInt32("Variance", _Variance);
			PropertyStream.Save_Done();
		}

		/// <summary>
		/// Fields are set directly, so the Count and Variance clamps and the ItemEntryID setter's
		/// Start call are bypassed.
		/// </summary>
		public override void Load(CPropertyStream PropertyStream)
		{
			while (PropertyStream.Load()) 
			{
					 if (PropertyStream.Check("ItemEntryID", PropertyType.String))
				{
					_ItemEntryID = PropertyStream.Value_String;
				}
				else if (PropertyStream.Check("PickupFX", PropertyType.String))
				{
					_PickupFX = PropertyStream.Value_String;
				}
				else if (PropertyStream.Check("Count", PropertyType.SInt32))
				{
					_Count = PropertyStream.Value_SInt32;
				}
				else if (PropertyStream.Check("UseIcon", PropertyType.SInt32))
				{
					_UseIcon = (PropertyStream.Value_SInt32 == 0) ? false : true;
				}
				else if (PropertyStream.Check("Variance", PropertyType.SInt32))
				{
					_Variance = PropertyStream.Value_SInt32;
				}
			}
		}
	}
}
