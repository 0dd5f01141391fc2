/*
 * A flying enemy that hovers beside the local player and then charges through them. In Idle it
 * steers toward a strip at the player's side; once it has idled long enough and overlaps that
 * strip, it fixes a heading and charges in Attack, then returns to Idle near the end point. A
 * damaging hit that leaves it alive sends it into KnockedBack. UpdateState picks the next state
 * each tick, and EnterState sets up animations and per-state fields on entry.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
	public class Eyeball : Enemy
	{
		public Eyeball()
		{
			Type = EnemyType.Eyeball;
			
            MaxHP = 8;
            ATT = 2;
            DEF = 0;
            Speed = 0.75f;
            XP = 25;
			
			IgnoreGravity = true;
            IgnoreWalls = true;
			IdleTimeMin = 0.5f;

			int w = 14; 
			int h = 14; 
			InitializeBody(w, h);
            
			DefaultState = EnemyState.Idle;

            IdleAnimation = Database.GetAnimation("eyeball_idle");
            attackAnimationStart = Database.GetAnimation("eyeball_attack_start");
            attackAnimationEnd = Database.GetAnimation("eyeball_attack_end");
            
            // The slice texture is cut from the 18 by 24 region at the top-left of the idle
            // texture.
            CreateSliceTexture(IdleAnimation.Texture, new Rectangle(0, 0, 18, 24), SliceType.Bisect);
		}

		public override bool Hit(DamageInfo info)
		{
			bool dealtDamage = base.Hit(info);
			if (IsAlive && dealtDamage)
				ChangeState(EnemyState.KnockedBack);
			
			return dealtDamage;
		}

        const int attackDist = 55;
		Animation2D attackAnimationStart;
        Animation2D attackAnimationEnd;
        private Vector2 targetPos;
        private Vector2 attackheading;
		private bool endTriggered;
        private Vector2 randomOffset;
        /// <summary>
        /// The strip is 55 wide and 32 tall, centred on the player's height, 18 px to the side of
        /// the player that faces the eyeball. Example: player X 200 and eyeball X 100 give X from
        /// 127 to 182.
        /// </summary>
        Rectangle attackBounds {
            get {
                int offset = 18;
                return new Rectangle((int)GlobalShare.LocalPlayer.Position. X + ((GlobalShare.LocalPlayer.Position.X > Position.X) ? (-attackDist-offset) : (offset)), (int)GlobalShare.LocalPlayer.Position.Y - 16, attackDist, 32);
            }
        }
        protected override EnemyState UpdateState(float elapsed)
		{
			switch (State) {
				case EnemyState.Idle:
                    {
                        Facing = (GlobalShare.LocalPlayer.Position.X > Position.X) ? Direction.Right : Direction.Left;

                        // It aims at the strip's centre plus the offset drawn on entering Idle, so
                        // it hovers near the centre rather than exactly on it.
                        targetPos = new Vector2(attackBounds.Center.X, (float)attackBounds.Center.Y);
                        targetPos += randomOffset;
                        Vector2 heading = (targetPos) - Position;
                        if (heading != Vector2.Zero)
                            heading.Normalize();

                        // It attacks only after IdleTimeMin (0.5 s) in Idle and while its box
                        // overlaps the strip. The heading is then fixed toward a point 5 px above
                        // the player, and the end point lies 38.5 px past that point, so the
                        // charge carries through.
                        if (ElapsedStateTime > IdleTimeMin && Utility.CollideRectangles(attackBounds, BoundingBox))
                        {
                            Vector2 attackheadingC = new Vector2(GlobalShare.LocalPlayer.Position.X, GlobalShare.LocalPlayer.Position.Y - 5) - this.Position;
                            if (attackheadingC != Vector2.Zero)
                                attackheadingC.Normalize();
                            
                            attackheading = attackheadingC;
                            targetPos = new Vector2(GlobalShare.LocalPlayer.Position.X, GlobalShare.LocalPlayer.Position.Y - 5) + (attackheading * (38.5f));
                            return EnemyState.Attack;
                            
                        }
                        else
                        {
                            Velocity = heading * Speed;
                        }
                        break;
                    }

				case EnemyState.Attack:
                    {
                        // The end animation starts within 7 px of the end point, and Idle follows
                        // within 2 px. Because of the else, both never happen on the same tick.
                        if (!endTriggered && Vector2.Distance(Position, targetPos) < 7f)
                        {
							endTriggered = true; 
							PlayAnimation(attackAnimationEnd);
                        }
						else if(endTriggered && Vector2.Distance(Position, targetPos) < 2f)
						{
                            return EnemyState.Idle;
                        }

                        Velocity = (attackheading * (Speed * 3f));
                        
                        break;
                    }

				case EnemyState.KnockedBack:
                    {
                        // It moves opposite to the most recent charge heading at 3.5 times Speed
                        // for 0.24 s.
                        Velocity = -(attackheading * (Speed * 3.5f));

                        if (ElapsedStateTime >= 0.24f)
                        {
                            return EnemyState.Idle;
                        }
                        break;
                    }
			}

			return State;
		}

		protected override void EnterState()
		{
            switch (State) {
				case EnemyState.Idle:
                    // A new random offset on each entry into Idle changes where it hovers each
                    // time.
                    randomOffset = new Vector2(Utility.RandomBetween(-10, 10), Utility.RandomBetween(-10, 10));
					PlayAnimation(IdleAnimation);
					break;

				case EnemyState.Attack:
                    PlayAnimation(attackAnimationStart);
					// Clearing this lets the end animation trigger on this charge.
					endTriggered = false;
                    break;
				
				case EnemyState.KnockedBack:
                    PlayAnimation(IdleAnimation);
	                break;
			}
            
			base.EnterState();
		}

		public override void DrawDebug(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
		{
			base.DrawDebug(spriteBatch);
			spriteBatch.Draw(GlobalShare.WhitePixel,
                             attackBounds,
                             Color.White * 0.2f);
		}
	}
}
