/*
 * Base class for one boss attack. It forwards position, velocity, facing and animation to the
 * owning Boss and splits the attack into phases. Update adds elapsed time, asks UpdatePhase for
 * the next phase and switches through ChangePhase when that differs from the current one. It then
 * returns UpdatePattern's result, which subclasses supply.
 */
using System;
using welsalor.common;
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using Chasm.Gameplay;
using welsalor.common.Debug;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public abstract class BossPattern
    {
        protected Boss Boss;

		public PatternPhase CurrentPhase;
		public float ElapsedPatternTime;
		public float ElapsedPhaseTime;
		public Action FinishedCallBack;

        public Animation2D CurrentAnimation { get { return Boss.CurrentAnimation; } }

        public Direction Facing { get { return Boss.Facing; } set { Boss.Facing = value; } }

        public bool IsStunned { get; set; }

        public bool IsTell { get; set; }

        public Vector2 Position { get { return Boss.PositionF; } set { Boss.PositionF = value; } }

        public Vector2 Velocity { get { return Boss.Velocity; } set { Boss.Velocity = value; } }

        protected Player LocalPlayer
        {
            get { return GlobalShare.LocalPlayer; }
            set { GlobalShare.LocalPlayer = value; }
        }

        public BossPattern(Boss boss)
        {
            Boss = boss;
            CurrentPhase = PatternPhase.Phase1;
        }

        /// <summary>
        /// ExitPhase runs before the switch and EnterPhase after it, both before ElapsedPhaseTime
        /// is reset, so EnterPhase still sees the old phase's time.
        /// </summary>
        public void ChangePhase(PatternPhase p)
        {
            ExitPhase();
            CurrentPhase = p;
            EnterPhase();
            ElapsedPhaseTime = 0;
        }

        /// <summary>
        /// Returns value only while HP is below CriticalHealth, and 1 otherwise;
        /// CriticalHealthMulti(1.5f), for example, scales a speed by 1.5 only at critical health.
        /// </summary>
        internal float CriticalHealthMulti(float value)
        {
            if (!IsCritical)
                return 1;
            return value;
        }
        internal bool IsCritical { get { return Boss.HP < Boss.CriticalHealth; } }
        public abstract void Enter();
        public abstract bool PatternReady();
        public virtual void EnterPhase()
		{
		}

        public abstract void Exit();
		public virtual void ExitPhase()
		{
		}

        public abstract void Initialize();
        public virtual void Pause(bool paused)
		{
		}

        /// <summary>
        /// Absolute horizontal distance: X values 10 and 40 give 30 in either order.
        /// </summary>
        protected float GetXDistance(Vector2 one, Vector2 two)
        {
            if (one.X > two.X)
                return one.X - two.X;
            return two.X - one.X;
        }

        /// <summary>
        /// Unlike ChangePhase, this resets to Phase1 without calling ExitPhase.
        /// </summary>
        public void IntializePhase1()
        {
            CurrentPhase = PatternPhase.Phase1;
            ElapsedPhaseTime = 0;
            EnterPhase();
        }

        public virtual void LoadAnimation()
        {
        }

        public void PlayAnimation(Animation2D animation, Action callback = null)
        {
            Boss.PlayAnimation(animation, callback);
        }

        public bool Update(float elapsed)
        {
            ElapsedPatternTime += elapsed;
            PatternPhase nextPhase = UpdatePhase(elapsed);
            if (nextPhase != CurrentPhase)
                ChangePhase(nextPhase);
            return UpdatePattern(elapsed);
        }

        /// <summary>
        /// The base version only adds to ElapsedPhaseTime, so an override that skips it leaves that
        /// time at its reset value.
        /// </summary>
        public virtual PatternPhase UpdatePhase(float elapsed)
		{
            ElapsedPhaseTime += elapsed;
			return CurrentPhase;
		}

        public abstract bool UpdatePattern(float elapsed);

        /// <summary>
        /// Sets horizontal velocity to plus or minus Speed toward the target, keeps the vertical
        /// velocity, faces the same way and returns false. At equal X it moves left.
        /// </summary>
        public virtual bool UpdateSeek(float elapsed, Vector2 target, float Speed)
        {
            Velocity = new Vector2(target.X > Position.X ? Speed : -Speed, Velocity.Y);
            Facing = (target.X > Position.X ? Direction.Right : Direction.Left);
            return false;
        }

		public virtual void WasHit()
		{
		}

        public virtual void Draw(SpriteBatch sb)
        {
        }

        public virtual void CleanUp()
        {
        }
    }
}
