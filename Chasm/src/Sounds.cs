/*
 * Describes and plays sound effects. SoundEmitter owns one SoundEffectInstance: Loaded fetches the
 * effect through SoundHelper and creates the instance. Play starts it, and Update then sets volume
 * and pan each frame from the local player's distance and the camera offset. Deactivate disposes
 * the instance, and a later Loaded builds a fresh one.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Chasm {
	public struct SoundDescription {

		public string Name;
		public float Volume;
		public float Pitch;

		/// <summary>
		/// A pitch of 0 leaves the effect at its normal pitch.
		/// </summary>
		public SoundDescription (string name, float volume = 1f, float pitch = 0f) {
			Name = name;
			Volume = volume;
			Pitch = pitch;
		}

		public bool IsValid {
			get {
				return !String.IsNullOrEmpty (Name);
			}
		}

		/// <summary>
		/// The default struct has a null Name, so IsValid is false for it.
		/// </summary>
		internal static SoundDescription Empty {
			get {
				return new SoundDescription ();
			}
		}
	}

	public class SoundEmitter {

		SoundEffect _effect;
		SoundEffectInstance _effectInstance;

		public string Sound { get; set; }
		public float Distance { get; set; }
		public float MaxVolume { get; set; }
		public float Pitch { get; set; }
		public bool IsLooped, IsPositional /* panned */;

		public bool IsPlaying {
			get {
				if ( _effectInstance == null || _effectInstance.IsDisposed )
					return false;
				return _effectInstance.State == SoundState.Playing;
			}
		}

		public bool IsPaused {
			get {
				if ( _effectInstance == null || _effectInstance.IsDisposed )
					return false;
				return _effectInstance.State == SoundState.Paused;
			}
		}

		public float Volume {
			get {
				if ( _effectInstance == null )
					return 0;
				return _effectInstance.Volume;
			}
		}

		public SoundEmitter (string name, float volume = 1f, float pitch = 0f, bool isLooped = true, bool positional = true, float distance = 400f) {
			Sound = name;
			MaxVolume = volume;
			Pitch = pitch;
			IsLooped = isLooped;
			IsPositional = positional;
			Distance = distance;
		}

		/// <summary>
		/// A live instance is reused, so IsLooped is applied only when a new instance is created.
		/// </summary>
		public void Loaded (bool autoplay = false) {
			if ( !string.IsNullOrEmpty ( Sound ) ) {
				_effect = SoundHelper.GetSound (Sound, false);
				if (_effectInstance == null || _effectInstance.IsDisposed) {
					_effectInstance = _effect.CreateInstance ();
					_effectInstance.IsLooped = IsLooped;
				}
			}
			if ( autoplay )
				Play ();
		}

		public void Deactivate () {
			if ( _effectInstance != null )
				_effectInstance.Dispose ();
		}

		/// <summary>
		/// For positional emitters, the next Update overwrites this volume while the sound plays.
		/// </summary>
		public void SetVolume (float newVolume) {
			if ( _effectInstance != null )
				_effectInstance.Volume = MathHelper.Clamp(newVolume, 0f, 1f);
		}

		/// <summary>
		/// Nothing plays while the global sound volume is zero. Positional sounds start silent and
		/// get their volume from Update.
		/// </summary>
		public void Play () {
			if ( SoundHelper.SoundVolume == 0f )
				return;
			if ( _effectInstance != null && !_effectInstance.IsDisposed ) {
				_effectInstance.Pitch = Pitch;
				_effectInstance.Pan = 0;
				if ( !IsPositional ) _effectInstance.Volume = MaxVolume * SoundHelper.SoundVolume;
				else _effectInstance.Volume = 0;
				_effectInstance.Play ();
			}
		}

		public void Stop () {
			if ( _effectInstance != null && !_effectInstance.IsDisposed )
				_effectInstance.Stop ();
		}

		public void Pause () {
			if ( _effectInstance != null && !_effectInstance.IsDisposed )
				_effectInstance.Pause ();
		}

		public void Resume () {
			if ( _effectInstance != null && !_effectInstance.IsDisposed )
				_effectInstance.Resume ();
		}

		/// <summary>
		/// Expects Loaded to have created the instance already.
		/// </summary>
		public void Update (float elapsedTime, Vector2 position) {
			if ( IsPositional && _effectInstance.State == SoundState.Playing ) {
				var dist = Vector2.Distance (GlobalShare.LocalPlayer.Position, position);
				if (!(dist <= Distance && SoundHelper.SoundVolume > 0f)) {
					_effectInstance.Volume = 0;
					return;
				} else {
					var max = MaxVolume * SoundHelper.SoundVolume;
					// Volume falls linearly to zero at Distance: with MaxVolume 1, SoundVolume
					// 0.5, Distance 400 and dist 200, max is 0.5 and volume is 0.5 - 0.00125 × 200
					// = 0.25.
					var dropoff = MathHelper.Clamp (max - (max / Distance * dist), 0, 1);
					_effectInstance.Volume = dropoff;
					// Pan is the horizontal offset from the camera in screen widths: at a native
					// width of 1280, 640 pixels to the right gives 0.5.
					var diff = (position - GlobalShare.Camera.Position) / (float)GlobalShare.NativeResolution.X;
					var panned = MathHelper.Clamp (diff.X, -1f, 1f);
					_effectInstance.Pan = panned;
				}
			}
		}
		/// <summary>
		/// Only Playing→Paused and Paused→Playing transitions are made; a stopped sound is left
		/// untouched.
		/// </summary>
		internal void TogglePause (bool paused) {
			if ( paused ) {
				if ( _effectInstance.State == SoundState.Playing ) {
					_effectInstance.Pause ();
				}
				return;
			}
			if ( _effectInstance.State == SoundState.Paused )
				_effectInstance.Resume ();
		}
	}
}
