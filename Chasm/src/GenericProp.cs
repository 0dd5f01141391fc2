/*
 * A scene prop that places a collision box in the world, draws a texture-atlas region, checks
 * trigger collisions each frame and writes its flags and geometry to a fixed binary layout. The
 * Position setter keeps Bounds equal to CollisionBox offset by Position, and Initialize recomputes
 * Bounds and resolves AtlasKey into a texture wrap and source rectangle. Once loading is done,
 * Loaded raises OnLoaded for script handlers. Subclasses write their own fields before calling
 * base Save, and read them before calling base Load, so both sides keep the same order.
 */
namespace Chasm
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using welsalor.common;
    using welsalor.common.Graphics;
    using welsalor.common.Scripting.Attributes;
    using Chasm.Gameplay;
    using Chasm.Graphics;
    using Chasm.Scripting;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class GenericProp : Trigger, IDrawableItem, ICollidable
    {
        /// <summary>
        /// Backing delegate for OnLoaded, changed only through the compare-exchange loops below.
        /// </summary>
        private Action _onLoaded;

        [ScriptTrigger]
        public event Action OnLoaded
        {
            // Lock-free add: the combined delegate is swapped in only if the field still holds the
            // value that was read. If another thread changed it in between, the loop retries, so
            // no subscription is lost.
            add
            {
                Action action;
                Action action2 = _onLoaded;
                do
                {
                    action = action2;
                    Action value2 = (Action)Delegate.Combine(action, value);
                    action2 = Interlocked.CompareExchange(ref _onLoaded, value2, action);
                }
                while ((object)action2 != (object)action);
            }
            // Same retry loop as add, but with Delegate.Remove.
            remove
            {
                Action action;
                Action action2 = _onLoaded;
                do
                {
                    action = action2;
                    Action value2 = (Action)Delegate.Remove(action, value);
                    action2 = Interlocked.CompareExchange(ref _onLoaded, value2, action);
                }
                while ((object)action2 != (object)action);
            }
        }

        [AllowEdit(true)]
        public virtual bool IsAlive { get; set; }

        public virtual bool IsUsable { get; set; }

        /// <summary>
        /// For example, an AnimatedProp gives "[AnimatedProp]".
        /// </summary>
        [JsonIgnore]
        public string TypeName => $"[{GetType().Name}]";

        public virtual bool IsScripted { get; set; }

        [AllowEdit(true)]
        public virtual bool IsCollidable { get; set; }

        [AllowEdit]
        public virtual bool IsOneWay { get; set; }

        [AllowEdit]
        public virtual bool FlipTexture { get; set; }

        [AllowEdit]
        public virtual bool FlipTextureVertically { get; set; }

        public virtual bool IgnoreBody { get; set; }

        public virtual bool IsDestructible { get; set; }

        public string Name { get; set; }

        [AllowEdit]
        public virtual string AtlasKey { get; set; }

        [JsonIgnore]
        public Rectangle SourceRect { get; set; }

        public Rectangle CollisionBox { get; set; }

        public virtual float Rotation { get; set; }

        /// <summary>
        /// Picks the first usable size: the atlas region, where any side under 2 becomes 5 (a 1x40
        /// region gives (0,0,5,40)); then the collision box; then a 32x32 default.
        /// </summary>
        [JsonIgnore]
        public virtual Rectangle GetBorder
        {
            get
            {
                if (AtlasKey != null && SourceRect != Rectangle.Empty)
                {
                    return new Rectangle(0, 0, SourceRect.Width < 2 ? 5 : SourceRect.Width,
                        SourceRect.Height < 2 ? 5 : SourceRect.Height);
                }
                if (CollisionBox != Rectangle.Empty)
                {
                    return CollisionBox;
                }
                return new Rectangle(0, 0, 32, 32);
            }
        }

        public virtual Vector2 BorderOffset => Vector2.Zero;

        public virtual bool AlwaysClone => false;

        public virtual bool NeverClone => false;

        private Vector2 _position;

        /// <summary>
        /// Set to true only when Initialize resolved something to draw; a subclass may reset it.
        /// </summary>
        [JsonIgnore]
        protected bool Intialized;

        /// <summary>
        /// Passed to SpriteBatch.Draw as the rotation and drawing origin, and saved with the prop.
        /// </summary>
        public Vector2 Origin;

        [JsonIgnore]
        protected TextureWrap AtlasTexture;

        public Rectangle BoundingBox => Bounds;

        public virtual int SortIndex { get; set; }

        /// <summary>
        /// Setting Position recomputes Bounds: CollisionBox (-8,-16,16,16) at (100,200) gives
        /// (92,184,16,16). Changing CollisionBox by itself does not update Bounds until Position is
        /// set again or Initialize runs.
        /// </summary>
        public virtual Vector2 Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                Bounds = new Rectangle((int)(CollisionBox.X + value.X), (int)(CollisionBox.Y + value.Y),
                    CollisionBox.Width, CollisionBox.Height);
            }
        }

        public string LayerName { get; set; }

        public virtual bool IsForegroundProp => false;

        

        public GenericProp()
        {
        }

        public virtual bool Hit(object sender, DamageType type, int MAT)
        {
            return false;
        }

        /// <summary>
        /// Only stores the field, so Bounds stays unset until Position is assigned or Initialize
        /// runs.
        /// </summary>
        public GenericProp(Vector2 position)
        {
            _position = position;
        }

        /// <summary>
        /// One-way props have their collision height cut to 4 before Bounds is rebuilt; running it
        /// again keeps a height of 4. Intialized becomes true only if AtlasKey is found in
        /// Database.TextureAtlas.
        /// </summary>
        public virtual void Initialize()
        {
            Intialized = false;
            TriggerEnabled = true;
            if (IsOneWay)
            {
                CollisionBox = new Rectangle(CollisionBox.X, CollisionBox.Y, CollisionBox.Width, 4);
            }
            Bounds = new Rectangle((int)(CollisionBox.X + Position.X), (int)(CollisionBox.Y + Position.Y),
                CollisionBox.Width, CollisionBox.Height);
            if (AtlasKey != null && Database.TextureAtlas.ContainsKey(AtlasKey))
            {
                AtlasTexture atlasTexture = Database.TextureAtlas[AtlasKey];
                AtlasTexture = atlasTexture.Wrap;
                SourceRect = atlasTexture.SrcRect;
                Intialized = true;
            }
        }

        public virtual void Loaded()
        {
            if (_onLoaded != null)
            {
                _onLoaded();
            }
        }

        public virtual void Pause(bool paused)
        {
        }

        /// <summary>
        /// Sizes the collision box to the atlas region at (0,0) after Initialize. Bounds keeps the
        /// size Initialize gave it until Position is set again.
        /// </summary>
        public void SetTexture()
        {
            Initialize();
            if (AtlasTexture != null)
            {
                CollisionBox = new Rectangle(0, 0, SourceRect.Width, SourceRect.Height);
            }
        }

        [ScriptMethod]
        public void Disable()
        {
            IsAlive = false;
        }

        [ScriptMethod]
        public void Enabled()
        {
            IsAlive = true;
        }

        /// <summary>
        /// Empty sound names are ignored; the sound plays at the prop's current Position.
        /// </summary>
        [ScriptMethod("play positionalSound", ParameterType.Sound)]
        public void PlaySound(string sound)
        {
            if (string.IsNullOrEmpty(sound))
            {
                return;
            }
            SoundHelper.PlayPositional(sound, Position, 0.6f, 0f, 400f);
        }

        /// <summary>
        /// Dead props skip collision checks completely.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {
            if (!IsAlive)
            {
                return;
            }
            if (IsScripted || CanActivate || TriggerEnabled)
            {
                CheckCollisions(elapsedTime);
            }
        }

        public virtual void Deactivate()
        {
        }

        public virtual void AddCollidables(List<ICollidable> props)
        {
        }

        /// <summary>
        /// The field order must match Load exactly. A null AtlasKey is written as the string "null"
        /// because BinaryWriter.Write(string) throws on null. Base fields come last.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            writer.Write(IsUsable);
            writer.Write(IsAlive);
            writer.Write(IsScripted);
            writer.Write(IsCollidable);
            writer.Write(IsOneWay);
            writer.Write(FlipTexture);
            writer.Write(FlipTextureVertically);
            writer.Write(IgnoreBody);
            writer.Write(IsDestructible);
            if (AtlasKey == null)
            {
                writer.Write("null");
            }
            else
            {
                writer.Write(AtlasKey);
            }
            writer.Write(SourceRect);
            writer.Write(CollisionBox);
            writer.Write(Rotation);
            writer.Write(Origin);
            writer.Write(Position);
            writer.Write(LayerName.NullCheck());
            base.Save(writer);
        }

        /// <summary>
        /// The "null" marker leaves AtlasKey at its current value. Position is assigned after
        /// CollisionBox, so its setter builds Bounds from the loaded box.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            IsUsable = reader.ReadBoolean();
            IsAlive = reader.ReadBoolean();
            IsScripted = reader.ReadBoolean();
            IsCollidable = reader.ReadBoolean();
            IsOneWay = reader.ReadBoolean();
            FlipTexture = reader.ReadBoolean();
            FlipTextureVertically = reader.ReadBoolean();
            IgnoreBody = reader.ReadBoolean();
            IsDestructible = reader.ReadBoolean();
            string str = reader.ReadString();
            if (str != "null")
            {
                AtlasKey = str;
            }
            SourceRect = reader.ReadRectangle();
            CollisionBox = reader.ReadRectangle();
            Rotation = reader.ReadSingle();
            Origin = reader.ReadVector2();
            Position = reader.ReadVector2();
            LayerName = reader.ReadString();
            base.Load(reader);
        }

        /// <summary>
        /// The flip flags combine, so both can apply at once. Position is truncated to whole
        /// pixels, and Platform instances are drawn 4 pixels higher. The debug overlay is drawn
        /// even when the prop is not alive.
        /// </summary>
        public virtual void Draw(SpriteBatch sb)
        {
            if (IsAlive)
            {
                SpriteEffects flip = SpriteEffects.None;
                if (FlipTexture)
                {
                    flip |= SpriteEffects.FlipHorizontally;
                }
                if (FlipTextureVertically)
                {
                    flip |= SpriteEffects.FlipVertically;
                }
                if (AtlasKey == null || AtlasTexture == null)
                {
                    if (GlobalShare.Debug)
                    {
                        sb.DrawRectangle(Bounds, Color.Fuchsia, false);
                    }
                }
                else
                {
                    int offset = 0;
                    if (GetType() == typeof(Platform))
                    {
                        offset = -4;
                    }
                    sb.Draw(AtlasTexture.Texture, new Vector2((int)Position.X, (int)Position.Y + offset), SourceRect,
                        Color.White, Rotation, Origin, 1f, flip, 1f);
                }
            }
            if (GlobalShare.Debug)
            {
                DrawDebug(sb);
            }
        }

        /// <summary>
        /// Draws the Id at the top-left of Bounds. Collidable props also get a marker pixel at
        /// Position and a one-pixel outline of Bounds.
        /// </summary>
        public override void DrawDebug(SpriteBatch sb)
        {
            sb.DrawString(GlobalShare.Font_Small, Id.ToString(), Bounds.TopLeftV(), Color.White);
            if (IsCollidable)
            {
                sb.Draw(GlobalShare.WhitePixel, Position, null, Color.Fuchsia, 0f, Vector2.Zero, 1f, SpriteEffects.None,
                    1f);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(Bounds.X, Bounds.Y, 1, Bounds.Height), Color.Fuchsia);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, 1), Color.Fuchsia);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(Bounds.Right - 1, Bounds.Y, 1, Bounds.Height),
                    Color.Fuchsia);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(Bounds.X, Bounds.Bottom - 1, Bounds.Width, 1),
                    Color.Fuchsia);
            }
        }
    }
}
