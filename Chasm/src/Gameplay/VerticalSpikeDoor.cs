using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
    /// <summary>
    /// 
    /// A type of 'door' that opens up and down but kills you when hit
    /// 
    /// </summary>
    public class VerticalSpikeDoor : VerticalDoor
    {
        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // Damage zone extends 16 pixels past each side of the door, and is checked every frame
            // the player overlaps.
            if (GlobalShare.LocalPlayer.HitBox.Intersects(new Rectangle(Bounds.X - 16, Bounds.Y, Bounds.Width + 32, Bounds.Height)))
                GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, 20, GlobalShare.LocalPlayer.Position.ToPoint());
        }

    }
}
