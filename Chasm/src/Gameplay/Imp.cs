/*
 * Runs a floating enemy that chases the local player in Seek, at a random speed, toward a target
 * point that moves around the player. It drops back to Idle once the player is beyond twice
 * SightDistance. Opacity also works as a switch for whether the imp can be touched: at 0.2 or
 * below, hit tests return an empty result, PreHitCheck fails, HitPlayer fails and the debug box is
 * hidden. All four members use the same 0.2 threshold, so change them together. Initialize forces
 * Idle after the base setup has run.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using welsalor.common;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
    [Category("Keep")]
    public class Imp : FloatyEnemy
    {
        Animation2D _idleAnimation;

        public Imp()
        {
            InitializeBody(12, 12);
            DefaultState = EnemyState.Idle;
        }

        protected override void LoadAnimations()
        {
            _idleAnimation = Database.GetAnimationPooled("imp_idle", false);
            // The trail settings are written onto the pooled idle clip before base.LoadAnimations
            // runs.
            _idleAnimation.AnimationEffect = AnimationEffect.Trail;
            _idleAnimation.TrailConfig = new TrailConfig
            {
                ElapsedTime = 0,
                FadeTime = 0.1f,
                SpawnRate = 0.03f,
            };

            base.LoadAnimations();
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);

            // This runs after base.Initialize, so Idle and its idle animation are set last.
            ChangeState(EnemyState.Idle);
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(_idleAnimation);
                    break;
                case EnemyState.Seek:
                    // The speed is drawn fresh on each Seek entry, between 0.7 and 0.9, so
                    // separate imps move at slightly different rates.
                    CurrentSpeed = Utility.RandomBetween(0.7f, 0.9f);
                    TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 16,
                                                                       (int)GlobalShare.LocalPlayer.Position.X + 16),
                                                 Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 32,
                                                                       (int)GlobalShare.LocalPlayer.Position.Y + 32));
                    break;
                case EnemyState.Patrol:
                    break;
                case EnemyState.Dead:
                    break;
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            var basestate = base.UpdateState(elapsed);
            switch (State)
            {
                case EnemyState.Seek:
                    // This is a leash on the chase. With a SightDistance of 100, the imp keeps
                    // tracking while closer than 200 and returns Idle from 200 on. Inside that
                    // range it uses the same 48 and 4 retarget rule as the Ghost.
                    if (DistanceToPlayer < SightDistance * 2)
                    {
                        if (Vector2.Distance(TargetPosition, GlobalShare.LocalPlayer.PositionF) > 48 || Vector2.Distance(TargetPosition, Position) < 4)
                        {
                            TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 24,
                                                                               (int)GlobalShare.LocalPlayer.Position.X + 24),
                                                         Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 40,
                                                                               (int)GlobalShare.LocalPlayer.Position.Y + 32));
                        }
                    }
                    else
                    {
                        return EnemyState.Idle;
                    }
                    break;
            }
            return basestate;
        }

        public override HitResult HitTest(Rectangle r, bool includeAttackHitboxes)
        {
            // While the imp is nearly transparent, it returns a default HitResult, so the test
            // registers no hit.
            if (Opacity <= 0.2f)
            {
                return default(HitResult);
            }
            else
            {
                return base.HitTest(r, includeAttackHitboxes);
            }
        }

        protected override bool PreHitCheck
        {
            get
            {
                // Both the opacity gate and the base check must pass.
                return Opacity > 0.2f && base.PreHitCheck;
            }
        }

        protected override bool HitPlayer(HitboxStats box, Microsoft.Xna.Framework.Point collisionPoint)
        {
            // The && short-circuits, so base.HitPlayer is never called while opacity is 0.2 or
            // below.
            return Opacity > 0.2f && base.HitPlayer(box, collisionPoint);
        }

        public override void PickNewAttackPosition()
        {
            // This is the same attack-position box as the Ghost's: 30 either side in X, and from
            // Y−80 to Y+10.
            LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
            TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 30,
                                                               (int)GlobalShare.LocalPlayer.Position.X + 30),
                                         Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 80,
                                                               (int)GlobalShare.LocalPlayer.Position.Y + 10));
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            // The debug bounding box is drawn only while the imp can be hit. The base DrawDebug is
            // not called.
            if (Opacity > 0.2f)
            {
                spriteBatch.DrawRectangle(BoundingBox, Color.Fuchsia, false);
            }
        }
    }
}
