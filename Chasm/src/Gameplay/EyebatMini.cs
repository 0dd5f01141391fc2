/*
 * Defines a smaller floating temple enemy that idles and drifts around points near the local
 * player, with a trail effect on its idle animation. EnterState chooses the animation and the
 * first seek target. UpdateState has no attack branch of its own: it keeps refreshing the seek
 * target until the player is far away and HasPlayerDamaged is not set.
 */
namespace Chasm.Gameplay
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using welsalor.common;
    using welsalor.common.Debug;
    using welsalor.common.Scripting;
    using Chasm.Graphics;

    [Category("Temple")]
    public class EyebatMini : FloatyEnemy
    {
        Animation2D _idleAnimation;

        public EyebatMini()
        {
            this.InitializeBody(12, 12);
            this.DefaultState = EnemyState.Idle;
        }

        protected override void LoadAnimations()
        {
            this._idleAnimation = Database.GetAnimationPooled("eyebatmini_idle");
            // The trail effect is set up on the idle animation, the only animation this bat loads,
            // before base.LoadAnimations runs.
            this._idleAnimation.AnimationEffect = AnimationEffect.Trail;
            this._idleAnimation.TrailConfig = new TrailConfig
            {
                ElapsedTime = 0f,
                FadeTime = 0.09f,
                SpawnRate = 0.02f
            };

            base.LoadAnimations();
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            this.ChangeState(EnemyState.Idle);
            // ChangeSpeed is drawn from a lower range, 0.02 to 0.04, than the Eyebat's 0.03 to
            // 0.07.
            this.ChangeSpeed = Utility.RandomBetween(0.02f, 0.04f);
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (this.State)
            {
                case EnemyState.Idle:
                    if (this.LastState == EnemyState.Attack)
                        this.StayIdled = 0.5f;
                    this.PlayAnimation(this._idleAnimation);
                    this._hoverOffset = 0;
                    this._rotattime = 0;
                    break;
                case EnemyState.Seek:
                    // Seek speed is drawn from 0.8 to 1.2. The first target lies within 16 units
                    // of the player in X, and from 32 less to 20 more in Y.
                    this.CurrentSpeed = Utility.RandomBetween(0.8f, 1.2f);
                    this.TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 16, (int)GlobalShare.LocalPlayer.Position.X + 16), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 32, (int)GlobalShare.LocalPlayer.Position.Y + 20));
                    break;
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The base state is returned unless the Seek branch below returns Idle.
            EnemyState state = base.UpdateState(elapsed);

            switch (this.State)
            {
                case EnemyState.Seek:
                {
                    // Seeking goes on past twice SightDistance while HasPlayerDamaged is set;
                    // otherwise the bat drops to Idle at that range. The target is refreshed when
                    // it is more than 48 units from the player or within 4 units of the bat.
                    if (DistanceToPlayer < SightDistance * 2 || HasPlayerDamaged)
                    {
                        if (Vector2.Distance(TargetPosition, GlobalShare.LocalPlayer.PositionF) > 48f ||
                            Vector2.Distance(TargetPosition, Position) < 4)
                        {
                            TargetPosition = new Vector2(Utility.RandomBetween((int) GlobalShare.LocalPlayer.Position.X - 24, (int) GlobalShare.LocalPlayer.Position.X + 24), Utility.RandomBetween((int) GlobalShare.LocalPlayer.Position.Y - 32, (int) GlobalShare.LocalPlayer.Position.Y + 20));
                        }
                    }
                    else
                        return EnemyState.Idle;
                    break;
                }
            }
            return state;
        }

        public override void PickNewAttackPosition()
        {
            this.LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
            // Uses the same wide box as Eyebat for attack positions: 30 units either side in X,
            // and from 80 less to 10 more in Y.
            this.TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 30, (int)GlobalShare.LocalPlayer.Position.X + 30), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 80, (int)GlobalShare.LocalPlayer.Position.Y + 10));
        }
    }
}
