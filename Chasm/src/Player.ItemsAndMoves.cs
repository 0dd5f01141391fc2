/*
 * Part of the Player class that reads and edits the player's item lists (hands, equipment slots,
 * accessories, inventory) and decides whether wall slide, slide, ledge grab, parachute and ladder
 * climb can start. The item helpers walk those lists in fixed orders, and GetItem inherits the
 * order of GetItemEnumerator. The movement checks combine the current and previous Input, Stats
 * flags and ActionMachine with raycasts and point checks against GlobalShare.World. Several of
 * them also write PositionF, Facing, ledge or ladder fields when they succeed, so calling one
 * changes player state and is not just a query. AttemptClimb may cancel a running attack through
 * Shortcircuit.
 */
using System.Collections.Generic;
using System.Linq;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Gameplay.Props;
using Chasm.Gameplay.Weapons;
using Microsoft.Xna.Framework;

namespace Chasm
{
	public partial class Player : Body
	{
		#region Containers
		/// <summary>
		/// Appends to items, without clearing it, every inventory Note whose ID starts with
		/// noteGroup. Only ItemsInventory is searched, and an entry that is not a T is added as
		/// null by the as cast.
		/// </summary>
		public void GetNotesByGroup<T>(List<T> items, string noteGroup)
			where T : Item
		{
			// filter
			var l = new List<T>();
			for (int i = 0; i < ItemsInventory.Count; i++)
			{
				if (ItemsInventory[i].Type == ItemType.Note
					&& ItemsInventory[i].ID.StartsWith(noteGroup))
				{
					l.Add(ItemsInventory[i] as T);
				}
			}
			// sort
			if (l.Count > 0)
			{
				// Sorting happens in the temporary list, so entries already in items keep their
				// place. Ordinal comparison orders by character code, so "Zeta" sorts before
				// "alpha".
				l.Sort((a, b) => string.Compare(a.Name, b.Name, System.StringComparison.Ordinal));
				items.AddRange(l);
			}
		}
		
		/// <summary>
		/// Returns the first match in GetItemEnumerator's order, so an item in the weapon hand wins
		/// over one in the inventory. ItemsFeet is not part of that walk, so a match held only
		/// there is not found. Returns null when nothing matches.
		/// </summary>
		public T GetItem<T>(ItemType type)
			where T : Item
		{
			var it = GetItemEnumerator();
			while (it.MoveNext())
			{
				if (it.Current.Type == type)
				{
					return it.Current as T;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Appends matches from all seven lists, feet included, in the order active hand, weapon
		/// hand, head, body, feet, accessories, inventory. This order differs from
		/// GetItemEnumerator's, and items is not cleared first.
		/// </summary>
		public void GetItemListByType<T>(List<T> items, ItemType type)
			where T : Item
		{
			for (int i = 0; i < ItemsActiveHand.Count; i++)
			{
				if (ItemsActiveHand[i].Type == type)
				{
					items.Add(ItemsActiveHand[i] as T);
				}
			}
			for (int i = 0; i < ItemsWeaponHand.Count; i++)
			{
				if (ItemsWeaponHand[i].Type == type)
				{
					items.Add(ItemsWeaponHand[i] as T);
				}
			}
			for (int i = 0; i < ItemsHead.Count; i++)
			{
				if (ItemsHead[i].Type == type)
				{
					items.Add(ItemsHead[i] as T);
				}
			}
			for (int i = 0; i < ItemsBody.Count; i++)
			{
				if (ItemsBody[i].Type == type)
				{
					items.Add(ItemsBody[i] as T);
				}
			}
			for (int i = 0; i < ItemsFeet.Count; i++)
			{
				if (ItemsFeet[i].Type == type)
				{
					items.Add(ItemsFeet[i] as T);
				}
			}
			for (int i = 0; i < ItemsAccessories.Count; i++)
			{
				if (ItemsAccessories[i].Type == type)
				{
					items.Add(ItemsAccessories[i] as T);
				}
			}
			for (int i = 0; i < ItemsInventory.Count; i++)
			{
				if (ItemsInventory[i].Type == type)
				{
					items.Add(ItemsInventory[i] as T);
				}
			}
		}
		
		/// <summary>
		/// Yields lazily in the order weapon hand, active hand, head, body, inventory, accessories.
		/// ItemsFeet is not yielded.
		/// </summary>
		public IEnumerator<Item> GetItemEnumerator()
		{
			for (int i = 0; i < ItemsWeaponHand.Count; i++)
			{
				yield return ItemsWeaponHand[i];
			}
			for (int i = 0; i < ItemsActiveHand.Count; i++)
			{
				yield return ItemsActiveHand[i];
			}
			for (int i = 0; i < ItemsHead.Count; i++)
			{
				yield return ItemsHead[i];
			}
			for (int i = 0; i < ItemsBody.Count; i++)
			{
				yield return ItemsBody[i];
			}
			for (int i = 0; i < ItemsInventory.Count; i++)
			{
				yield return ItemsInventory[i];
			}
			for (int i = 0; i < ItemsAccessories.Count; i++)
			{
				yield return ItemsAccessories[i];
			}
		}
		
		/// <summary>
		/// Only the list chosen by item.Spot is searched, and every entry equal to item there is
		/// removed. A Spot with no case here leaves all lists unchanged.
		/// </summary>
		public void RemoveItem(Item item)
		{
			switch (item.Spot)
			{
			case ItemSpot.ItemHand:
				// The loop runs backwards so that RemoveAt does not shift entries that have not
				// been checked yet.
				for (int i = ItemsActiveHand.Count - 1; i > -1; i--)
				{
					if (ItemsActiveHand[i] == item)
					{
						ItemsActiveHand.RemoveAt(i);
					}
				}
				break;
			case ItemSpot.WeaponHand:
				for (int i = ItemsWeaponHand.Count - 1; i > -1; i--)
				{
					if (ItemsWeaponHand[i] == item)
					{
						ItemsWeaponHand.RemoveAt(i);
					}
				}
				break;
			case ItemSpot.Head:
				for (int i = ItemsHead.Count - 1; i > -1; i--)
				{
					if (ItemsHead[i] == item)
					{
						ItemsHead.RemoveAt(i);
					}
				}
				break;
			case ItemSpot.Body:
				for (int i = ItemsBody.Count - 1; i > -1; i--)
				{
					if (ItemsBody[i] == item)
					{
						ItemsBody.RemoveAt(i);
					}
				}
				break;
			case ItemSpot.Accessory:
				for (int i = ItemsAccessories.Count - 1; i > -1; i--)
				{
					if (ItemsAccessories[i] == item)
					{
						ItemsAccessories.RemoveAt(i);
					}
				}
				break;
			case ItemSpot.Inventory:
				for (int i = ItemsInventory.Count - 1; i > -1; i--)
				{
					if (ItemsInventory[i] == item)
					{
						ItemsInventory.RemoveAt(i);
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// Acts only on the last inventory entry with this ID. Example: a stack of 5 with count 2
		/// leaves 3. A count of 5 or 7 removes the entry, and any surplus is not taken from other
		/// stacks.
		/// </summary>
		public void RemoveItem(string itemId, int count = 1)
		{
			int i;
			for (i = ItemsInventory.Count - 1; i > -1; --i)
			{
				if (ItemsInventory[i].ID == itemId)
				{
					if (ItemsInventory[i].Count > count)
					{
						ItemsInventory[i].Count -= count;
					}
					else
					{
						ItemsInventory.RemoveAt(i);
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Unlike RemoveItem(string, int), this removes every inventory entry with the ID, whatever
		/// its Count.
		/// </summary>
		[ScriptMethod]
		public void RemoveItemByString(string itemId)
		{
			int i;
			for (i = ItemsInventory.Count - 1; i > -1; --i)
			{
				if (ItemsInventory[i].ID == itemId)
				{
					ItemsInventory.RemoveAt(i);
				}
			}
		}
		#endregion
		
		private void AddGroundDust()
		{
			// Position.Y + HalfHeight is the feet line. With Y 100 and HalfHeight 8, dust spawns
			// at 109 normally, or at 104 during a wall jump.
			int yOffset = 1;
			if (Movement == MovementState.WallJump)
			{
				yOffset = -4;
			}
			GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(Position.X, Position.Y + HalfHeight + yOffset));
		}
		
		public bool IsHeadTouching()
		{
			// The ray spans the full body width one pixel above the top edge, so any ceiling
			// directly overhead counts as touching.
			Point p1 = new Point((int)Position.X - HalfWidth, (int)Position.Y - HalfHeight - 1);
			Point p2 = new Point((int)Position.X + HalfWidth, p1.Y);
			Point result = new Point();
			return GlobalShare.World.Raycast(p1, p2, ref result, (int)Position.X, false, true, true, false);
		}
		
		public float GetAttemptedHorizontalSpeed()
		{
			float hs = GameSettings.WalkSpeed;
			
			// This factor always stacks with whichever later branch applies.
			if (EnableEndingSlowdown)
			{
				hs *= 0.53f;
			}
			
			// Only the first matching branch applies. Example: WalkSpeed 2 with the ending
			// slowdown while pushing gives 2 × 0.53 / 4 = 0.265.
			if (IsPushingObject)
			{
				hs /= 4;
			}
			else if (StatusEffects.Contains(StatusEffectType.Speed))
			{
				hs *= 1.3f;
			}
			else if (EQHead.ID == "head_foxmask")
			{
				hs *= 1.2f;
			}
			else if (EQHead.ID == "test_hat" && EQHead.Name == "Speed Hat")
			{
				hs *= 2;
			}
			else if (EQHead.ID == "test_hat")
			{
				hs *= 3;
			}
			
			// If both directions are held, left wins. If neither is held, the result is 0.
			if (Input.IsAttemptingMoveLeft)
			{
				return -hs;
			}
			else if (Input.IsAttemptingMoveRight)
			{
				return hs;
			}
			
			return 0;
		}
		
		/// <summary>
		/// Returns true when a wall slide may begin or continue, and as a side effect turns Facing
		/// away from the wall.
		/// </summary>
		public bool AttemptWallSlide()
		{
			if (!Stats.HasWalljump)
			{
				return false;
			}
			
			if (!Input.IsAttemptingMoveRight && !Input.IsAttemptingMoveLeft)
			{
				return false;
			}
			
			bool rayCollision;
			// Before a slide starts, ground within 7 pixels below the feet blocks it, so a wall
			// slide can only start while airborne. Once sliding, this check is skipped.
			if (Movement != MovementState.WallSlide)
			{
				rayCollision = GlobalShare.World.Raycast(new Point((int)Position.X, (int)Position.Y + HalfHeight), new Point((int)Position.X, (int)Position.Y + HalfHeight + 7));
				if (rayCollision)
				{
					return false;
				}
			}
			
			Point result = new Point();
			if (Input.IsAttemptingMoveLeft)
			{
				Point rayResult = new Point();
				// The probe starts one pixel outside the body edge and 5 pixels above centre, then
				// runs down to centre height.
				Vector2 initial = new Vector2(Position.X - HalfWidth - 1, Position.Y - 5);
				TileShape ts = GlobalShare.World.GetTileShape(new Point((int)initial.X / Globals.TileSize, (int)initial.Y / Globals.TileSize));
				TileType tt = GlobalShare.World.GetTileType(new Point((int)initial.X / Globals.TileSize, (int)initial.Y / Globals.TileSize));
				// A Normal 45° ceiling tile at the probe start counts as a wall even when the ray
				// misses.
				bool tileCase = (ts == TileShape.Ceiling45Left || ts == TileShape.Ceiling45Right) && tt == TileType.Normal;
				RaycastResult raycast = GlobalShare.World.RaycastResults(new Point((int)initial.X, (int)initial.Y), new Point((int)Position.X - HalfWidth - 1, (int)Position.Y), ref rayResult, ref result, (int)Position.X - HalfWidth - 1, true, true, true, false);
				// A hit on a pushable prop does not count as a wall.
				if (tileCase || (raycast.Hit && !(raycast.IsProp && raycast.Prop is PushableProp)))
				{
					Facing = Direction.Right;
					return true;
				}
			}
			else if (Input.IsAttemptingMoveRight)
			{
				Point rayResult = new Point();
				Vector2 initial = new Vector2(Position.X + HalfWidth + 1, Position.Y - 5);
				TileShape ts = GlobalShare.World.GetTileShape(new Point((int)initial.X / Globals.TileSize, (int)initial.Y / Globals.TileSize));
				TileType tt = GlobalShare.World.GetTileType(new Point((int)initial.X / Globals.TileSize, (int)initial.Y / Globals.TileSize));
				bool tileCase = (ts == TileShape.Ceiling45Left || ts == TileShape.Ceiling45Right) && tt == TileType.Normal;
				RaycastResult raycast = GlobalShare.World.RaycastResults(new Point((int)initial.X, (int)initial.Y), new Point((int)Position.X + HalfWidth + 1, (int)Position.Y), ref rayResult, ref result, (int)Position.X + HalfWidth + 1, true, true, true, false);
				if (tileCase || (raycast.Hit && !(raycast.IsProp && raycast.Prop is PushableProp)))
				{
					Facing = Direction.Left;
					return true;
				}
			}
			
			return false;
		}

        /// <summary>
        /// True only on the frame jump is first pressed (not held since LastInput) while down is
        /// held on ground free of sand, sludge, lava, oil and blood.
        /// </summary>
        public bool AttemptSlide()
		{
			if (IsOnGround
				&& !IsInSand
				&& !IsInSludge
				&& !IsInLava
				&& !IsInOil
				&& !IsInBlood
				&& Stats.HasSlide
				&& ActionMachine == ActionState.None
				&& Input.IsJumping
				&& !LastInput.IsJumping
				&& Input.IsAttemptingMoveDown)
			{
				return true;
			}
			return false;
		}
		
		#region Ledge Grab
		public bool AttemptLedgeGrab()
		{
			if (!Stats.HasLedgegrab)
			{
				return false;
			}
			
			if (!Input.IsAttemptingMoveRight && !Input.IsAttemptingMoveLeft)
			{
				return false;
			}
			
			if (ActionMachine != ActionState.None)
			{
				return false;
			}
			
			// A 6×6 box ahead of the upper body. At Position (100, 50) moving left it spans x
			// 93–99 and y 36–42; moving right it spans x 102–108.
			ledgeGrabBounds = new Rectangle((int)Position.X + (Input.IsAttemptingMoveLeft ? -7 : 2), (int)Position.Y - 14, 6, 6);
			
			bool hitOccurred = false;
			
			TileType NOT_LEDGE_TILES = TileType.CeilingSpikes | TileType.WallSpikes;
			if (Input.IsAttemptingMoveLeft)
			{
				// A ledge means the lower near corner hits something while the other three corners
				// are clear of the checked geometry.
				Vector2 v = new Vector2(ledgeGrabBounds.X, ledgeGrabBounds.Bottom);
				// Pushable props are rejected before any position is changed.
				RaycastResult result0 = GlobalShare.World.PointCheck(v, true, true);
				
				if (result0.IsProp
					&& result0.Prop != null
					&& result0.Prop is PushableProp)
				{
					return false;
				}
				
				if (result0.Hit
					&& !GlobalShare.World.PointCheckSimple(new Vector2(ledgeGrabBounds.X, ledgeGrabBounds.Y), true, true, false, NOT_LEDGE_TILES)
					&& !GlobalShare.World.PointCheckSimple(new Vector2(ledgeGrabBounds.Right, ledgeGrabBounds.Y), true, true, false, NOT_LEDGE_TILES)
					&& !GlobalShare.World.PointCheckSimple(new Vector2(ledgeGrabBounds.Right, ledgeGrabBounds.Bottom), true, true, false, NOT_LEDGE_TILES))
				{
					
					// These scans search the box's bottom row and near column for the first clear
					// pixel, which marks the ledge's corner. If none is found, the value stays 0.
					int minX = 0;
					int minY = 0;
					int x;
					for (x = (int)v.X; x <= ledgeGrabBounds.Right; x++)
					{
						if (!GlobalShare.World.PointCheckSimple(new Vector2(x, v.Y)))
						{
							minX = x;
							break;
						}
					}
					int y;
					for (y = (int)v.Y; y >= ledgeGrabBounds.Top; y--)
					{
						if (!GlobalShare.World.PointCheckSimple(new Vector2(v.X, y)))
						{
							minY = y;
							break;
						}
					}
					
					Point tp = new Point(minX / Globals.TileSize, minY / Globals.TileSize);
					//we don't want to grab the ledge if we just dropped it, generally from passing through a platform
					if (ledgeGrabDropTimeout > 0)
					{
						if (tp == ledgeGrabTilePosition
						    ||
						    (result0.IsProp && result0.Prop == LedgeGrabPlatform.Prop))
						{
							return false;
						}
					}
					
					// Snaps the player beside the ledge. With minX 95, minY 40 and HalfWidth 4
					// this gives X 100 and Y 50.
					PositionF.X = minX + HalfWidth + 1;
					PositionF.Y = minY + 10;
					
					Facing = Direction.Left;
					
					// Stored so that a later call during ledgeGrabDropTimeout can refuse the same
					// tile or prop.
					LedgeGrabPlatform = result0;
					ledgeGrabTilePosition = tp;
					
					// Registering as a rider lets a moving prop carry the player while hanging.
					if (result0.IsProp && result0.RideController != null)
					{
						result0.RideController.AddRider(this);
					}
					hitOccurred = true;
				}
			}
			else
			{
				Vector2 v = new Vector2(ledgeGrabBounds.Right, ledgeGrabBounds.Bottom);
				RaycastResult result0 = GlobalShare.World.PointCheck(v, true, true);
				
				if (result0.IsProp
					&& result0.Prop is PushableProp)
				{
					return false;
				}
				
				if (result0.Hit
					&& !GlobalShare.World.PointCheckSimple(new Vector2(ledgeGrabBounds.X, ledgeGrabBounds.Y), true, true, false, NOT_LEDGE_TILES)
					&& !GlobalShare.World.PointCheckSimple(new Vector2(ledgeGrabBounds.Right, ledgeGrabBounds.Y), true, true, false, NOT_LEDGE_TILES)
					&& !GlobalShare.World.PointCheckSimple(new Vector2(ledgeGrabBounds.X, ledgeGrabBounds.Bottom), true, true, false, NOT_LEDGE_TILES))
				{
					int minX = 0;
					int minY = 0;
					int x;
					// This branch mirrors the left branch: the scan runs leftward from the box's
					// right edge.
					for (x = (int)v.X; x >= ledgeGrabBounds.Left; x--)
					{
						if (!GlobalShare.World.PointCheckSimple(new Vector2(x, v.Y)))
						{
							minX = x;
							break;
						}
					}
					int y;
					for (y = (int)v.Y; y >= ledgeGrabBounds.Top; y--)
					{
						if (!GlobalShare.World.PointCheckSimple(new Vector2(v.X, y)))
						{
							minY = y;
							break;
						}
					}
					
					Point tp = new Point(minX / Globals.TileSize, minY / Globals.TileSize);
					//we don't want to grab the ledge if we just dropped it, generally from passing through a platform
					if (ledgeGrabDropTimeout > 0)
					{
						if (tp == ledgeGrabTilePosition
						    ||
						    (result0.IsProp && result0.Prop == LedgeGrabPlatform.Prop))
						{
							return false;
						}
					}
					
					// Unlike the left branch, no extra pixel is added here.
					PositionF.X = minX - HalfWidth;
					PositionF.Y = minY + 10;
					
					Facing = Direction.Right;
					
					LedgeGrabPlatform = result0;
					ledgeGrabTilePosition = tp;
					
					if (result0.IsProp && result0.RideController != null)
					{
						result0.RideController.AddRider(this);
					}
					hitOccurred = true;
				}
			}
			
			if (hitOccurred)
			{
				// The sound plays only on a successful grab, at a random volume setting between
				// 0.2 and 0.4.
				SoundHelper.Play(SoundNames.LEDGEGRAB, 0.3f, Utility.RandomBetween(0.2f, 0.4f));
			}
			
			return hitOccurred;
		}
		#endregion
		
		public bool AttemptParachute()
		{
			if (CanDash
				&& Stats.HasParachute
				&& CanParachute
				&& ActionMachine == ActionState.None)
			{
				Point result0 = new Point();
				Point result1 = new Point();
				// Opening the parachute is allowed only with no ground within 6 pixels below the
				// feet.
				bool collision = GlobalShare.World.RaycastResults(new Point((int)Position.X, (int)Position.Y + HalfHeight), new Point((int)Position.X, (int)Position.Y + HalfHeight + 6), ref result0, ref result1, (int)Position.X, false, true, false, false).Hit;
				if (!collision)
				{
					return true;
				}
			}
			return false;
		}
		
		public bool AttemptClimb()
		{
			if (!Input.IsAttemptingMoveUp)
			{
				return false;
			}

            // Climbing is possible when not attacking, or when the equipped weapon allows its
            // attack to be cut short.
            if (ActionMachine != ActionState.Attacking || CanShortcircuit)
            {
                if (GlobalShare.World.GetTileType(new Vector2(Position.X, Position.Y)) == TileType.Ladder)
                {
                    int xTile = (int)Position.X / Globals.TileSize;
                    // After leaving a ladder, the same column is refused while ladderLockout is
                    // above 0, but a different column is accepted at once.
                    if (xTile != ladderX || ladderLockout <= 0)
                    {
                        // Centres the player on the ladder column. If the tile size were 16, X 37
                        // would give tile 2 and a centre of 40.
                        int xCenter = (xTile * Globals.TileSize) + (Globals.TileSize / 2);
                        PositionF.X = xCenter;
                        ladderX = xTile;
                        if (ActionMachine == ActionState.Attacking)
                        {
                            Shortcircuit();
                        }
                        return true;
                    }
                }
            }
			
			return false;
		}
		
		public Vector2 WorldPosition()
		{
			// Converts the room-local Position into world space by adding the current room's world
			// offset.
			return
				Position.Add(GlobalShare.World.CurrentRoom.WorldPosition());
		}

        /// <summary>
        /// True only when the weapon hand holds a Weapon whose CanShortcircuitMove is set.
        /// </summary>
        private bool CanShortcircuit
        {
            get
            {
                var wpn = WeaponHand as Weapon;
                if (wpn != null)
                {
                    if (wpn.CanShortcircuitMove)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void Shortcircuit()
        {
            // Both conditions are checked again here, so a call at any other time does nothing.
            if (ActionMachine == ActionState.Attacking && CanShortcircuit)
            {
                CancelAttack();
            }
        }
	}
}
