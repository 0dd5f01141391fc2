/*
 * Draws one of three still scenes, chosen from save-state flags, and an animated balloon over the
 * second. Loaded fetches the three atlas textures and the pooled balloon animation, then calls
 * UpdateState to cache the scene number. Draw switches on that cached number, so flag changes show
 * only after UpdateState runs again. Update advances the balloon every frame, whichever scene is
 * shown.
 */
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Graphics;
using welsalor.common.Debug;

namespace Chasm
{
    [Category ("Special")]
    public class BalloonScene : GenericProp
    {
        // Use AtlasTexture rather than Animation2D to keep the colors from bleeding
        private AtlasTexture scene1;
        private AtlasTexture scene2;
        private AtlasTexture scene3;

        private Animation2D balloon;

        private int state;

        public override bool IsCollidable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 3 when rescued_inventor and grant_departed are both set, and 2 when
        /// rescued_inventor and grant_platinum are set but grant_departed is not. Any other case
        /// gives 1; for example, rescued_inventor alone gives 1.
        /// </summary>
        private int DetermineBalloonState
        {
            get
            {
                if (GlobalShare.WorldSaveState.GetBoolValue("rescued_inventor"))
                {
                    if (GlobalShare.WorldSaveState.GetBoolValue("grant_departed"))
                        return 3;
                    else if (GlobalShare.WorldSaveState.GetBoolValue("grant_platinum"))
                        return 2;
                }
                return 1;
            }
        }

        public override void Loaded()
        {
            this.scene1 = Database.GetAtlasTexture("Prop/prop_surface_inventor_scene1");
            this.scene2 = Database.GetAtlasTexture("Prop/prop_surface_inventor_scene2_rig");
            this.scene3 = Database.GetAtlasTexture("Prop/prop_surface_inventor_scene4");

            this.balloon = Database.GetAnimationPooled("prop_surface_inventor_balloon", true);

            this.UpdateState();

            base.Loaded();
        }

        public void UpdateState()
        {
            this.state = this.DetermineBalloonState;
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            this.balloon.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch sb)
        {
            // A state outside 1 to 3 draws nothing.
            switch (this.state)
            {
                case 1:
                    sb.Draw(scene1.Wrap.Texture, new Vector2(0x6b4, 0x8c), scene1.SrcRect, Color.White);
                    break;
                case 2:
                    sb.Draw(scene2.Wrap.Texture, new Vector2(0x6b4, 0x8c), scene2.SrcRect, Color.White);
                    // Only scene 2 adds the balloon, drawn after the scene texture so it sits on
                    // top.
                    balloon.Draw(sb, new Vector2(0x6d5, -7), false, 0.0f, Color.White);
                    break;
                case 3:
                    sb.Draw(scene3.Wrap.Texture, new Vector2(0x6b4, 0x8c), scene3.SrcRect, Color.White);
                    break;
            }
        }
    }
}
