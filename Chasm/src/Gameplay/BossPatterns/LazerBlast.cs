/*
 * Runs a boss attack in which the maggot slides in from beyond the room's right edge, charges
 * energy at its mouth, fires a horizontal beam across the room while spraying projectiles, and
 * then leaves downward. Enter resets all state and sets the positions. UpdatePattern then steps
 * through the phase1, phase2 and phase3 flags, and inside phase two the finalPhase flag separates
 * charging from firing. Draw renders whichever stage phase two is in, and while the full beam
 * shows it also tests the beam's quad against the player and deals damage. LoadAnimation must run
 * before Initialize, which plays the animations it fetches.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Chasm.Gameplay.BossPatterns;
using Chasm;
using Chasm.Gameplay;
using System.Collections.Generic;

namespace Chasm.Gameplay.BossPatterns
{
    public class LazerBlast : BossPattern
    {
        /// <summary>
        /// One particle of the charge effect, spiralling in toward the mouth; instances are reused
        /// from a fixed pool rather than created per charge.
        /// </summary>
        public class EnergyCircle
        {
            private Vector2 _position;
            private bool _alive;
            private float _size;
            private float _alpha;

            public float OriginalDistance;
            public float CurrentDistance;
            public float Rotation;
            public float RotationSpeed;
            public float OriginalRotationSpeed;
            public float OriginalSize;
            
            public bool InStartPosition;

            public Animation2D Animation;

            /// <summary>
            /// Fetches a pooled looping animation; the animation is needed before IntializeEB or
            /// Draw use it.
            /// </summary>
            public void Intialize()
            {
                Animation = Database.GetAnimationPooled("boss_maggot_particle");
                Animation.Info.IsLoop = true;
            }

            public Vector2 Position
            {
                get { return _position; }
                set { _position = value; }
            }

            public bool Alive
            {
                get { return _alive; }
                set { _alive = value; }
            }

            public float Size
            {
                get { return _size; }
                set { _size = value; }
            }

            public float Alpha
            {
                get { return _alpha; }
                set { _alpha = value; }
            }
        }


        /// <summary>
        /// Quad covering the beam's hit area; its four points are rewritten on each collision
        /// check.
        /// </summary>
        readonly Polygon _blastPoly = new Polygon();

        Animation2D lazer;
        Animation2D fadeOut;
        Animation2D fadeIn;
        Animation2D flash;
        Animation2D lazerHead;

        BossMaggot maggot;

        List<EnergyCircle> circles = new List<EnergyCircle>();

        float _elapsedTime = 0;
        /// <summary>
        /// Set to the number of circles not alive during each charge update.
        /// </summary>
        float currentcircleSize = 0;

        Vector2 _originalTarget;

        float offset;

        /// <summary>
        /// Only the first true flag, checked in this order, is acted on in UpdatePattern; Enter
        /// sets the real starting values.
        /// </summary>
        bool phase1 = true;
        bool phase2 = true;
        bool phase3 = true;
        bool finalPhase = false;

        /// <summary>
        /// Seconds spent charging; respawning of circles stops after 1.3 and the draw effects scale
        /// with it.
        /// </summary>
        float _elapsedParticle = 0;

        bool showFadeOut;

        float flashWait = 0;
        /// <summary>
        /// Countdown to the next projectile during firing; at zero or below one is spawned and the
        /// countdown restarts at 0.05.
        /// </summary>
        float nextProj;

        /// <summary>
        /// Starts as the fade-in beam and switches to the full beam 0.2 seconds into firing.
        /// </summary>
        Animation2D currentLazer;
        /// <summary>
        /// One-pixel-high strip just under the beam line, used as the span for the dripping pixels.
        /// </summary>
        Rectangle blastRect;

        /// <summary>
        /// Builds the 15-circle pool and four placeholder points so CheckLazerAnimation can assign
        /// by index 0 to 3.
        /// </summary>
        public LazerBlast(BossMaggot boss)
            : base(boss)
        {
            this.maggot = boss;
            circles.Clear();
            for (int i = 0; i < 15; i++)
            {
                circles.Add(new EnergyCircle());
            }

            _blastPoly.Points.Add(Vector2.Zero);
            _blastPoly.Points.Add(Vector2.Zero);
            _blastPoly.Points.Add(Vector2.Zero);
            _blastPoly.Points.Add(Vector2.Zero);
        }

        /// <summary>
        /// Fetches the beam, flash and head animations from the pool; Initialize plays three of
        /// them.
        /// </summary>
        public override void LoadAnimation()
        {
            base.LoadAnimation();
            fadeOut = Database.GetAnimationPooled("boss_maggot_lazer_fadeout");
            lazer = Database.GetAnimationPooled("boss_maggot_lazer");
            flash = Database.GetAnimationPooled("boss_maggot_flash");
            fadeIn = Database.GetAnimationPooled("boss_maggot_lazer_fadein");
            lazerHead = Database.GetAnimationPooled("boss_catakiller_head_charging");
        }

        public override void Initialize()
        {
            foreach (EnergyCircle e in circles)
            {
                e.Intialize();
            }
            lazer.Play();
            flash.Play();
            fadeIn.Play();
        }

        /// <summary>
        /// No precondition; the pattern can start at any time.
        /// </summary>
        public override bool PatternReady()
        {
            return true;
        }
               
        /// <summary>
        /// Advances the attack by one update and returns true only when the maggot has left the
        /// room in phase three, which ends the pattern.
        /// </summary>
        public override bool UpdatePattern(float elapsed)
        {
            if (phase1)
            {
                // Slows the approach once within 100 units of the stopping point, passing 2 as the
                // speed HeadToFloat moves toward.
                if (Vector2.Distance(Position, maggot.TargetPosition) < 100)
                    maggot.CurrentSpeed = Utility.HeadToFloat(maggot.CurrentSpeed, 2, 0.01f);

                // On arrival, shakes the camera, plays the warning sound and starts the charging
                // head; the charge itself runs in phase two because Enter set finalPhase.
                if (maggot.TargetReached)
                {
                    phase1 = false;
                    phase2 = true;

                    GlobalShare.Camera.CameraShake(5);

                    _elapsedParticle = 0;
                    currentcircleSize = 0;

                    SoundHelper.PlayPositional(SoundNames.CATAKILLER_LAZER_TELL,
                        this.Position, 1f, 0f, 400);

                    PlayAnimation(lazerHead);
                }
            }
            //Phase 2 Logic
            else if (phase2)
            {
                // Low health sends the pattern to phase three, yet the rest of this update still
                // runs.
                if (maggot.HPLow)
                {
                    phase2 = false;
                    phase3 = true;
                }
                if (maggot.TargetReached)
                {
                    // Freezes the body so the charge and beam stay anchored to fixed positions.
                    maggot.updatePosition = false;

                    if (finalPhase)
                    {
                        _elapsedParticle += elapsed;
                        float angle = Utility.AngleBetweenVectors(new Vector2(Position.X, Position.Y), new Vector2(target.X, target.Y));
                        maggot.Rotation = angle;
                        bool isInPlace = false;

                        // Counts down from the pool size for each alive circle.
                        currentcircleSize = circles.Count;

                        foreach (EnergyCircle e in circles)
                        {
                            if (e.Alive)
                            {
                                currentcircleSize--;
                               
                                // Closer circles move more slowly but spin faster. Example:
                                // distance 50 gives newSpeed 0.5, a step of 2 × max(0.5, 0.6) =
                                // 1.2, spin at half the base speed, and half size.
                                float newSpeed = (e.CurrentDistance / 100f);
                                e.CurrentDistance = Utility.HeadToFloat(e.CurrentDistance, 0, 2f * MathHelper.Max(newSpeed, 0.6f));
                                e.RotationSpeed = e.OriginalRotationSpeed * MathHelper.Max(1f - newSpeed, 0.1f);
                              
                                e.Rotation += e.RotationSpeed;

                                // Wraps the angle back into the range negative to positive pi.
                                if (e.Rotation > Math.PI)
                                    e.Rotation = -MathHelper.Pi;

                                e.Position =
                                     Utility.GetVectorFromDistanceAndAngle(mouthPosition, e.CurrentDistance, e.Rotation);

                                isInPlace = true;
                                e.Alpha = Utility.HeadToFloat(e.Alpha, 1, 0.01f);
                                e.Animation.Update(elapsed);

                                // Spawn distance is at most 100, so newSpeed stays at or below 1
                                // and the size never goes negative.
                                e.Size = e.OriginalSize * (1f - newSpeed);

                                // Circles closer than 10 units are treated as absorbed.
                                if (e.CurrentDistance < 10)
                                {
                                    e.Alive = false;
                                }
                            }
                            else if (_elapsedParticle < 1.3f)
                            {
                                // Dead circles respawn only during the first 1.3 seconds of
                                // charging, which lets the pool drain afterwards.
                                isInPlace = true;
                                IntializeEB(e);
                            }
                        }
                        // Nothing alive and no respawns means the charge is spent; this switches
                        // to firing and records the recoil origin.
                        if (!isInPlace)
                        {
                            finalPhase = false;
                            _elapsedTime = 0;

                            _originalTarget = target;

                            // Minus 200 if the player is left of the aim point, otherwise plus
                            // 200.
                            offset = (originalPlayerPos.X > GlobalShare.LocalPlayer.Position.X) ? -200 : 200;

                            backfire = true;
                            _firingPosition = Position;
                            GlobalShare.World.ParticleManager.AddPinkParticles(Position, 5);

                            GlobalShare.World.ParticleManager.AddEffect(mouthPosition.ToPoint(),
                                -5f, -.5f, 10,
                                Color.White, Color.LightGray, -5.2f, -1f);

                            SoundHelper.PlayPositional(SoundNames.CATAKILLER_LAZER,
                               this.Position, 1f, 0f, 400);
                        }

                        _elapsedTime += elapsed;
                    }
                    else
                    {
                        // Recoil: pushes the body 13 units right, then the else branch eases it
                        // back to the firing position.
                        if (backfire)
                        {
                            Vector2 target = _firingPosition + new Vector2(13, 0);
                            this.Position = Utility.HeadToPosition(Position, target, 3);
                            if (this.Position == target)
                            {
                                backfire = false;
                            }
                        }
                        else
                        {
                            if (this.Position != _firingPosition)
                            {
                                this.Position = Utility.HeadToPosition(Position, _firingPosition, 0.1f);
                            }
                        }

                        if (!showFadeOut)
                        {
                            flash.Update(elapsed);

                            // Past 0.2 seconds the fade-in beam is replaced by the full beam,
                            // which Draw also uses for hit tests.
                            if (_elapsedTime > .2f)
                            {
                                currentLazer = lazer;
                            }

                            nextProj -= elapsed;

                            // At the 0.05 reload one projectile spawns every 0.05 seconds, moving
                            // left with a trail.
                            if (nextProj <= 0)
                            {
                                nextProj = .05f;
                                var p = GlobalShare.World.ProjectileManager.GetProjectile();
                                float speed = 10;
                                Vector2 pos = mouthPosition;
                                Animation2D a = Database.GetAnimationPooled("boss_catakiller_projectile");
                                a.AnimationEffect = AnimationEffect.Trail;
                                a.TrailConfig = new TrailConfig()
                                {
                                    ElapsedTime = 0,
                                    FadeTime = .1f,
                                    SpawnRate = .02f
                                };
                                p.Initialize(ProjectileCategory.Enemy, a, new Vector2(-8, 0), pos, this.Boss.SpawnData.ProjectileDamage3, false, speed);
                                p.KillOnCollision = true;
                                p.DeathSound = new SoundDescription(SoundNames.CATAKILLER_PROJECTILE_HIT, 1, 0);

                                // Moves the mouth to match the recoiled body; the first projectile
                                // still uses the mouth set in Enter.
                                mouthPosition = this.Position + new Vector2(-14, 6);
                            }

                            //Create FadeOut
                            if (_elapsedTime > .3f)
                            {
                                // After 0.3 seconds of firing, switches to the fade-out beam,
                                // which Draw does not hit-test.
                                showFadeOut = true;

                                PlayAnimation(maggot.ChompAnimation, maggot.PlayHead);
                                fadeOut.Play();

                                // Create Dripping Effect
                                int xpos = blastRect.X;
                                float delay = 0;
                                // Drops green pixels along blastRect with random 1 to 24 unit gaps
                                // and 0.01 seconds more delay each; as a do-while it places at
                                // least one even if the strip has no width.
                                do
                                {
                                    GlobalShare.World.ParticleManager.AddPixel(new Vector2(xpos, blastRect.Y + 13),
                                           new Color(10, 93, 69), Vector2.Zero, delay, 0, false);
                                    xpos += Utility.RandomBetween(1, 24);
                                    delay += .01f;
                                }
                                while (xpos < blastRect.Right);
                             
                            }
                        }
                        else
                        {
                            fadeOut.Update(elapsed);
                            
                            // Leaving begins only when the fade-out animation has finished.
                            if (fadeOut.IsFinished)
                            {
                                SoundHelper.Play(SoundNames.CATAKILLER_EXIT_SCREEN, 0.8f);
                                phase3 = true;
                                phase2 = false;
                                _elapsedTime = 0;
                            }
                        }
                        _elapsedTime += elapsed;
                    }
                }
            }
            else if (phase3)
            {
                // Waits half a second in phase three before moving.
                if (_elapsedTime > .5f)
                {
                    // updatePosition is false only after a charge began, so this setup runs once
                    // per exit.
                    if (!maggot.updatePosition)
                    {
                        maggot.CurrentSpeed = .1f;
                        maggot.SoftRestBody();
                        maggot.updatePosition = true;
                        // Aims 200 units below the room's bottom edge so the maggot exits
                        // off-screen.
                        maggot.TargetPosition = new Vector2(maggot.RoomBounds.Center.X, maggot.RoomBounds.Bottom + 200);
                    }

                    maggot.CurrentSpeed = Utility.HeadToFloat(maggot.CurrentSpeed, 3f, 0.01f);
                    if (maggot.TargetReached)
                    {
                        return true;
                    }
                }

                _elapsedTime += elapsed;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the beam quad from the mouth to the aim point's X at mouth height and damages
        /// the player if the quad overlaps their hit polygon.
        /// </summary>
        void CheckLazerAnimation(Animation2D animation)
        {
            Vector2 target = new Vector2(this.target.X, mouthPosition.Y);

            Vector2 line1 = mouthPosition - target;
            Vector2 line1_90 = new Vector2(-line1.Y, line1.X);
            line1_90.Normalize();

            // Half the frame height minus a 4-unit margin; for example a 20-pixel frame gives 8
            // above and 12 below the mouth line, counting the extra 4.
            int height = ((animation.Info.FrameSize.Y - 4) / 2);
            Vector2 offset = new Vector2(0, height);

            // Points go clockwise around the strip; the lower edge is 4 units further out to match
            // the margin.
            _blastPoly.Points[0] = mouthPosition - offset;
            _blastPoly.Points[1] = mouthPosition + offset + new Vector2(0, 4);
            _blastPoly.Points[2] = target + offset + new Vector2(0, 4);
            _blastPoly.Points[3] = target - offset;
           
            _blastPoly.Intialize();

            //Check Collision
            _blastPoly.IsColliding = false;

            Polygon playerPoly = GlobalShare.LocalPlayer.HitPoly;

            // WillIntersect decides the hit; the minimum translation vector gives the knockback
            // position.
            var col = Collisions.PolygonCollision(_blastPoly, playerPoly);

            if (col.WillIntersect)
            {
                _blastPoly.IsColliding = true;

                // Pushes the hit position back along the separating vector so the hit point lies
                // outside the beam.
                Vector2 newPos = GlobalShare.LocalPlayer.Position - col.MinimumTranslationVector;
                GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, this.Boss.SpawnData.ProjectileDamage2, newPos.ToPoint(), true, false, false);
            }
        }

        /// <summary>
        /// Respawns one circle at a random angle and a distance of 13 to 100 from the mouth, half
        /// transparent, with its own spin speed.
        /// </summary>
        void IntializeEB(EnergyCircle ec)
        {
            _ecInitialized++;
            EnergyCircle e = ec;
            e.Alive = true;
            e.Alpha = .5f;
            e.Size = Utility.RandomBetween(.5f, 1);
            e.OriginalSize = 1f;
            // The upper bound 100 matches the divisor in the charge update, which keeps size and
            // speed factors in range.
            e.CurrentDistance = Utility.RandomBetween(13, 100);
            e.Rotation = Utility.RandomBetween(-MathHelper.Pi, MathHelper.Pi);
            e.RotationSpeed = Utility.RandomBetween(.05f, 0.15f);
            e.OriginalRotationSpeed = e.RotationSpeed;
            e.Position = Utility.GetVectorFromDistanceAndAngle(mouthPosition, e.CurrentDistance, e.Rotation);
            e.OriginalDistance = Vector2.Distance(e.Position, mouthPosition);

            e.Animation.Play();
        }
        /// <summary>
        /// Counts respawns since Enter.
        /// </summary>
        int _ecInitialized;

        /// <summary>
        /// Aim point, pushed 200 units past the left wall so the beam spans the whole room.
        /// </summary>
        Vector2 target;
        Vector2 originalPlayerPos;
        /// <summary>
        /// Charge centre and projectile spawn point; it follows the stopping point, not the live
        /// body.
        /// </summary>
        Vector2 mouthPosition;
        bool backfire;
        public bool showBlast;
        /// <summary>
        /// Radius of the white burst drawn at the end of the charge; reset in Enter so each run
        /// bursts again.
        /// </summary>
        float size;
        Vector2 _firingPosition;
        /// <summary>
        /// Resets all phase state and places the maggot outside the right edge. The charge
        /// positions come from the stopping point, so they are valid before the body arrives.
        /// </summary>
        public override void Enter()
        {
            Position = new Vector2(maggot.RoomBounds.Right + 200, maggot.RoomBounds.Center.Y + 50);

            backfire = true;

            maggot.TargetPosition = new Vector2(maggot.RoomBounds.Right - 40, maggot.RoomBounds.Center.Y + 35);

            mouthPosition = maggot.TargetPosition + new Vector2(-10, 6);
            showBlast = true;
            // Aim starts 40 units beyond the left wall and is then pushed out along the firing
            // direction.
            target = new Vector2(maggot.RoomBounds.Left - 40, maggot.RoomBounds.Center.Y + 25);
            originalPlayerPos = target;
            Vector2 normal = target - maggot.TargetPosition;
            normal.Normalize();
            target += (normal * 200);
            finalPhase = true;
            _elapsedTime = 0;
            _ecInitialized = 0;
            currentLazer = fadeIn;
            showFadeOut = false;
            phase2 = false;
            phase1 = true;
            phase3 = false;
            maggot.ResetBody();
            maggot.CurrentSpeed = 3;
            maggot.Turnspeed = .1f;
            // Strip runs from the room's left edge to the stopping point, 4 units below the aim
            // line.
            blastRect = new Rectangle(maggot.RoomBounds.X, (int)target.Y + 4, (int)(maggot.TargetPosition.X - target.X), 1);

            size = 0;
        }

        /// <summary>
        /// Restores the head animation, movement, speed and turn rate, then lets the boss check
        /// health for its next pattern.
        /// </summary>
        public override void Exit()
        {
            PlayAnimation(maggot.Head);
            maggot.updatePosition = true;
            maggot.CurrentSpeed = maggot.Speed;
            maggot.Turnspeed = .08f;
            maggot.PatternCheckHealth();
        }

        /// <summary>
        /// Draws the debug quad first; nothing of the attack is drawn once the maggot is dead, and
        /// only phase two draws anything here.
        /// </summary>
        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            if (GlobalShare.Debug)
            {
                _blastPoly.Draw(GlobalShare.WhitePixel, sb, Color.Tomato);
            }

            if (!maggot.IsAlive)
            {
                return;
            }

            if (phase2)
            {
                if (finalPhase)
                {
                    TimeSpan ts = ChasmGame.GameTime.TotalGameTime;

                    // Pulse frequency grows with charge time, so the glow flickers faster as the
                    // charge builds.
                    float perc = (float)Math.Abs(Math.Sin(ts.TotalSeconds * ((_elapsedParticle / 1.5f) * 5)));

                    Color c = Color.Lerp(new Color(156, 5, 101), new Color(229, 255, 5), perc);

                    // Glow radius grows linearly plus up to 10 of pulse; at 0.75 seconds the base
                    // is 0.75 / 1.5 × 30 = 15.
                    float cir = (_elapsedParticle / 1.5f) * 30 + (Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * ((_elapsedParticle / 1.5f) * 4))) * 10);

                    sb.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture,
                        new Rectangle((int)(mouthPosition.X - cir), (int)(mouthPosition.Y - cir), (int)(cir * 2), (int)(cir * 2)),
                        Database.TextureAtlas["misc/circle"].SrcRect,
                        c * .5f);

                    int numExist = 0;

                    foreach (EnergyCircle e in circles)
                    {
                        if (e.Alive)
                        {
                            numExist++;
                            e.Animation.Draw(sb, e.Position, false, 0, Color.White * e.Alpha, e.Size);
                        }
                    }

                    // Once fewer than 3 circles remain after 1.3 seconds, the burst grows by 100
                    // per draw call until it reaches 1000.
                    if (size < 1000 && numExist < 3 && _elapsedParticle > 1.3f)
                    {
                        size += 100;
                        sb.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture,
                        new Rectangle((int)(mouthPosition.X - size), (int)(mouthPosition.Y - size), (int)(size * 2), (int)(size * 2)),
                        Database.TextureAtlas["misc/circle"].SrcRect,
                        Color.White * .8f);
                    }
                }
                else
                {
                    // Beam angle and length come from the body position to the aim point.
                    int dist = (int)Vector2.Distance(Position, target);
                    float angle = Utility.AngleBetweenVectors(new Vector2(Position.X, Position.Y), new Vector2(target.X, target.Y));

                    Vector2 nVel = target - Position;
                    nVel.Normalize();

                    int lazerWidth = showFadeOut ? fadeOut.Info.FrameSize.X : currentLazer.Info.FrameSize.X;

                    // Tiles needed; the loop draws one more than this. For example, 500 units with
                    // 32-wide frames gives 15, so 16 tiles.
                    int spriteWidth = dist / lazerWidth;

                    float mX = (mouthPosition.X - lazerWidth) + (showFadeOut ? 0 : 7);

                    // The hit test happens here in Draw, once per draw call and only before
                    // fade-out.
                    if (!showFadeOut)
                    {
                        mX = (mouthPosition.X - currentLazer.Info.FrameSize.X);
                        flash.Draw(sb, new Vector2(mX, mouthPosition.Y), true, angle, Color.White);
                        CheckLazerAnimation(currentLazer);
                    }

                    Animation2D stream = showFadeOut ? fadeOut : currentLazer;
                    // Lays the tiles leftward from the mouth, one frame width apart.
                    for (int i = 0; i <= spriteWidth; i++)
                    {
                        stream.Draw(sb, new Vector2(mX - (i * lazerWidth), mouthPosition.Y), true, angle, Color.White);
                    }
                }
            }
        }     
    }
}
