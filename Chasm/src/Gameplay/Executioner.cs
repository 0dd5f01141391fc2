/*
 * An enemy that stands still, steps toward or away from the player, and attacks by spinning an ax
 * on a chain, throwing it forward, letting it drop and dragging it back. EnterState sets each
 * state's animation and motion values, and UpdateState advances that state once per update. During
 * Attack a nested AxState machine moves through Spinup, WaitingForPosition, Flying, Fall,
 * WaitingForReturn and Returning in that order, and ends in Idle when the recover animation
 * finishes. axPosition, axRotation and axSpinSpeed are shared by SpinAx, UpdateState, Draw and
 * DrawDebug, and all of them measure from CastPoint. Draw shows the ax and a tiled chain only
 * while attacking with axVisible set.
 */
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Keep")]
    public class Executioner : Enemy
    {
        /// <summary>
        /// Radius in pixels at which SpinAx holds the ax away from CastPoint while it spins.
        /// </summary>
        private const int ChainLengthIdle = 8;
        /// <summary>
        /// Distance from Position, not from CastPoint, at which a flying ax stops and begins to
        /// fall.
        /// </summary>
        private const int ChainLengthExtended = 128;

        /// <summary>
        /// Radians added to axRotation on each SpinAx call. A full turn takes 40 updates at this
        /// idle rate, since 2π / 0.16 ≈ 39.3.
        /// </summary>
        private const float axIdleSpin = 0.16f;
        /// <summary>
        /// Target rate that Spinup eases axSpinSpeed toward. At 0.33 a full turn takes 20 updates.
        /// </summary>
        private const float axAttackSpin = 0.33f;

        /// <summary>
        /// Value the pull force is reset to on each tug in Returning. It then drops by elapsed * 10
        /// per update, so with elapsed at 1/60 it falls below zero on about the 20th update and the
        /// next tug fires.
        /// </summary>
        private const float axPullForceMax = 3.2f;
   
        private const float MovementDelay = 0.5f;

        private Animation2D _executioner_idle,
            _executioner_stepforward1,
            _executioner_stepforward2,
            _executioner_stepbackward1,
            _executioner_stepbackward2,
            _executioner_pullaxe,
            _executioner_pullaxe_left,
            _executioner_pullaxe_right,
            _executioner_pullaxe_recover,
            _executioner_throwaxe,
            _executioner_throwaxe_tell,
            _executioner_throwaxe_tell_loop,
            _executioner_ax;


        /// <summary>
        /// Stages of one throw, advanced only inside the Attack state.
        /// </summary>
        private enum AxState
        {
            Spinup,
            WaitingForPosition,
            Flying,
            Fall,
            WaitingForReturn,
            Returning
        }

        /// <summary>
        /// Read by CastPoint to lower the chain anchor once the ax has left the spin, and printed
        /// by DrawDebug.
        /// </summary>
        private AxState axState;
        /// <summary>
        /// World position of the ax. SpinAx recomputes it from CastPoint while the ax spins, and
        /// the later stages move it directly.
        /// </summary>
        private Vector2 axPosition;

        /// <summary>
        /// In radians. SpinAx resets it to 0 after each full turn, so it stays within one
        /// revolution either side of zero.
        /// </summary>
        private float axRotation;
        /// <summary>
        /// Set to the idle rate on entering Idle. Only Spinup raises it, so every attack starts its
        /// ramp from the idle rate.
        /// </summary>
        private float axSpinSpeed;

       

        /// <summary>
        /// Downward speed of the falling ax. It grows by 0.3 per update and is capped at
        /// GameSettings.Gravity.
        /// </summary>
        private float axFallspeed;

        /// <summary>
        /// Horizontal step per update that moves the ax back toward the executioner during
        /// Returning.
        /// </summary>
        private float axPullForce;

        /// <summary>
        /// Set on entering Attack and cleared once the ax is pulled within 16 pixels of Position,
        /// which hides it before the recover animation ends.
        /// </summary>
        private bool axVisible;

        /// <summary>
        /// Speed of a Flee or Seek step. It starts at 1.5 and loses 0.05 per update, so a step
        /// lasts about 30 updates before the enemy returns to Idle.
        /// </summary>
        private float slideForce;


        /// <summary>
        /// Gets the position of the Axe Chain origin.
        /// </summary>
        public Vector2 CastPoint
        {
            // During the throw after frame 1, and during the pull frames named below, the anchor
            // comes from the animation's "Chain" reference so the chain follows the hand.
            // Otherwise a fixed offset from Position is used.
            get
            {
                if (CurrentAnimation == _executioner_throwaxe &&
                    CurrentAnimation.CurrentFrame > 1)
                {
                    return CurrentAnimation.GetReference(GroundPosition, "Chain", Facing == Direction.Right);
                }
                else if (CurrentAnimation == _executioner_pullaxe_right &&
                    CurrentAnimation.CurrentFrame < 3)
                {
                    return CurrentAnimation.GetReference(GroundPosition, "Chain", Facing == Direction.Right);
                }
                else if (CurrentAnimation == _executioner_pullaxe_left &&
                    CurrentAnimation.CurrentFrame > 2)
                {
                    return CurrentAnimation.GetReference(GroundPosition, "Chain", Facing == Direction.Right);
                }
                else
                {
                    // 32 pixels above Position and 2 pixels toward the back. For example, facing
                    // right the offset becomes (2, -32).
                    Vector2 offset = new Vector2(-2f, (-32));
                    if (Facing == Direction.Right)
                    {
                        offset.X = -offset.X;
                    }
                    Vector2 c = offset + Position;
                    // Once the ax has been released (Flying or any later stage), the fallback
                    // anchor drops 10 pixels lower.
                    if (State == EnemyState.Attack &&
                        axState != AxState.Spinup &&
                        axState != AxState.WaitingForPosition)
                    {
                        c.Y += 10;
                    }
                    return c;
                }
            }
        }

        /// <summary>
        /// Pulls every animation from the pool.
        /// </summary>
        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            // The ax animation is started here because it is never passed to PlayAnimation below,
            // yet HitTest and DrawDebug read its frames directly.
            _executioner_ax = Database.GetAnimationPooled("executioner_ax");
            _executioner_ax.Play();
            _executioner_idle = Database.GetAnimationPooled("executioner_idle");
            DeathAnimation = Database.GetAnimationPooled("executioner_die");
            _executioner_stepforward1 = Database.GetAnimationPooled("executioner_stepforward1");
            _executioner_stepforward2 = Database.GetAnimationPooled("executioner_stepforward2");
            _executioner_stepbackward1 = Database.GetAnimationPooled("executioner_stepbackward1");
            _executioner_stepbackward2 = Database.GetAnimationPooled("executioner_stepbackward2");
            _executioner_pullaxe = Database.GetAnimationPooled("executioner_pullaxe");
            _executioner_pullaxe_left = Database.GetAnimationPooled("executioner_pullaxe_left");
            _executioner_pullaxe_right = Database.GetAnimationPooled("executioner_pullaxe_right");
            _executioner_pullaxe_recover = Database.GetAnimationPooled("executioner_pullaxe_recover");
            _executioner_throwaxe = Database.GetAnimationPooled("executioner_throwaxe");
            _executioner_throwaxe_tell = Database.GetAnimationPooled("executioner_throwaxe_tell");
            _executioner_throwaxe_tell_loop = Database.GetAnimationPooled("executioner_throwaxe_tell_loop");
        }

        /// <summary>
        /// Sets up the newly entered state. Idle resets the spin rate, Attack prepares the spinning
        /// ax, and Flee and Seek each start a step with the same slide speed.
        /// </summary>
        protected override void EnterState()
        {
            base.EnterState();
            switch (State)
            {
                case EnemyState.Idle:
                    {
                        FacePlayer();
                        PlayAnimation(_executioner_idle, false);
                        axSpinSpeed = axIdleSpin;
                        break;
                    }
                case EnemyState.Attack:
                    {
                        PlayAnimation(_executioner_throwaxe_tell, false);
                        // Called before axRotation is zeroed so axPosition gets a fresh point
                        // around CastPoint. The spin itself then restarts from angle 0.
                        SpinAx();
                        axState = AxState.Spinup;
                        axVisible = true;
                        axRotation = 0;
                        SoundHelper.PlayPositional(SoundNames.CHAIN_SWING, Position, Utility.RandomBetween(0.3f, 0.4f), Utility.RandomBetween(0, 0.1f));
                        break;
                    }
                case EnemyState.Flee:
                    {
                        PlayAnimation(_executioner_stepbackward1, false);
                        slideForce = 1.5F;
                        break;
                    }
                case EnemyState.Seek:
                    {
                        PlayAnimation(_executioner_stepforward1, false);
                        slideForce = 1.5F;
                        break;
                    }

            }

        }

        /// <summary>
        /// Advances the spin by one step: counterclockwise in angle when facing left and the
        /// reverse when facing right. A chain sound plays once per full revolution. The ax is then
        /// placed ChainLengthIdle pixels from CastPoint along the new angle.
        /// </summary>
        private void SpinAx()
        {
            // Facing left adds to the angle and facing right subtracts, so each direction needs
            // its own wrap test below.
            axRotation += Facing == Direction.Left ? axSpinSpeed : -axSpinSpeed;
            if (Facing == Direction.Right)
            {
                if (axRotation <= -MathHelper.TwoPi)
                {
                    axRotation = 0;
                    SoundHelper.PlayPositional(SoundNames.CHAIN_SWING, Position, Utility.RandomBetween(0.3f, 0.4f), Utility.RandomBetween(0, 0.1f));
                }
            }
            else if (axRotation >= MathHelper.TwoPi)
            {
                axRotation = 0;
                SoundHelper.PlayPositional(SoundNames.CHAIN_SWING, Position, Utility.RandomBetween(0.3f, 0.4f), Utility.RandomBetween(0, 0.1f));
            }
            // The ax stays at a fixed radius from CastPoint, so it follows the anchor as the body
            // animates.
            axPosition = CastPoint + Utility.RadiansToVector2(axRotation) * ChainLengthIdle;


        }

        /// <summary>
        /// Returns the state for the next update; returning State keeps the current one. The Attack
        /// case also runs the whole ax sequence.
        /// </summary>
        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // The idle animation is replayed each time it finishes so it keeps repeating.
                    if (CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(_executioner_idle, false);
                    }
                    // The range checks run in order: far, then near, then attack. For example, at
                    // 100 pixels with CanAttackNew set the result is Attack, at 150 it is Seek,
                    // and at 40 it is Flee.
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                    {
                        if (DistanceToPlayerXY.X >= (144))
                        {
                            return EnemyState.Seek;
                        }
                        if (DistanceToPlayerXY.X < (48))
                        {
                            return EnemyState.Flee;
                        }

                      
                        if (CanAttackNew)
                        {
                            return EnemyState.Attack;
                        }

                    }
                    break;
                // Backs away, opposite to Facing. The second step animation only starts after the
                // first one ends.
                case EnemyState.Flee:
                    if (CurrentAnimation == _executioner_stepbackward1 && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(_executioner_stepbackward2, false);
                    }

                    slideForce -= .05F;
                    // Facing left gives a positive X velocity, which moves the body away from the
                    // way it faces.
                    Velocity.X = (Facing == Direction.Left) ? slideForce : -slideForce;
                    if (slideForce <= 0)
                    {
                        return EnemyState.Idle;
                    }

                    break;
                // Same slide decay as Flee, but the movement follows Facing.
                case EnemyState.Seek:

                    if (CurrentAnimation == _executioner_stepforward1 && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(_executioner_stepforward2, false);
                    }

                    slideForce -= .05F;
                    Velocity.X = (Facing == Direction.Left) ? -slideForce : slideForce;
                    if (slideForce <= 0)
                    {
                        return EnemyState.Idle;
                    }

                    break;
                // The hit test runs on every Attack update, whatever the AxState, so the ax also
                // hurts while it spins, lies on the ground or is being pulled back.
                case EnemyState.Attack:
                    if (CurrentAnimation == _executioner_throwaxe_tell && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(_executioner_throwaxe_tell_loop, false);
                    }

                    HitResult hitResult = _executioner_ax.HitTest(axPosition, GlobalShare.LocalPlayer.HitBox, false, axRotation);

                    if (hitResult.IsHit)
                    {
                        // Damage is truncated to an int. For example, a Scaling of 1.5 gives 45.
                        // The hit effect appears only when the player actually took the hit.
                        PlayerHitInfo playerHitInfo = GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, (int)(Scaling * 30), hitResult.Overlap.Center, true, false, false);
                        if (playerHitInfo.WasHit)
                        {
                            GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Cut, hitResult.Overlap.Center.ToVector2());
                        }
                    }
                    // Half the ax frame's height. It is the vertical gap between axPosition and
                    // the ground line when the ax lands, and it also places the dust.
                    float axOriginVertical = _executioner_ax.Info.FrameSize.Y / 2;

                    switch (axState)
                    {
                        case AxState.Spinup:
                            // The spin rate eases up for 0.8 seconds of state time before the ax
                            // may be released.
                            if (axSpinSpeed < axAttackSpin)
                            {
                                axSpinSpeed = Utility.HeadToFloat(axSpinSpeed, axAttackSpin, 0.006f);
                            }
                            SpinAx();
                            if (ElapsedStateTime > 0.8f)
                            {
                                axState = AxState.WaitingForPosition;
                            }
                            break;
                        // Releases the ax when its wrapped angle crosses the release angle in its
                        // direction of spin. WrapAngle keeps both angles in [-π, π]. For example,
                        // facing left with previous 2.50 and current 2.83 crosses 150° (2.618), so
                        // the ax is thrown. The jump across ±π never counts as a crossing, because
                        // the comparison signs do not match there.
                        case AxState.WaitingForPosition:
                            float previousRotation = axRotation;
                            SpinAx();
                            float previousAngle = MathHelper.WrapAngle(previousRotation);
                            float currentAngle = MathHelper.WrapAngle(axRotation);
                            float releaseAngle = (Facing != Direction.Left) 
                                ? MathHelper.WrapAngle(Utility.ConvertDegreesToRadians(30f)) 
                                : MathHelper.WrapAngle(Utility.ConvertDegreesToRadians(150f));
                            // Facing left the angle rises, so the check looks for an upward
                            // crossing. Facing right it falls, so the else branch looks for a
                            // downward one.
                            if (Facing == Direction.Left)
                            {
                                if (previousAngle < releaseAngle && currentAngle >= releaseAngle)
                                {
                                    SoundHelper.PlayPositional(SoundNames.EXECUTIONER_BLADE_THROW, Position, 0.7f, 0.1f);
                                    PlayAnimation(_executioner_throwaxe, false);
                                    axState = AxState.Flying;
                                }
                            }
                            else if (previousAngle >= releaseAngle && currentAngle < releaseAngle)
                            {
                                SoundHelper.PlayPositional(SoundNames.EXECUTIONER_BLADE_THROW, Position, 0.6f, 0.1f);
                                PlayAnimation(_executioner_throwaxe, false);
                                axState = AxState.Flying;
                            }
                            break;
                        // Each update moves the ax 8 pixels forward and 0.8 up. Its rotation turns
                        // toward horizontal, pointing the way the executioner faces.
                        case AxState.Flying:
                            {
                                Vector2 vec = new Vector2(-8f, -0.8f);
                                if (Facing == Direction.Right)
                                {
                                    vec.X = -vec.X;
                                }
                                axPosition += vec;
                                axRotation = Utility.TurnToFace(Facing == Direction.Left ? MathHelper.Pi : 0f, axRotation, 0.1f);
                                // Once the ax is 128 pixels out, the state timer is reset so Fall
                                // can time a 0.2 second hang. The rotation is snapped level so it
                                // no longer turns.
                                if (Vector2.Distance(axPosition, Position) >= ChainLengthExtended)
                                {
                                    ElapsedStateTime = 0f;
                                    axFallspeed = 0f;
                                    axRotation = (Facing == Direction.Left ? MathHelper.Pi : 0f);
                                    axState = AxState.Fall;
                                }
                                break;
                            }
                        case AxState.Fall:
                            // The ax hangs for 0.2 seconds before falling. It then gains 0.3 per
                            // update in speed up to the gravity cap.
                            if (ElapsedStateTime > 0.2f)
                            {
                                axFallspeed += 0.3f;
                                if (axFallspeed > GameSettings.Gravity)
                                {
                                    axFallspeed = GameSettings.Gravity;
                                }

                                axPosition.Y += axFallspeed;
                                // On landing the ax is clamped 1 pixel above the ground line, and
                                // the timer is reset so WaitingForReturn can count one second. A
                                // camera shake and dust mark the impact.
                                if (axPosition.Y >= GroundPosition.Y - axOriginVertical)
                                {
                                    SoundHelper.PlayPositional(SoundNames.EXECUTIONER_BLADE_LAND, axPosition, 0.6f, 0f);
                                    axPosition.Y = GroundPosition.Y - axOriginVertical - 1;
                                    ElapsedStateTime = 0;
                                    GlobalShare.Camera.CameraShake(0.25f, 60, 2);
                                    GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(axPosition.X - 8, axPosition.Y + axOriginVertical));
                                    axState = AxState.WaitingForReturn;
                                }
                            }
                            break;
                        case AxState.WaitingForReturn:
                            if (ElapsedStateTime > 1f)
                            {
                                // The force starts at 0, so the first Returning update subtracts
                                // it below zero and the next update fires the first tug.
                                axPullForce = 0f;
                                axState = AxState.Returning;
                                PlayAnimation(_executioner_pullaxe, false);
                                SoundHelper.PlayPositional(SoundNames.EXECUTIONER_BLADE_PULL, axPosition, 0.4f, Utility.RandomBetween(0.1f, 0.2f));
                            }
                            break;
                        case AxState.Returning:
                            {
                                // After the recover animation starts, nothing else moves. Idle
                                // follows as soon as that animation ends.
                                if (CurrentAnimation == _executioner_pullaxe_recover)
                                {
                                    if (CurrentAnimation.IsFinished)
                                    {
                                        return EnemyState.Idle;
                                    }
                                    break;
                                }
                                else
                                {
                                    // A tug happens each time the decaying force drops below zero:
                                    // dust, the force is reset to its maximum, and the pull
                                    // animation switches between right and left only if the
                                    // current one has finished.
                                    if (axPullForce < 0f)
                                    {
                                        GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(axPosition.X - 8, axPosition.Y + axOriginVertical));
                                        axPullForce = axPullForceMax;
                                        if (CurrentAnimation == _executioner_pullaxe)
                                        {
                                            PlayAnimation(_executioner_pullaxe_right, false);
                                        }

                                        if (CurrentAnimation == _executioner_pullaxe_right && CurrentAnimation.IsFinished)
                                        {
                                            SoundHelper.PlayPositional(SoundNames.EXECUTIONER_BLADE_PULL2, axPosition, 0.4f, Utility.RandomBetween(0.1f, 0.2f));
                                            PlayAnimation(_executioner_pullaxe_left, false);
                                        }
                                        else
                                        {
                                            if (CurrentAnimation == _executioner_pullaxe_left && CurrentAnimation.IsFinished)
                                            {
                                                SoundHelper.PlayPositional(SoundNames.EXECUTIONER_BLADE_PULL, axPosition, 0.4f, Utility.RandomBetween(0.1f, 0.2f));
                                                PlayAnimation(_executioner_pullaxe_right, false);
                                            }
                                        }
                                    }
                                    // A positive force moves the ax against Facing. Since the ax
                                    // was thrown along Facing, this brings it back toward the
                                    // body.
                                    axPullForce -= elapsed * 10f;
                                    axPosition += new Vector2((Facing == Direction.Left) ? axPullForce : (-axPullForce), 0f);
                                    // Within 16 pixels the ax counts as caught: it is hidden and
                                    // the recover animation plays.
                                    if (Vector2.Distance(axPosition, Position) < 16f)
                                    {
                                        PlayAnimation(_executioner_pullaxe_recover, false);
                                        axVisible = false;
                                    }
                                }
                                break;
                            }
                    }
                    break;
            }


            return State;
        }

        /// <summary>
        /// Draws the ax and chain only while attacking with the ax visible, then lets the base draw
        /// the enemy.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (State == EnemyState.Attack && axVisible)
            {
                // The position is truncated to whole pixels.
                _executioner_ax.Draw(spriteBatch, new Vector2((float)((int)axPosition.X), (float)((int)axPosition.Y)), false, axRotation, Color.White);
                AtlasTexture atlasTexture = Database.TextureAtlas["Entity/Keep/enemy_executioner_axechain"];
                float chainLength = Vector2.Distance(CastPoint, axPosition);
                float chainOffset = 0f;

                float rotation = Utility.AngleBetweenVectors(axPosition, CastPoint);
				Vector2 vector = CastPoint - axPosition;
				vector.Normalize();
				// Chain segments are laid from the ax toward CastPoint, one texture height apart.
				// The do-while always draws at least one. Because the test is <=, a length of 40
				// with 8-pixel segments draws 6 segments, at offsets 0 to 40.
				do
				{
					var position = axPosition + vector * chainOffset;

					spriteBatch.Draw(atlasTexture.Wrap.Texture,
                        position,
                        atlasTexture.SrcRect, Color.White, 0f, new Vector2(0f, 1f), 1f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);

					chainOffset += atlasTexture.SrcRect.Height;
				}
				while (chainOffset <= chainLength);
                
            }
            base.Draw(spriteBatch);
        }

        /// <summary>
        /// Leaving Attack sets AlertTime to 5 before the base exit runs. State is read first so it
        /// still holds the state being left.
        /// </summary>
        protected override void ExitState()
        {
            EnemyState state = State;
            if (state == EnemyState.Attack)
            {
                AlertTime = 5f;
            }
            base.ExitState();
        }

        /// <summary>
        /// Adds the ax's translated hitboxes for its current frame, or the bounding box if that
        /// frame has none, plus the AxState name 30 pixels above and pixel markers at CastPoint and
        /// axPosition.
        /// </summary>
        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
            // The hitboxes use the same axPosition and axRotation that HitTest receives, so the
            // shown boxes match what is tested.
            if (_executioner_ax.Info != null && _executioner_ax.Info.Hitboxes.ContainsKey(_executioner_ax.CurrentFrame))
            {
                for (int i = 0; i < _executioner_ax.Info.Hitboxes[_executioner_ax.CurrentFrame].Count; i++)
                {
                    Microsoft.Xna.Framework.Rectangle translated = _executioner_ax.Info.Hitboxes[_executioner_ax.CurrentFrame][i].GetTranslated(axPosition, false, axRotation, _executioner_ax.Info.FlipOffset.X, Scale);
                    spriteBatch.Draw(GlobalShare.WhitePixel, translated, default(Microsoft.Xna.Framework.Rectangle?), Hitbox.GetColor(_executioner_ax.Info.Hitboxes[_executioner_ax.CurrentFrame][i].Type) * 0.3f, 0f, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);
                }
            }
            else
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, BoundingBox, default(Microsoft.Xna.Framework.Rectangle?), Microsoft.Xna.Framework.Color.Blue * 0.3f, Rotation, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);
            }
            spriteBatch.DrawString(GlobalShare.Font_Regular, axState.ToString(), Position - new Vector2(0f, 30f), Microsoft.Xna.Framework.Color.Fuchsia);
            spriteBatch.Draw(GlobalShare.WhitePixel, CastPoint, Microsoft.Xna.Framework.Color.Fuchsia);
            spriteBatch.Draw(GlobalShare.WhitePixel, axPosition, Microsoft.Xna.Framework.Color.Fuchsia);
        }
    }
}
