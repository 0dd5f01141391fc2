/*
 * Measures damage per second against a target prop. Hit adds each blow to a running total and
 * starts the clock, and Update divides that total by the seconds counted since the first blow.
 * After more than five seconds with no new damage, Update zeroes the total, the rate and the
 * clock, and counting stops until the next hit. Draw shows both figures above the prop's box.
 */
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;

namespace Chasm
{
    [Category("Utility")]
    public class DPSCounter : GenericProp
    {
        #region Properties

        public override Rectangle GetBorder
        {
            get
            {
                return new Rectangle(1,0,49,49);
            }
        }
        public override bool IsCollidable
        {
            get
            {
                return false;
            }
        }
        public override bool IsDestructible
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Variables

        float Damage;
        float DPS;
        float seconds;
        float lastDamage;
        /// <summary>
        /// Time the total has gone unchanged. It is compared against lastDamage, which Update
        /// refreshes only while counting.
        /// </summary>
        float secondssame;
        bool count;

        #endregion

        #region Methods

        public override void Update(float elapsedTime)
        {
            if (this.count)
            {
                this.seconds += elapsedTime;
            }

            // Compares the total with the value recorded on the previous counting frame, so a hit
            // since then resets the idle timer instead of advancing it.
            if (this.Damage == this.lastDamage)
            {
                this.secondssame += elapsedTime;

                // After more than five seconds without a new hit the session ends, and the next
                // Hit starts a fresh total and clock.
                if (this.secondssame > 5)
                {
                    this.Damage = 0;
                    this.secondssame = 0;
                    this.DPS = 0;
                    this.seconds = 0;

                    this.count = false;
                }
            }
            else
            {
                this.secondssame = 0;
            }

            if (this.count)
            {
                this.lastDamage = this.Damage;
                // Average over the whole session: 30 damage after 1.5 counted seconds gives 20.
                // Hit sets count before this runs, so seconds has already grown by this frame's
                // time.
                this.DPS = this.Damage / this.seconds;
            }

            base.Update(elapsedTime);
        }

        public override bool Hit(object sender, DamageType type, int MAT)
        {
            this.Damage += MAT;
            this.count = true;

            // Blood sprays to the right when the local player stands left of the counter, and to
            // the left otherwise.
            GlobalShare.World.ParticleManager.AddBloodEffect(this.Position.ToPoint(), (GlobalShare.LocalPlayer.Position.X < Position.X) ? Direction.Right : Direction.Left, 10, new Color(94, 57, 73), new Color(131, 97, 86), null);
            // The floating number always uses Cut styling, whatever type was passed in.
            GlobalShare.World.MessageDisplay.AddDamageMessage(MAT, Position + new Vector2(2, -14), DamageType.Cut);
            SoundHelper.PlayPositional(SoundNames.HIT, this.Position, 0.4f, -0.2f, 400);

            return true;
        }

        public override void Draw(SpriteBatch sb)
        {
            sb.DrawRectangle(this.Bounds, Color.Fuchsia, false);

            // The rate is drawn 12 pixels above the box and the running total 26 pixels above it,
            // so the total sits on the upper line.
            sb.DrawString(GlobalShare.Font_Large, this.DPS.ToString(), new Vector2(this.BoundingBox.X + 4, this.BoundingBox.Y - 12), Color.White);
            sb.DrawString(GlobalShare.Font_Large, this.Damage.ToString(), new Vector2(this.BoundingBox.X + 4, this.BoundingBox.Y - 26), Color.White);

            base.Draw(sb);
        }

        #endregion
    }
}
