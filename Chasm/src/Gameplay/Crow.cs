/*
 * Crow prop that idles until the local player's hitbox enters its editable CollisionArea, then
 * flies off diagonally and records this in the world save state under SaveKey, so it stays gone on
 * later loads. Load and Save write the three editable properties in the same order, ahead of the
 * base data. Loaded decides from the save state whether the crow is alive and only then fetches
 * animations. Update runs an Idle/Flying state machine, and while flying Draw flips the sprite by
 * flight direction.
 */
#region Using Statements

using welsalor.common.Debug;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common;

#endregion
namespace Chasm.Gameplay
{
    [Category("Animal")]
    public class Crow : Animal
    {
        /// <summary>
        /// Idle loops the idle clips and checks the trigger area; Flying moves the crow each update
        /// until it passes above the top.
        /// </summary>
        private enum CrowState
        {
            Idle,
            Flying
        }

        private CrowState state;

        [AllowEdit]
        public bool FlyRight { get; set; }

        [AllowEdit]
        public string SaveKey { get; set; }

        [AllowEdit]
        public Rectangle CollisionArea { get; set; }

        public override bool IsCollidable
        {
            get {
                return false;
            }
        }

        public override void Load(BinaryReader reader)
        {
            // The read order must match Save exactly: rectangle, key string, flag, then base data.
            CollisionArea = reader.ReadRectangle();

            string saveKey = reader.ReadString();

            // Save writes SaveKey through NullCheck; a stored literal "null" is skipped here, so
            // SaveKey is never set to that text.
            if(saveKey != "null")
                SaveKey = saveKey;

            FlyRight = reader.ReadBoolean();

            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(CollisionArea);
            writer.Write(SaveKey.NullCheck());
            writer.Write(FlyRight);

            base.Save(writer);
        }

        public override void Initialize()
        {
            base.Initialize();
            state = CrowState.Idle;
        }

        public override void Loaded()
        {
            // The crow is alive unless a SaveKey is set and the world save already holds true for
            // it.
            IsAlive = true;

            if(!string.IsNullOrEmpty(SaveKey))
            {
                IsAlive = !GlobalShare.WorldSaveState.GetBoolValue(SaveKey);
            }


            // A dead crow gets no animations, which is why Update and Draw return before touching
            // currentAnimation when IsAlive is false.
            if(IsAlive)
            {
                idleAnimation1 = Database.GetAnimationPooled("npc_crow_idle1");
                idleAnimation2 = Database.GetAnimationPooled("npc_crow_idle2");
                currentAnimation = idleAnimation1;
                currentAnimation.Play();
            }
        }

        public void FlyOff()
        {
            if(!GlobalShare.WorldSaveState.GetBoolValue(SaveKey))
            {
                // The flag is stored before the state changes, so the crow stays gone on the next
                // load even if its flight never finishes.
                GlobalShare.WorldSaveState.SetVarible(SaveKey, true);
                state = CrowState.Flying;
                currentAnimation = Database.GetAnimationPooled("npc_crow_fly2");
                currentAnimation.Play();

                SoundHelper.PlayPositional(SoundNames.CROW, Position, .3f, 0, 400);
            }
        }

        public override void Update(float elapsedTime)
        {
            if(!IsAlive)
                return;

            currentAnimation.Update(elapsedTime);

            if(state == CrowState.Idle)
            {
                if(currentAnimation.IsFinished)
                {
                    Animation2D nextAnimation = idleAnimation1;

                    // Only after a plain idle loop, a 0 from RandomBetween(0, 7) plays the second
                    // idle clip together with the crow call; after that the first idle always
                    // follows.
                    if(currentAnimation == idleAnimation1 && Utility.RandomBetween(0, 7) == 0)
                    {
                        nextAnimation = idleAnimation2;
                        SoundHelper.PlayPositional(SoundNames.CROW, Position, .3f, 0, 400);
                    }

                    currentAnimation = nextAnimation;
                    currentAnimation.Play();
                }

                // The trigger is tested on every idle update, including updates where a clip has
                // just restarted.
                if(Utility.CollideRectangles(CollisionArea, GlobalShare.LocalPlayer.HitBox))
                    FlyOff();
            }
            else
            {
                // The step is per update and not scaled by time; from Y=100 it takes 88 updates of
                // -1.2 to get below -5.
                Vector2 speed = new Vector2((FlyRight ? 1 : - 1) * 2.6f, -1.2f);
                Position += speed;

                // Marking the crow dead stops both Update and Draw; nothing shown revives it.
                if(Position.Y < -5)
                    IsAlive = false;
            }

            base.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch sb)
        {
            if(!IsAlive)
                return;

            bool flip = FlipTexture;

            // While flying, the flip follows FlyRight instead of the prop's FlipTexture setting.
            if(state == CrowState.Flying)
                flip = FlyRight;


            currentAnimation.Draw(sb, Extensions.Truncate(Position), flip, 0, Color.White);
        }
    }
}
