/*
 * Places a sound source that wraps a SoundEmitter built in Initialize from Sound, MaxVolume,
 * Pitch, Distance and NonPositional. IsAlive doubles as the playing flag: Play and Stop set it,
 * Loaded resumes playback when it is set, and Update passes the prop's position to the emitter
 * only while it is set. Play and Stop are exposed to scripts. Pause and Deactivate forward to the
 * emitter, and the prop draws nothing.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Chasm
{
    [Category("FX")]
    public class SoundProp : GenericProp
    {
        private SoundEmitter emitter;

        #region Defaults
        public override bool IsCollidable => false;

        public override bool CanActivate => false;

        public override bool FlipTexture => false;
        public override bool IsOneWay => false;


        public override bool IsScripted => false;

        public override bool IsDestructible => false;
        public override bool EnemyActivated => false;

        public override bool IsUsable => false;

        public override string AtlasKey { get; set; }

        public override Microsoft.Xna.Framework.Rectangle GetBorder
        {
            get
            {
                return new Microsoft.Xna.Framework.Rectangle(0, 0, 16, 16);
            }
        }
        #endregion

        [AllowEdit(500f)]
        public float Distance { get; set; }

        [AllowEdit(.8f)]
        public float MaxVolume { get; set; }

        [AllowEdit(ParameterType.Float)]
        public float Pitch { get; set; }

        [AllowEdit(ParameterType.SoundName)]
        public string Sound { get; set; }

        [AllowEdit]
        public bool NonPositional { get; set; }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(Distance);
            writer.Write(MaxVolume);
            writer.Write(Pitch);
            // BinaryWriter.Write(string) throws on null, so Sound must be set before saving.
            writer.Write(Sound);
            writer.Write(NonPositional);

            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            // Fields are read in the same order Save wrote them, with base data last.
            Distance = reader.ReadSingle();
            MaxVolume = reader.ReadSingle();
            Pitch = reader.ReadSingle();
            Sound = reader.ReadString();
            NonPositional = reader.ReadBoolean();

            base.Load(reader);
        }

        /// <summary>
        /// This reports false until Initialize has created the emitter.
        /// </summary>
        public bool IsPlaying => this.emitter == null ? false : this.emitter.IsPlaying;
        

        public override void Initialize()
        {
            base.Initialize();
            // The emitter copies the current property values, so Load must run before Initialize
            // for saved values to apply. Later edits take effect only when Initialize runs again.
            // Positional playback is the inverse of NonPositional.
            this.emitter = new SoundEmitter(this.Sound, MaxVolume, Pitch, true, !NonPositional, Distance);
        }

        public override void Loaded()
        {
            // This needs Initialize to have run first, because the emitter is otherwise null.
            this.emitter.Loaded(false);
            if (IsAlive) Play();
            base.Loaded();
        }

        [ScriptMethod]
        public void Play()
        {
            // With the sound volume at 0, Play leaves IsAlive unchanged. A stopped prop therefore
            // stays stopped and will not resume in a later Loaded.
            if (SoundHelper.SoundVolume == 0)
                return;
            IsAlive = true;
            this.emitter.Play();
        }

        [ScriptMethod]
        public void Stop()
        {
            this.emitter.Stop();
            // Clearing the flag stops Update from feeding the emitter and stops Loaded from
            // restarting it.
            IsAlive = false;
        }

        public override void Pause(bool paused)
        {
            this.emitter.TogglePause(paused);
        }

        public override void Deactivate()
        {
            // Deactivate leaves IsAlive as it is, so a later Loaded starts playback again.
            this.emitter.Stop();
            this.emitter.Deactivate();
            base.Deactivate();
        }

        public override void Update(float elapsedTime)
        {
            // This override does not call base.Update.
            if (IsAlive)
                this.emitter.Update(elapsedTime, this.Position);
        }

        public override void Draw(SpriteBatch sb)
        {

        }
    }
}
