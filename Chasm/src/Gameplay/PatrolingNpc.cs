/*
 * NPC that walks between two editable x limits, pausing and turning at each end. Loaded fetches
 * the guard's walk and turn clips before the base NPC loading. UpdateBehaviour then works as a
 * small state machine over the current animation, _idleTime and PatrolLeft. An unfinished turn
 * clip blocks everything, and a positive _idleTime holds the idle clip while it counts down.
 * Otherwise the NPC moves MoveSpeed per call toward the limit for its direction. Load and Save
 * write the patrol settings in matching order before the base data.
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
    [Category("Interactive")]
    public class PatrolingNpc : NPC
    {
        /// <summary>
        /// Time left in the pause at an end, in the same units as elapsed; above zero the NPC
        /// stands still.
        /// </summary>
        private float _idleTime;

        private Animation2D walkLeftAnimation;

        private Animation2D walkRightAnimation;

        private Animation2D turnToLeftAnimation;

        private Animation2D turnToRightAnimation;

        [AllowEdit]
        public Vector2 LeftPoint { get; set; }

        [AllowEdit]
        public Vector2 RightPoint { get; set; }

        [AllowEdit]
        public int IdleTimeMin { get; set; }

        [AllowEdit]
        public int IdleTimeMax { get; set; }

        [AllowEdit]
        public float MoveSpeed { get; set; }

        [AllowEdit]
        public bool PatrolLeft { get; set; }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Loaded()
        {
            walkLeftAnimation = Database.GetAnimationPooled("npc_outpost_guard_walk_left");
            walkRightAnimation = Database.GetAnimationPooled("npc_outpost_guard_walk_right");
            turnToLeftAnimation = Database.GetAnimationPooled("npc_outpost_guard_turntoleft");
            turnToRightAnimation = Database.GetAnimationPooled("npc_outpost_guard_turntoright");

            base.Loaded();
        }

        protected override void UpdateBehaviour(float elapsed)
        {
            // While a turn clip is still playing, nothing else runs, so position and timers hold
            // until the turn ends.
            if(CurrentAnimation == turnToLeftAnimation && !CurrentAnimation.IsFinished ||
                CurrentAnimation == turnToRightAnimation && !CurrentAnimation.IsFinished)
                return;

            if(_idleTime > 0)
            {
                // The pause branch replaces the finished turn clip with the idle clip and counts
                // down.
                if(CurrentAnimation != IdleAnimation)
                    PlayAnimation(IdleAnimation);

                _idleTime -= elapsed;

                // When the pause runs out, a turn for the current direction plays; the first call
                // after it finishes falls through to walking.
                if(_idleTime <= 0)
                {
                    if(PatrolLeft)
                    {
                        PlayAnimation(turnToLeftAnimation);
                    }
                    else
                    {
                        PlayAnimation(turnToRightAnimation);
                    }
                }

                return;
            }

            // A walk clip starts only when the NPC is not already walking, so the clip is not
            // restarted every call.
            if(CurrentAnimation != walkLeftAnimation && CurrentAnimation != walkRightAnimation)
            {
                if(PatrolLeft)
                {
                    PlayAnimation(walkLeftAnimation);
                }
                else
                {
                    PlayAnimation(walkRightAnimation);
                }
            }

            if(PatrolLeft)
            {
                // Movement is per call and not scaled by elapsed, so MoveSpeed is pixels per
                // update.
                Position = new Vector2(Position.X - MoveSpeed, Position.Y);

                // Passing LeftPoint starts the end sequence: a turn clip, an IdleTimeMin pause and
                // a reversed direction. E.g. at X=100 with MoveSpeed 2 and LeftPoint.X=99, the
                // next call reaches 98 and stops there.
                if(Position.X < LeftPoint.X)
                {
                    PlayAnimation(turnToLeftAnimation, true);
                    _idleTime = IdleTimeMin;
                    PatrolLeft = false;
                }
            }
            else
            {
                Position = new Vector2(Position.X + MoveSpeed, Position.Y);

                // This mirrors the left end: passing RightPoint.X turns the NPC, pauses it and
                // reverses it.
                if(Position.X > RightPoint.X)
                {
                    PlayAnimation(turnToRightAnimation, true);
                    _idleTime = IdleTimeMin;
                    PatrolLeft = true;
                }
            }
        }

        public override void Load(BinaryReader reader)
        {
            // The read order mirrors Save field for field; changing one without the other makes
            // saved data read into the wrong properties.
            LeftPoint = reader.ReadVector2();
            RightPoint = reader.ReadVector2();
            IdleTimeMin = reader.ReadInt32();
            IdleTimeMax = reader.ReadInt32();
            MoveSpeed = reader.ReadSingle();
            PatrolLeft = reader.ReadBoolean();
            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(LeftPoint);
            writer.Write(RightPoint);
            writer.Write(IdleTimeMin);
            writer.Write(IdleTimeMax);
            writer.Write(MoveSpeed);
            writer.Write(PatrolLeft);
            base.Save(writer);
        }
    }
}
