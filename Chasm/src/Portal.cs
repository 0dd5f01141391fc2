/*
 * Runs teleport portals that share the static Portals list, kept sorted by Index. Each portal
 * keeps an unblocked flag in the world save state. The flag is set by the IsUnblocked edit
 * property, by Unlock, or by the plunger switch, which also plays an explosion. Activation needs
 * the portal's own flag and at least two unblocked portals. Activated then hides the player, locks
 * input and plays the warp-out animation. When that finishes, Update picks the next unblocked
 * portal in Index order, marks it and changes room. The marked portal plays its warp-in in Loaded,
 * restores the player and raises TeleportedTo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
	[Category("Interactive")]
	public class Portal : GenericPropParentRef
	{
		[JsonIgnore]
		public static List<Portal> Portals;
		[JsonIgnore]
		private string _area;
		/// <summary>
		/// This is the runtime blocked state, read from the save flag. IsUnblocked, by contrast, is
		/// the editable and serialized setting.
		/// </summary>
		private bool _isUnblocked;
		private Action _showPlayer;
		/// <summary>
		/// Update sets this on the destination portal, and Loaded clears it after starting the
		/// warp-in.
		/// </summary>
		private bool _teleportedTo;
		[JsonIgnore]
		private Animation2D activeAnimation;
		[JsonIgnore]
		private Animation2D animation;
		[JsonIgnore]
		private Animation2D flameAnimation;
		/// <summary>
		/// This is set only when Initialize receives a non-null instance. Draw and Update do
		/// nothing until then.
		/// </summary>
		private bool initialized;
		private string saveKey;
		private Switch unlockSwitch;
		[JsonIgnore]
		private Animation2D warpAnimation;
		[JsonIgnore]
		private bool warpingOut;
		[JsonIgnore]
		private Animation2D warpOutAnimation;
		[JsonIgnore]
		private AtlasTexture shadow;
		private Action<int> frameChangeWarpOut;

		[JsonIgnore]
		public override bool CanActivate
		{
			get
			{
				// The count includes this portal. For example, with three portals and only this
				// one unblocked, num is 1 and the portal cannot activate because there is nowhere
				// to go.
				if (!GlobalShare.WorldSaveState.GetBoolVarible(saveKey))
				{
					return false;
				}
				int num = 0;
				for (int i = 0; i < Portal.Portals.Count; i++)
				{
					if (Portal.Portals[i].CheckSaveKey())
					{
						num++;
					}
				}
				return num > 1;
			}
		}

		[AllowEdit]
		public int AnimationFrame
		{
			get;
			set;
		}

		[JsonIgnore]
		public override bool EnemyActivated
		{
			get
			{
				return false;
			}
		}

		[AllowEdit]
		public bool DrawFrame
		{
			get;
			set;
		}

		[AllowEdit]
		public int Index
		{
			get;
			set;
		}

		[AllowEdit]
		public bool IsUnblocked
		{
			get;
			set;
		}

		[JsonIgnore]
		public override Rectangle GetBorder
		{
			get
			{
				// With no atlas key, a fixed 16 by 32 border is used.
				if (this.AtlasKey == null)
				{
					return new Rectangle(0, 0, 16, 32);
				}
				// If the source rectangle has no size yet, Initialize and Loaded run here so its
				// size can be read.
				if (this.SourceRect.Width == 0 || this.SourceRect.Width == 0)
				{
					this.Initialize();
					this.Loaded();
				}
				return new Rectangle(0, 0, this.SourceRect.Width, this.SourceRect.Height);
			}
		}

		[JsonIgnore]
		public override bool IsCollidable
		{
			get
			{
				return false;
			}
		}

		[JsonIgnore]
		public override bool IsOneWay
		{
			get
			{
				return false;
			}
		}

		[ScriptTrigger]
		public event Action TeleportedTo;

		/// <summary>
		/// This runs when the warp-in animation ends, undoing the hidden player and ignored input
		/// set in Activated.
		/// </summary>
		private void ShowPlayer()
		{
			GlobalShare.LocalPlayer.IsVisible = true;
			GlobalShare.IgnoreInput = false;
		}

		public override void Draw(SpriteBatch sb)
		{
			Vector2 vector = new Vector2(8f, 33f);
			if (!this.initialized)
			{
				return;
			}
			// A live portal saved with frame 0 is shown at frame 1.
			if (this.IsAlive && this.AnimationFrame == 0)
			{
				this.animation.SetFrame(1);
			}
			this.shadow.Draw(sb, this.Position + new Vector2(-34f, 30f), Color.White);
			this.animation.Draw(sb, this.Position + vector);
			// The flames and glow appear only while the portal can activate, and the glow is
			// hidden while either warp animation plays.
			if (this.CanActivate)
			{
				this.flameAnimation.Draw(sb, new Vector2(this.Position.X - 25f, this.Position.Y - 14f));
				this.flameAnimation.Draw(sb, new Vector2(this.Position.X + 40f, this.Position.Y - 14f));
				if (!this.warpOutAnimation.IsPlaying && !this.warpAnimation.IsPlaying)
				{
					this.activeAnimation.Draw(sb, this.Position + vector);
				}
			}
			// The plunger and its cable show until Loaded kills the switch for an unblocked
			// portal.
			if (this.unlockSwitch.IsAlive)
			{
				this.unlockSwitch.Draw(sb);
				sb.Draw(Database.TextureAtlas["Prop/prop_dynamite_cabling_short"].Wrap.Texture, new Vector2(this.Position.X + 18f, this.Position.Y + 32f), new Rectangle?(Database.TextureAtlas["Prop/prop_dynamite_cabling_short"].SrcRect), Color.White);
			}
			// The blockage sprite is picked by area; a null or unknown area draws no blockage, but
			// the dynamite is still drawn.
			if (!this._isUnblocked)
			{
				Vector2 vector2 = new Vector2(this.Position.X - 5f, this.Position.Y - 24f);
				string area = this._area;
				if (area != null)
				{
					if (!(area == "Catacombs"))
					{
						if (!(area == "Gardens"))
						{
							if (!(area == "Keep"))
							{
								if (area == "Temple")
								{
									sb.Draw(Database.TextureAtlas["Prop/prop_portal_blockage_temple"].Wrap.Texture, vector2, new Rectangle?(Database.TextureAtlas["Prop/prop_portal_blockage_temple"].SrcRect), Color.White);
								}
							}
							else
							{
								sb.Draw(Database.TextureAtlas["Prop/prop_portal_blockage_keep"].Wrap.Texture, vector2, new Rectangle?(Database.TextureAtlas["Prop/prop_portal_blockage_keep"].SrcRect), Color.White);
							}
						}
						else
						{
							sb.Draw(Database.TextureAtlas["Prop/prop_portal_blockage_gardens"].Wrap.Texture, vector2, new Rectangle?(Database.TextureAtlas["Prop/prop_portal_blockage_gardens"].SrcRect), Color.White);
						}
					}
					else
					{
						sb.Draw(Database.TextureAtlas["Prop/prop_portal_blockage_cata"].Wrap.Texture, vector2, new Rectangle?(Database.TextureAtlas["Prop/prop_portal_blockage_cata"].SrcRect), Color.White);
					}
				}
				sb.Draw(Database.TextureAtlas["Prop/prop_dynamite"].Wrap.Texture, new Vector2(this.Position.X, this.Position.Y + 17f), new Rectangle?(Database.TextureAtlas["Prop/prop_dynamite"].SrcRect), Color.White);
			}
			if (this.warpAnimation.IsPlaying)
			{
				this.warpAnimation.Draw(sb, this.Position + vector + new Vector2(-1f, 1f));
			}
			// This draws a one-pixel green-yellow outline along each edge of Bounds.
			if (this.DrawFrame)
			{
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(base.Bounds.X, base.Bounds.Y, 1, base.Bounds.Height), Color.GreenYellow);
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(base.Bounds.X, base.Bounds.Y, base.Bounds.Width, 1), Color.GreenYellow);
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(base.Bounds.Right - 1, base.Bounds.Y, 1, base.Bounds.Height), Color.GreenYellow);
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(base.Bounds.X, base.Bounds.Bottom - 1, base.Bounds.Width, 1), Color.GreenYellow);
			}
		}

		public bool CheckSaveKey()
		{
			return GlobalShare.WorldSaveState.GetBoolVarible(this.saveKey);
		}

		/// <summary>
		/// This sets the same state as the switch handler, but without the camera shake, explosion
		/// or particles.
		/// </summary>
		public void Unlock()
		{
			this._isUnblocked = true;
			GlobalShare.WorldSaveState.SetVarible(this.saveKey, true);
		}

		/// <summary>
		/// Besides unblocking, this breaks the blockage sprite into particles using its color data.
		/// The Catacombs key is used when the area is null or unknown.
		/// </summary>
		private void unlockSwitch_OnActivate()
		{
			this._isUnblocked = true;
			GlobalShare.WorldSaveState.SetVarible(this.saveKey, true);
			GlobalShare.Camera.CameraShake(0.5f, 800f, 5);
			GlobalShare.World.ExplosionManager.AddScriptedExplosion(new Vector2(this.Position.X + 3f, this.Position.Y + 32f));
			GlobalShare.World.StrobeManager.Add(Color.White);
			string atlasKey = "Prop/prop_portal_blockage_cata";
			string area = this._area;
			if (area != null)
			{
				if (!(area == "Catacombs"))
				{
					if (!(area == "Gardens"))
					{
						if (!(area == "Keep"))
						{
							if (area == "Temple")
							{
								atlasKey = "Prop/prop_portal_blockage_temple";
							}
						}
						else
						{
							atlasKey = "Prop/prop_portal_blockage_keep";
						}
					}
					else
					{
						atlasKey = "Prop/prop_portal_blockage_gardens";
					}
				}
				else
				{
					atlasKey = "Prop/prop_portal_blockage_cata";
				}
			}
			Color[,] colorData = Database.ColorData[atlasKey];
			GlobalShare.World.ParticleManager.DestroyPortalBlockage(new Vector2(this.Position.X, this.Position.Y - 16f), ref colorData);
		}

		public override void Update(float elapsedTime)
		{
			// Everything, including the pending teleport, waits while the world fades in.
			if (GlobalShare.World.FadeState == FadeState.FadingIn)
			{
				return;
			}
			if (!this.initialized)
			{
				return;
			}
			base.Update(elapsedTime);
			this.unlockSwitch.Update(elapsedTime);
			this.flameAnimation.Update(elapsedTime);
			this.warpAnimation.Update(elapsedTime);
			this.activeAnimation.Update(elapsedTime);
			if (this.warpingOut && this.warpOutAnimation.IsFinished)
			{
				// The search starts at Index + 1 and wraps to 0, taking the first portal whose
				// flag is set. Index is used directly as a list position, so Indexes are expected
				// to run 0 to Count - 1. For example, with Indexes 0, 1 and 2, leaving portal 2
				// with 0 blocked and 1 unblocked gives portal 1. If no other portal is unblocked,
				// the search comes back to this one.
				int count = this.Index;
				while (true)
				{
					count++;
					if (count >= Portal.Portals.Count)
					{
						count = 0;
					}
					if (Portal.Portals[count].CheckSaveKey())
					{
						break;
					}
				}
				Portal portal = Portal.Portals[count];
				portal._teleportedTo = true;
				this.warpingOut = false;
				// The player spawns at the destination portal's position in its parent room.
				LinkDefinition m = new LinkDefinition()
				{
					DestinationRoomId = portal.ParentInstanceId,
					SpawnPoint = portal.Position
					
				};
				GlobalShare.World.ChangeRoom(m, FadeType.Normal, 0f, 0.5f, null);
			}
		}

		/// <summary>
		/// This starts the teleport; the player stays hidden and input stays ignored until
		/// ShowPlayer runs at the destination.
		/// </summary>
		public override void Activated()
		{
			Vector2 vector = new Vector2(8f, 33f);
			base.Activated();
			GlobalShare.World.AnimatedEffectManager.Add(this.warpOutAnimation, this.Position + vector + new Vector2(-1f, 1f), false, 0f, null, false, null);
			this.warpOutAnimation.Play();
			SoundHelper.Play(SoundNames.PORTAL_IN, 1f, 0f);
			GlobalShare.LocalPlayer.IsVisible = false;
			this.warpingOut = true;
			GlobalShare.IgnoreInput = true;
		}

		public override void Initialize(RoomInstance instance)
		{
			base.Initialize(instance);
			// With no instance, only the base is initialized; the portal stays uninitialized and
			// is not added to Portals.
			if (instance == null)
			{
				return;
			}
			this._area = instance.Area;
			this.initialized = true;
			// The key is unique per room instance and prop. For example, instance Id 12 and prop
			// Id 3 give "portal_12_3".
			this.saveKey = string.Format("portal_{0}_{1}", instance.Id, this.Id);
			// The edit flag writes the unblocked state into the save on every Initialize.
			if (this.IsUnblocked)
			{
				GlobalShare.WorldSaveState.SetVarible(this.saveKey, true);
			}
			this.unlockSwitch = new Switch();
			this.unlockSwitch.ActiveAnimationKey = "prop_plunger_pressed";
			this.unlockSwitch.InactiveAnimationKey = "prop_plunger_flash";
			this.unlockSwitch.AutoSetKey = true;
			this.unlockSwitch.SaveActiveKey = this.saveKey;
			this.unlockSwitch.CollisionBox = new Rectangle(0, 0, 16, 16);
			this.unlockSwitch.IsActivated = false;
			this.unlockSwitch.IsAlive = true;
			this.unlockSwitch.OnActivate += new Action(this.unlockSwitch_OnActivate);
			// The plunger sits 54 pixels right of and 18 pixels below the portal.
			this.unlockSwitch.Position = new Vector2(this.Position.X + 54f, this.Position.Y + 18f);
			this.unlockSwitch.Initialize();
			Portal.Portals.Add(this);
			// Re-sorting after each add keeps the list in Index order for the wrap-around search.
			Portal.Portals.Sort((Portal p1, Portal p2) => p1.Index.CompareTo(p2.Index));
			// This plays the PORTAL_OUT sound on frame 1 of the warp animation; Loaded attaches
			// it.
			this.frameChangeWarpOut = delegate(int i)
			{
				if (i == 1)
				{
					SoundHelper.Play(SoundNames.PORTAL_OUT, 1f, 0f);
				}
			};
			this._showPlayer += new Action(this.ShowPlayer);
		}

		public override void Load(BinaryReader reader)
		{
			// The read order (AnimationFrame, IsUnblocked, Index, then base) must match Save.
			this.AnimationFrame = reader.ReadInt32();
			this.IsUnblocked = reader.ReadBoolean();
			this.Index = reader.ReadInt32();
			base.Load(reader);
		}

		public override void Loaded()
		{
			base.Loaded();
			this.warpAnimation = Database.GetAnimationPooled("prop_portal_warp", false);
			this.warpAnimation.FrameChanged = this.frameChangeWarpOut;
			this.warpOutAnimation = Database.GetAnimationPooled("prop_portal_warpout", false);
			this.activeAnimation = Database.GetAnimationPooled("prop_portal_activated", false);
			this.activeAnimation.Play();
			this.animation = Database.GetAnimationPooled("prop_portal", false);
			this.animation.SetFrame(this.AnimationFrame);
			this.flameAnimation = Database.GetAnimationPooled("prop_portal_flame", false);
			this.flameAnimation.Play();
			this.shadow = Database.GetAtlasTexture("Prop/prop_portal_shadow");
			// This depends on saveKey, which is set in Initialize.
			this._isUnblocked = GlobalShare.WorldSaveState.GetBoolVarible(this.saveKey);
			// An arriving portal plays the warp-in once, with ShowPlayer called at its end, and
			// then raises the TeleportedTo script event.
			if (this._teleportedTo)
			{
				this.warpAnimation.Play(false, this._showPlayer);
				this._teleportedTo = false;
				if (this.TeleportedTo != null)
				{
					this.TeleportedTo();
				}
			}
			this.unlockSwitch.Loaded();
			// An unblocked portal drops the plunger, so Draw and the switch stop showing it.
			if (this._isUnblocked)
			{
				this.unlockSwitch.IsAlive = false;
			}
			// Clearing this keeps a reloaded portal from sending the player on again.
			this.warpingOut = false;
		}

		public override void Save(BinaryWriter writer)
		{
			writer.Write(this.AnimationFrame);
			writer.Write(this.IsUnblocked);
			writer.Write(this.Index);
			base.Save(writer);
		}
	}
}
