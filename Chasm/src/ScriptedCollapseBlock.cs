/*
 * Makes a collidable block that stands until a script calls Collapse with a delay. Collapse spawns
 * two dirt effects at once, and Update counts the delay down, then plays the block's animation and
 * a positional sound. When the animation reports finished, the block sets IsAlive to false, and
 * after that Update does nothing. The editable animation key is saved before the base data.
 */
using System.IO;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Special")]
    public class ScriptedCollapseBlock : AnimatedProp
    {
        [AllowEdit] 
        public override string AnimationKey { get; set; }

        private bool doCollapse;
        private float collapseTime;

        public override bool IsCollidable
        {
            get { return true; }
        }

        public override void Loaded()
        {
            base.Loaded();
        }

        public override void Load(BinaryReader reader)
        {
            AnimationKey = reader.ReadString();
            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(AnimationKey.NullCheck());
            base.Save(writer);
        }

        [ScriptMethod]
        public void Collapse(float delay)
        {
            // Delay in seconds; zero or a negative value starts the collapse on the next Update.
            collapseTime = delay;
            doCollapse = true;

            // Dirt appears 8 and 26 units right of the block and 42 units below its position.
            GlobalShare.World.ParticleManager.AddDirtEffect(Position + new Vector2(8, 42));
            GlobalShare.World.ParticleManager.AddDirtEffect(Position + new Vector2(26, 42));
        }

        public override void Update(float elapsed)
        {
            // Once killed, nothing runs here, not even base.Update.
            if (IsAlive)
            {
                base.Update(elapsed);

                if (doCollapse)
                {
                    collapseTime -= elapsed;
                    if (collapseTime <= 0)
                    {
                        doCollapse = false;
                        Play();
                        SoundHelper.PlayPositional(SoundNames.BASDEN_BLOCK_COLLAPSE, Position, 0.4f, 0, 400f);
                    }
                }

                // The block is killed as soon as its animation reports finished.
                if (Animation.IsFinished)
                {
                    Kill();
                }
            }
        }

        private void Kill()
        {
            IsAlive = false;
        }
    }
}
