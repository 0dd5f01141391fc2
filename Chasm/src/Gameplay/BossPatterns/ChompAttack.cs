/*
 * Runs a ground-bursting bite for the maggot boss directly under the player. Enter places the body
 * 50 units below the room bottom at the player's X and marks a floor crack there. After a 0.5
 * second pause the body rises to 100 units above the bottom and throws rocks as it clears the
 * ground. At the top it plays the chomp animation, then sinks to a point 90 units to one side and
 * 100 units lower than where it started. UpdatePattern returns true once that sink target is
 * reached, and Exit restores the maggot's defaults.
 */
#region Using Statements

using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace Chasm.Gameplay.BossPatterns
{
    public class ChompAttack : BossPattern
    {
        /// <summary>
        /// The cast yields null if the boss is not a BossMaggot, in which case Enter and
        /// UpdatePattern throw.
        /// </summary>
        private BossMaggot maggot;

        public int damage = 16;

        public ChompAttack(Boss boss)
        : base(boss)
        {
            maggot = boss as BossMaggot;
        }

        private AtlasTexture crackTexture;
        
        public override void Initialize()
        {
            // Draw reads this texture, so Initialize must run before the pattern is drawn.
            crackTexture = Database.TextureAtlas["Entity/cracks"];
        }

        public override void LoadAnimation()
        {
            base.LoadAnimation();
            _fx_stickyball = Database.GetAnimationPooled("fx_stickyball");
        }

        public Animation2D _fx_stickyball { get; set; }

        public override bool PatternReady()
        {
            return true;
        }

        private bool phase2;
        private float elapsedtime;
        private float startime;
        /// <summary>
        /// phase0 is the start pause and phase1 is the rise. With both false, UpdatePattern runs
        /// the sink stage unless phase2 is set.
        /// </summary>
        private bool phase0;
        private bool phase1;
        private Vector2 originalPosition;
        private bool projectilesLaunched;
        /// <summary>
        /// Starts false in Enter. It is set when the head comes within 16 units of GroundY, cleared
        /// at the chomp, and set again when the body sinks into a Normal tile.
        /// </summary>
        private bool inDirt;
        private Vector2 offset;
        private Vector2 crackPosition;
        public override bool UpdatePattern(float elapsed)
        {
            if (phase0)
            {
                // The body holds still for startime, 0.5 seconds, because Enter turned
                // updatePosition off. Meanwhile the crack and the chomp loop animation show, and
                // then movement starts.
                if (startime <= 0)
                {
                    phase1 = true;
                    phase0 = false;
                    maggot.updatePosition = true;
                }
                else
                {
                    startime -= elapsed;
                }

                return false;
            }
            else
            {
                if (phase1)
                {
                    // The rise from Bottom+50 to Bottom-100 covers 150 units. Roughly the first 30
                    // run at Enter's speed of 5, and inside 120 units HeadToFloat eases the speed
                    // toward 2.
                    float dist = Vector2.Distance(Position, maggot.TargetPosition);

                    if (dist < 120f)
                    {
                        maggot.CurrentSpeed = Utility.HeadToFloat(maggot.CurrentSpeed, 2f, 0.1f);

                    }

                    if (!inDirt)
                    {
                        if (Position.Y - 16 < maggot.GroundY)
                        {
                            inDirt = true;
                        }
                    }
                    else
                    {
                        // Once the point 10 units above the body is no longer a Normal tile, the
                        // head has broken through. The burst and growl sounds play and rocks
                        // spray, and projectilesLaunched keeps this to once per run.
                        if (!projectilesLaunched)
                        {
                            if (!GlobalShare.World.PointCheckSimple(Position + new Vector2(0, -10), false, false, false, TileType.Normal))
                            {
                                SoundHelper.Play(SoundNames.CATAKILLER_GROUNDBUST, 0.9f, 0f);

                                SoundHelper.Play(SoundNames.CATAKILLER_GROWL, 0.65f, Utility.RandomBetween(0.2f, 0.4f));

                                projectilesLaunched = true;

                                // Fifteen rock particles each pick one of two props. They start at
                                // the ground X spread up to 16 units either side, with a sideways
                                // speed up to 2.5 and an upward (negative Y) speed of 3 to 7.
                                var pos = new Vector2(maggot.GroundPosition.X, 159f);
                                for (int i = 0; i < 15; i++)
                                {
                                    GlobalShare.World.ParticleManager.AddAnimatedParticle(Utility.RandomBetween(0, 2) == 0
                                        ? "prop_cata_rock6"
                                        : "prop_cata_rock4",
                                        pos.Add(
                                        Utility.RandomBetween(-16f, 16f), 0f),
                                        new Vector2(Utility.RandomBetween(-2.5f, 2.5f), Utility.RandomBetween(-7f, -3f)));
                                }
                            }
                        }
                    }

                    // At the top, the sink is aimed at originalPosition plus offset, the chomp
                    // starts, and all phases are left false so the sink stage runs next. inDirt is
                    // cleared so the sinking check can fire.
                    if (maggot.TargetReached)
                    {
                        maggot.TargetPosition = originalPosition + offset;

                        PlayAnimation(maggot.ChompAnimation);
                        phase2 = false;
                        phase1 = false;
                        inDirt = false;
                    }
                }
                else if (phase2)
                {
                    elapsedtime += elapsed;

                    if (elapsedtime > 3f)
                    {
                    }
                }
                else
                {
                    if (!inDirt)
                    {
                        // Once a Normal tile lies 10 units below the body, it is marked as
                        // underground and the exit sound plays once.
                        if (GlobalShare.World.PointCheckSimple(Position + new Vector2(0, 10), false, false, false, TileType.Normal))
                        {
                            inDirt = true;

                            SoundHelper.Play(SoundNames.CATAKILLER_EXIT_SCREEN, 0.8f, 0f);
                        }
                    }

                    // HeadToFloat eases the speed toward 2 on every update of this stage.
                    maggot.CurrentSpeed = Utility.HeadToFloat(maggot.CurrentSpeed, 2f, 0.1f);

                    if (maggot.TargetReached)
                    {
                        // Movement is turned off before reporting completion, and Exit turns it
                        // back on.
                        maggot.updatePosition = false;

                        return true;
                    }
                }
            }

            // Runs in every stage after phase0: once the chomp animation finishes, the head
            // animation replaces it.
            if (CurrentAnimation == maggot.ChompAnimation && CurrentAnimation.IsFinished)
            {
                PlayAnimation(maggot.Head);
            }

            return false;
        }

        public override void Enter()
        {
            maggot.CameraShake(2f);
            // The body starts at the player's X, 50 units below the bottom, and its target is
            // straight above at 100 units above the bottom.
            Position = new Vector2(LocalPlayer.PositionF.X, maggot.RoomBounds.Bottom + 50);
            originalPosition = Position;
            inDirt = false;
            maggot.TargetPosition = new Vector2(Position.X, maggot.RoomBounds.Bottom - 100);
            maggot.ResetBody();
            phase1 = false;
            maggot.CurrentSpeed = 5.0f;
            maggot.Turnspeed = 0.1f;
            maggot.updatePosition = false;
            projectilesLaunched = false;
            startime = 0.5f;
            phase0 = true;

            PlayAnimation(maggot.ChompAnimationLoop);

            // Picks a random side for the sink. The offset X is -90 with ForceFlip.Vert or +90
            // with ForceFlip.NotVert, and Y is +100 in both cases.
            if (Utility.Random5050())
            {
                offset = new Vector2(-90f, 100f);
                maggot.ForceFlip = ForceFlip.Vert;
            }
            else
            {
                offset = new Vector2(90f, 100f);
                maggot.ForceFlip = ForceFlip.NotVert;
            }

            int bottom = maggot.RoomBounds.Bottom;

            // The crack sits on the room bottom at the start X.
            crackPosition = new Vector2(Position.X, bottom);
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            if (phase1 || phase0)
            {
                // The crack is drawn only during the pause and the rise. It is centred
                // horizontally on crackPosition (half the source width, integer division) with its
                // top edge on the room bottom.
                sb.Draw(crackTexture.Wrap.Texture, 
                    crackPosition - 
                    new Vector2(crackTexture.SrcRect.Width / 2, 0),
                    crackTexture.SrcRect,
                    Color.White);
            }
        }

        /// <summary>
        /// Restores the maggot's default flip, speed and movement before PatternCheckHealth.
        /// </summary>
        public override void Exit()
        {
            maggot.ForceFlip = ForceFlip.None;
            maggot.CurrentSpeed = maggot.Speed;
            maggot.updatePosition = true;
            maggot.PatternCheckHealth();
        }
    }
}
