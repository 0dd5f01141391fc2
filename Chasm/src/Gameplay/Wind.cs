/*
 * Pushes the local player while they are inside a trigger area and draws drifting smoke particles
 * across it. Entering resets an eased velocity ramp. Each Update then advances the ramp toward
 * MaxVelocity over MaxSpeedTime and pushes the player, until Exited clears the flag. Separately,
 * LoadAnimations fills a pool of six smoke animations and InitializeParticles seeds them. Each
 * Update steps them in the wind's horizontal direction and replaces any finished one in place.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using welsalor.common.Tween;
using welsalor.common.Scripting;
using welsalor.common;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using Chasm.Gameplay;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
    [Category("Effect")]
    public class Wind : GenericProp
    {
        #region Properties

        [AllowEdit]
        public Vector2 MaxVelocity { get; set; }
        [AllowEdit]
        public float MaxSpeedTime { get; set; }
        public override bool IsCollidable
        {
            get { return false; }
        }
        public override bool TriggerEnabled
        {
            get { return true; }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Together with _currentVelocity, this holds the ramp state, and both reset on every
        /// entry.
        /// </summary>
        private float _elapsedWindTime = 0;
        private Vector2 _currentVelocity = Vector2.Zero;
        private bool _controllingPlayer = false;
        float drawelapsed;
        Vector2 _spawnPoint;
        /// <summary>
        /// The last particle X chosen. IntializeAnimation steps it, so successive particles spread
        /// out from _spawnPoint.
        /// </summary>
        int currentX;
        int currentindex;

        #endregion

        #region Methods

	    public override void Entered()
        {
            base.Entered();
            // Control starts only if the player is touching the area at the moment of entry.
            if (this.IsTouchingPlayer)
            {
                this._controllingPlayer = true;
                this._elapsedWindTime = 0;
                this._currentVelocity = Vector2.Zero;
            }
        }

        public void CleanUp()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void InitializeParticles(Vector2 position)
        {
            this._spawnPoint = position;
            this.currentX = (int)position.X;

            // Every particle is stopped first so that each restart below picks a new position and
            // delay. With an empty list nothing is seeded.
            foreach (Animation2D a in WindParticles)
            {
                a.Stop();
            }

            for (int i = 0; i < WindParticles.Count; i++)
            {
                IntializeAnimation(WindParticles[i]);
            }
        }

        void IntializeAnimation(Animation2D a)
        {
            // Each new particle is placed 20 to 60 pixels further downwind than the previous one,
            // and past 200 pixels from the spawn point it wraps back to 20 pixels from it. For a
            // spawn X of 100 with wind to the right, a currentX of 290 plus 40 gives 330, which is
            // past 300, so it becomes 120.
            if (MaxVelocity.X < 0)
            {
                currentX -= Utility.RandomBetween(20, 60);

                if (currentX < _spawnPoint.X - 200)
                {
                    currentX = (int)_spawnPoint.X - 20;
                }
            }
            else
            {
                currentX += Utility.RandomBetween(20, 60);

                if (currentX > _spawnPoint.X + 200)
                {
                    currentX = (int)_spawnPoint.X + 20;
                }
            }

            // SoundPosition doubles as the draw position. The random delay of up to half a second
            // staggers when the particles appear.
            a.SoundPosition = new Vector2(currentX, _spawnPoint.Y);
            a.Play();
            a.DelayedStart = Utility.RandomBetween(0f, 0.5f);
        }

        public override void Exited()
        {
            base.Exited();
            this._controllingPlayer = false;
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if (this._controllingPlayer)
            {
                // While the elapsed time is below MaxSpeedTime, both axes are eased from zero
                // toward MaxVelocity. After that, the last computed velocity is kept.
                if (this._elapsedWindTime < this.MaxSpeedTime)
                {
                    this._elapsedWindTime += elapsedTime;

                    float x = (float)Quadratic.EaseOut(this._elapsedWindTime, 0.0f, this.MaxVelocity.X, this.MaxSpeedTime);
                    float y = (float)Quadratic.EaseOut(this._elapsedWindTime, 0.0f, this.MaxVelocity.Y, this.MaxSpeedTime);

                    this._currentVelocity = new Vector2(x, y);
                }

                // The push is applied every frame the player is under control, not only while the
                // ramp is running.
                GlobalShare.LocalPlayer.Push(this._currentVelocity, false);
            }

            if (this.IsAlive)
            {
                // currentindex alternates between 0 and 1 every 0.1 seconds.
                if(this.drawelapsed <= 0)
                {
                    this.currentindex++;
                    if(this.currentindex > 1)
                    {
                        this.currentindex = 0;
                    }

                    this.drawelapsed = 0.1f;
                }

                this.drawelapsed -= elapsedTime;
                
                for (int i = 0; i < WindParticles.Count; i++)
                {
                    Animation2D a = WindParticles[i];
                    if (a.IsPlaying)
                    {
                        if (a.DelayedStart <= 0)
                        {
                            if (MaxVelocity.X < 0)
                            {
                                // Drift is a fixed 1.5 pixels per update, not scaled by elapsed
                                // time, and begins only after the particle's delay has run out.
                                a.SoundPosition.X -= 1.5f;
                            }
                            else
                            {
                                a.SoundPosition.X += 1.5f;
                            }
                        }
                        a.Update(elapsedTime);
                    }
                    else
                    {
                        // A finished particle is reseeded at a new downwind position instead of
                        // being removed, so the pool size stays constant.
                        IntializeAnimation(a);
                    }
                }
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            if (this.IsAlive)
            {
                for (int i = 0; i < WindParticles.Count; i++)
                {
                    Animation2D a = WindParticles[i];
                    if (a.IsPlaying)
                    {
                        // Particles still waiting on their delay are not drawn.
                        if (a.DelayedStart <= 0)
                        {
                            a.Draw(sb, a.SoundPosition);
                        }
                    }
                }
            }
        }

        public void LoadAnimations()
        {
            WindParticles.Clear();
            for (int i = 0; i < 6; i++)
            {
                WindParticles.Add(Database.GetAnimationPooled("fx_mediumsmokeparticle", false));
            }
        }
        
        List<Animation2D> WindParticles = new List<Animation2D>();

        #endregion

    }
}
