/*
 * Defines a floating temple enemy that hovers, drifts toward random points around the local
 * player, and makes a telegraphed straight-line dash at the player. EnterState sets each state's
 * animation and first seek target. UpdateState drives the transitions: Seek moves to Attack when
 * CanAttack holds. Attack steps through tell, dash and recovery by checking which animation is
 * current, with no separate sub-state field. The dash direction and force are stored in
 * attackVector and dashForce, set once when the tell ends and lowered on every update. A wing-flap
 * sound is tied to the idle animation and is loaded and deactivated along with the enemy.
 */
namespace Chasm.Gameplay
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using welsalor.common;
    using welsalor.common.Debug;
    using welsalor.common.Scripting;
    using Chasm.Graphics;

    [Category("Temple")]
    public class Eyebat : FloatyEnemy
    {

        /// <summary>
        /// UpdateState tells the attack steps apart by comparing CurrentAnimation against the three
        /// attack animations, so these fields must hold distinct instances.
        /// </summary>
        private Animation2D _idleAnimation;
        private Animation2D _attackTellAnimation;
        private Animation2D _attackAnimation;
        private Animation2D _attackRecoverAnimation;
        /// <summary>
        /// Unit direction from the eyebat to the player, captured once when the tell ends, so the
        /// dash goes in a straight line even if the player moves.
        /// </summary>
        Vector2 attackVector;
        /// <summary>
        /// Current dash speed: set to 8 when the dash starts and lowered by 0.4 on each update, so
        /// the dash slows to a stop over about 20 updates.
        /// </summary>
        float dashForce;
        SoundEmitter flapSound;

        public Eyebat()
        {
            this.InitializeBody(12, 12);
            this.DefaultState = EnemyState.Idle;

            flapSound = new SoundEmitter(SoundNames.EYEBAT_WING_FLAP, 0.5f, 0.4f, false, true);
        }

        protected override void LoadAnimations()
        {
            this._idleAnimation = Database.GetAnimationPooled("eyebat_idle");
            this._attackTellAnimation = Database.GetAnimationPooled("eyebat_attack_tell");
            this._attackAnimation = Database.GetAnimationPooled("eyebat_attack");
            this._attackRecoverAnimation = Database.GetAnimationPooled("eyebat_attack_recover");

            // The flap emitter is loaded with the animations and released in Deactivate, so its
            // lifetime follows the enemy's.
            flapSound.Loaded();

            base.LoadAnimations();

        }

        public override void Deactivate()
        {
            flapSound.Deactivate();
            base.Deactivate();
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            this.ChangeState(EnemyState.Idle);
            this.ChangeSpeed = Utility.RandomBetween(0.03f, 0.07f);
            // Starts the eyebat 32 units toward negative Y from the floor found below its spawn
            // position.
            this.PositionF = GlobalShare.World.FindFloor(Position).Subtract(0, 32);
        }

        public override void Stun()
        {
            // Stuns are ignored during Attack, so once the tell starts, the dash and recovery run
            // to the end.
            if (this.State != EnemyState.Attack)
                base.Stun();
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (this.State)
            {
                case EnemyState.Idle:
                    // Only an idle entered straight from Attack gets a StayIdled of 0.5. The hover
                    // offset and rotation timer reset on every idle entry.
                    if (this.LastState == EnemyState.Attack)
                        this.StayIdled = 0.5f;
                    this.PlayAnimation(this._idleAnimation);
                    this._hoverOffset = 0;
                    this._rotattime = 0;
                    break;
                case EnemyState.Seek:
                    this.CurrentSpeed = Utility.RandomBetween(0.7f, 0.9f);
                    // The first seek target is a random point within 16 units of the player in X,
                    // and from 32 less to 20 more than the player's Y.
                    this.TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 16, (int)GlobalShare.LocalPlayer.Position.X + 16), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 32, (int)GlobalShare.LocalPlayer.Position.Y + 20));
                    break;
                case EnemyState.Attack:
                    this.FacePlayer();
                    this.PlayAnimation(_attackTellAnimation);
                    break;
                case EnemyState.Patrol:
                break;
                case EnemyState.Dead:
                break;
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The flap sound plays only on the update where idle frame 4 first appears, so it
            // sounds once per idle loop rather than on every update that frame is held.
            if (CurrentAnimation == _idleAnimation && CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 4)
            {
                flapSound.Play();
                flapSound.Update(elapsed, this.Position);
            }
            
            // The base result is returned unless a case below returns its own state, which then
            // takes its place.
            EnemyState state = base.UpdateState(elapsed);

            switch (this.State)
            {
                case EnemyState.Seek:
                {
                    // Order matters here. An attack chance wins first. Otherwise the bat keeps
                    // seeking while it is within twice SightDistance (for example, 200 units for a
                    // SightDistance of 100) and drops to Idle beyond that.
                    if (CanAttack)
                    {
                        return EnemyState.Attack;
                        
                    }
                    else if (DistanceToPlayer < SightDistance * 2)
                    {
                        // A new point is picked when the old one is more than 48 units from the
                        // moving player or the bat has come within 4 units of it. For example, if
                        // the player walks 60 units away from the target, the target is refreshed
                        // on the next update.
                        if (Vector2.Distance(TargetPosition, GlobalShare.LocalPlayer.PositionF) > 48f ||
                            Vector2.Distance(TargetPosition, Position) < 4)
                        {
                            TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 24, (int)GlobalShare.LocalPlayer.Position.X + 24), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 40, (int)GlobalShare.LocalPlayer.Position.Y + 20));
                        }
                    }
                    else
                        return EnemyState.Idle;
                    break;
                }
                case EnemyState.Attack:
                {
                    if (CurrentAnimation == _attackTellAnimation)
                    {
                        // The tell lasts just over 0.6 seconds of Attack state. Then the bite
                        // sound plays, the bat faces the player again, and the dash direction and
                        // force are fixed.
                        if (ElapsedStateTime > 0.6f)
                        {
                            SoundHelper.PlayPositional(SoundNames.EYEBAT_BITE_ATTACK, this.Position, 0.4f, 0.1f, 400f);
                            FacePlayer();
                            this.PlayAnimation(_attackAnimation);
                            attackVector = GlobalShare.LocalPlayer.Position - this.Position;
                            attackVector.Normalize();
                            dashForce = 8f;
                        }
                    } 
                    else if (CurrentAnimation == this._attackAnimation)
                    {
                        // The force is lowered by 0.4 before it is applied, so the first dash
                        // update moves at 7.6. The recover animation starts once the force reaches
                        // zero or less.
                        dashForce -= 0.4f;
                        this.Velocity = attackVector * dashForce;
                        if (dashForce <= 0)
                        {
                            PlayAnimation(_attackRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation == this._attackRecoverAnimation && CurrentAnimation.IsFinished)
                    {
                        // The bat returns to Idle only after the recover animation finishes, and
                        // that Idle entry applies the 0.5 StayIdled pause.
                        return EnemyState.Idle;
                    }
                break;
                }
            }
            return state;
        }

        public override void PickNewAttackPosition()
        {
            this.LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
            // Attack positions come from a wider box than seek targets: 30 units either side in X,
            // and from 80 less to 10 more in Y. The player's position at the moment of picking is
            // stored in LastPlayerPos.
            this.TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 30, (int)GlobalShare.LocalPlayer.Position.X + 30), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 80, (int)GlobalShare.LocalPlayer.Position.Y + 10));
        }


        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
    }
}
