/*
 * Makes a tile wall that can be opened to reveal a circular view of hidden content around the
 * player. Initialize looks for the room's "secret_<room id>" local variable. If it exists, the
 * wall stops colliding, and a non-empty value registers an item spawn at TreasureLocation. While
 * the wall is open and the player overlaps it, Update tweens a circle size up to 160 over .2 and
 * then back to 0 when the player leaves, setting the room's IsSecretSource flag. Draw uses that
 * size to render SecretRenderTarget through SecretEffect around the player, and DrawShader draws
 * the tiles only while the circle is open.
 */
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Platforming")]
    public class SecretWall : TileProp
    {
        /// <summary>
        /// dif, start and elapsedColide describe the running tween as change, start size and
        /// elapsed time, and size is the current circle size.
        /// </summary>
        private float dif, elapsedColide = 0, size = 0, start;
        /// <summary>
        /// This records the tween's direction. A change of direction restarts the tween from the
        /// current size.
        /// </summary>
        private bool isColiding = false;

        public override int SortIndex => 100;
        [AllowEdit]
        public Vector2 TreasureLocation { get; set; }

        public override bool IsForegroundProp => true;

        public override void Initialize(Gameplay.RoomInstance instance)
        {
            base.Initialize(instance);

            // The key depends only on the room and not on the wall, so every SecretWall in a room
            // shares it.
            var key = GetKey(instance);
            if (instance.LocalVaribles.ContainsKey(key))
            {
                IsCollidable = false;
                // The variable's presence alone opens the wall. An empty value means the wall is
                // open but has no treasure.
                if(instance.LocalVaribles[key] != "")
                {
                    SpawnSecret(instance, instance.LocalVaribles[key]);
                }
            }
            else IsCollidable = true;
        }

        public void SpawnSecret(Gameplay.RoomInstance parent, string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return;

            // The spawn id joins the item key, room id and wall id. For example, key "gem", room 7
            // and wall 3 give "gem_7_3".
            var spawn = new Gameplay.SpawnPoint(key, TreasureLocation, Gameplay.SpawnType.Item, key + "_" + parent.Id + "_" + Id);
            parent.ItemSpawnPoints.Add(spawn);    
        }

        public string GetKey(Gameplay.RoomInstance instance)
        {
            var parentRoom = GlobalShare.World.OverWorldManager.RoomInstances[instance.Id];

            return string.Format("secret_{0}", parentRoom.Id);
        }

        public override void Loaded()
        {
            base.Loaded();
            // This overrides Initialize's choice with whether the room's Collidables list contains
            // this wall. The size is reset so the circle starts closed.
            IsCollidable = GlobalShare.World.CurrentRoom.Collidables.Contains(this);
            size = 0;
        }

        public override void Load(BinaryReader reader)
        {
            // Base data is written first here, the reverse of the spawners' order, and Save
            // matches it.
            base.Load(reader);
            TreasureLocation = reader.ReadVector2();
        }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(TreasureLocation);
        }

        public override void Update(float elapsedTime)
        {
            // Alpha is forced back to full opacity every frame.
            Alpha = 1;
            base.Update(elapsedTime);

            // Closed walls skip the reveal logic entirely.
            if (IsCollidable) return;
            var time = .2f;
            if(GlobalShare.LocalPlayer.BoundingBox.Intersects(this.Bounds.Deflate(20)))
            {
                GlobalShare.World.CurrentRoom.IsSecretSource = true;
                var target = 160;
                // Growth continues while the size is below 160 or the .2 tween time has not run
                // out.
                if(size < target|| elapsedColide < time)
                {
                    // On entry the tween restarts from the current size. A circle at 60 gets start
                    // 60 and dif 100, so it grows to 160 from where it was.
                    if(!isColiding)
                    {
                        isColiding = true;
                        elapsedColide = 0;
                        start = size;
                        dif = target - start;
                    }

                    elapsedColide += elapsedTime;
                    if(elapsedColide <= time)
                    {
                        // The ease-out takes time, start, change and duration, so it reaches start
                        // plus dif at elapsedColide equal to time.
                        size = welsalor.common.Tween.Circular.EaseOut(elapsedColide, start, dif, time);
                    }
                    else
                    {
                        size = target;
                        // Clamping to 160 and .2 makes the condition at 491 false, so growth stops
                        // until the player leaves.
                        elapsedColide = time;
                    }
                }
                
            }
            else
            {
                if(size > 0)
                {
                    if (isColiding)
                    {
                        isColiding = false;
                        elapsedColide = 0;
                        start = size;
                        // A negative change of the full current size tweens the circle down to 0.
                        dif = -start;
                    }

                    elapsedColide += elapsedTime;
                    if(elapsedColide <= time)
                    {
                        size = welsalor.common.Tween.Quadratic.EaseOut(elapsedColide, start, dif, time);
                    }
                    else
                    {
                        // Once the size reaches 0, the next frame takes the else branch and clears
                        // IsSecretSource.
                        size = 0;
                    }
                }
                else
                {
                    // The room flag is cleared only after the circle has fully closed.
                    GlobalShare.World.CurrentRoom.IsSecretSource = false;
                }
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            if (size > 0)
            {
                // The camera matrix is captured so the batch can be reopened in world space
                // afterwards.
                var matrix = GlobalShare.CurrentMatrix;
                // The centre is given in screen coordinates because the render target is drawn at
                // the screen origin without the camera matrix.
                var playerPosition = GlobalShare.Camera.WorldToScreen(GlobalShare.LocalPlayer.PositionF);

                GlobalShare.SecretEffect.Parameters["CircleSize"].SetValue(size);
                GlobalShare.SecretEffect.Parameters["CenterPoint"].SetValue( new Vector2(playerPosition.X, playerPosition.Y));
                GlobalShare.SecretEffect.Parameters["FuzzyAmount"].SetValue(.02f);

                // The caller's batch is ended so an immediate-mode batch can apply the effect pass
                // to the single draw that follows. The deferred batch is then reopened with the
                // saved matrix so later draws continue as before.
                sb.End();
                sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null);

                GlobalShare.SecretEffect.Techniques[0].Passes[0].Apply();
                sb.Draw(GlobalShare.SecretRenderTarget, Vector2.Zero, Color.White);

                sb.End();

                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, matrix);
               
            }
            else
            {
                // When the circle is closed, the tiles draw normally.
                base.Draw(sb);
            }
        }

        public void DrawShader(SpriteBatch spriteBatch)
        {
            // This is the reverse of Draw: the tiles go through here only while the circle is
            // open.
            if (size > 0)
            {
                base.Draw(spriteBatch);
            }
        }
    }
}
