/*
 * Loads, caches and plays sound effects for menus, scripts and world objects, all scaled by one
 * user volume. GetSound is the single loading path: names that belong to the current room's area
 * while playing load through the area content manager into AreaSounds, and all others load through
 * the shared one into Sounds, each cached by name on first use. LoadContent must run first to
 * build the per-area name sets from the Content folders and preload shared sounds, and
 * LoadAreaSounds swaps the area cache when the area changes. Positional playback derives volume
 * and stereo pan from the distance to the camera.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using welsalor.common;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    [ScriptEntity(true)]
    public static class SoundHelper
    {
        /// <summary>
        /// Named UI and gameplay sounds; Play(SoundEffectType) maps each one to a content name and
        /// a volume.
        /// </summary>
        public enum SoundEffectType {
            Menu_Move,
            Menu_Select,
            Menu_Cancel,
            Menu_Error,
            Menu_Input,

            NPC_Interact,
            NPC_Dialogue,

            Pause,

            PickupItem,
            MinigameWin,
            MinigameLose,
        }

        /// <summary>
        /// Multiplier applied on every play path through SoundVolume; for example, 0.5 halves all
        /// volumes.
        /// </summary>
        public static float UserVolume = 1.0f;
        public static float SoundVolume { get { return UserVolume; } }

        /// <summary>
        /// Cache of shared content; nothing in this class removes entries from it.
        /// </summary>
        static readonly Dictionary<string, SoundEffect> Sounds = new Dictionary<string, SoundEffect>();
        /// <summary>
        /// Cache for the current area, emptied by LoadAreaSounds right after the area content
        /// manager is unloaded, so no entry outlives its content.
        /// </summary>
        static Dictionary<string, SoundEffect> AreaSounds = new Dictionary<string, SoundEffect>();

        /// <summary>
        /// Maps an area name to the content keys ("dir/filename") that must be loaded from area
        /// content.
        /// </summary>
        static readonly Dictionary<string, HashSet<string>> AreaSoundNames = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// A name goes to the area cache only when overrideArea is false, the game is playing and
        /// the current room's area lists it; otherwise it goes to the shared cache. Missing entries
        /// are loaded and added on first request, so the same name can end up in both caches.
        /// </summary>
        public static SoundEffect GetSound(string name, bool overrideArea = false)
        {
            if (!overrideArea && GlobalShare.Game.State == ChasmGame.GameState.Playing && AreaSoundNames.ContainsKey(GlobalShare.World.CurrentRoom.Area) && AreaSoundNames[GlobalShare.World.CurrentRoom.Area].Contains(name))
            {
                if (AreaSounds.ContainsKey(name))
                {
                    return AreaSounds[name];
                }
                else
                {
                    AreaSounds.Add(name, GlobalShare.AreaSoundContent.Load<SoundEffect>(name));

                    return AreaSounds[name];
                }
            }
            else
            {
                if (Sounds.ContainsKey(name))
                {
                    return Sounds[name];
                }
                else
                {
                    Sounds.Add(name, GlobalShare.SharedContent.Load<SoundEffect>(name));

                    return Sounds[name];
                }
            }
        }

        public static void LoadContent()
        {
            LoadAreaSoundList();

            PreLoadDirectory("audio/ui");
            PreLoadSounds();
        }

        public static void Play(SoundEffectType type, float pitchoverride = 0.0f)
        {
            switch (type)
            {
                case SoundEffectType.Menu_Move:
                    {
                        Play(SoundNames.MENU_MOVE);
                        break;
                    }

                case SoundEffectType.Menu_Cancel:
                    {
                        Play(SoundNames.MENU_CANCEL);
                        break;
                    }

                case SoundEffectType.Menu_Select:
                    {
                        Play(SoundNames.MENU_SELECT);
                        break;
                    }

                case SoundEffectType.Menu_Input:
                    {
                        Play(SoundNames.MENU_INPUT);
                        break;
                    }

                case SoundEffectType.Menu_Error:
                    {
						// The second argument is the volume, not the pitch; for example, the error
						// sound plays at 0.95 of the user volume.
						Play(SoundNames.MENU_ERROR, 0.95f);
                        break;
                    }


                case SoundEffectType.NPC_Interact:
                    {
						Play(SoundNames.NPC_INTERACT, 0.15f);
                        break;
                    }

                case SoundEffectType.NPC_Dialogue:
                    {
						Play(SoundNames.NPC_DIALOGUE, 0.18f);
                        break;
                    }

                case SoundEffectType.Pause:
                    {
						Play (SoundNames.PAUSE);
                        break;
                    }


                case SoundEffectType.PickupItem:
                    {
						Play (SoundNames.PICKUP_ITEM);
                        break;
                    }

                case SoundEffectType.MinigameLose:
                    {
						Play (SoundNames.MINIGAME_LOSE, 0.6f);
                        break;
                    }

                case SoundEffectType.MinigameWin:
                    {
						Play (SoundNames.MINIGAME_WIN, 0.5f);
                        break;
                    }
            }
        }

        public static void Play(string name, float volume = 1.0f, float pitch = 0.0f)
        {
            SoundEffect se = GetSound(name);
            // The final argument 0 means centered pan.
            se.Play(volume * SoundVolume, pitch, 0);
        }

        /// <summary>
        /// Script-callable form of Play with an explicit volume and pitch.
        /// </summary>
        [ScriptMethod("Play a sound", ParameterType.Cutscene)]
        public static void PlayScript(string name, float volume, float pitch)
        {
            SoundEffect se = GetSound(name);
            se.Play(volume * SoundVolume, pitch, 0);
        }

        public static void Play(SoundEffect effect, float volume, float pitch)
        {
            effect.Play(volume * SoundVolume, pitch, 0);
        }

        public static void PlayPositional(SoundDescription description, Vector2 position)
        {
            if (!description.IsValid)
            {
                return;
            }

            // Descriptions always use the default falloff distance of 400.
            PlayPositional(description.Name, position, description.Volume, description.Pitch, 400.0f);
        }

        public static void PlayPositional(string name, Vector2 position)
        {
            PlayPositional(GetSound(name), position, 1.0f, 0.0f);
        }

        [ScriptMethod("Play a sound", ParameterType.Cutscene)]
        public static void PlayPositionalScript(string name, Vector2 position, float maxVolume, float pitch)
        {
            PlayPositional(GetSound(name), position, maxVolume, pitch);
        }

        public static void PlayPositional(string name, Vector2 position, float maxVolume, float pitch = 0.0f, float maxdistance = 400.0f)
        {
            PlayPositional(GetSound(name), position, maxVolume, pitch, maxdistance);
        }

        /// <summary>
        /// Volume falls linearly with distance from the camera and reaches zero at maxdistance,
        /// clamped to 0..1; maxVolume 1, maxdistance 400 and distance 100 give 0.75. Pan is the
        /// horizontal offset divided by the native resolution width, clamped to −1..1, so with a
        /// width of 640 a sound 320 to the right pans 0.5.
        /// </summary>
        public static void PlayPositional(SoundEffect effect, Vector2 position, float maxVolume, float pitch, float maxdistance = 400.0f)
        {
            float distance = Vector2.Distance(GlobalShare.Camera.Position, position);
            float c = MathHelper.Clamp(maxVolume - ((maxVolume / maxdistance) * distance), 0.0f, 1.0f);

            Vector2 panning = (position - GlobalShare.Camera.Position) / GlobalShare.NativeResolution.X;
            float pan = MathHelper.Clamp(panning.X, -1.0f, 1.0f);

            effect.Play(c * SoundVolume, pitch, pan);
        }


        /// <summary>
        /// Rebuilds every area's name set from scratch; an area listed several times, such as
        /// Magma, collects keys from all of its directories.
        /// </summary>
        static void LoadAreaSoundList()
        {
            AreaSoundNames.Clear();

            LoadAreaSoundNames("Outpost", "audio/bg/outpost");
            LoadAreaSoundNames("Surface", "audio/bg/surface");
            LoadAreaSoundNames("Magma", "audio/bg/magma");

            LoadAreaSoundNames("Mines", "audio/enemy/mines");
            LoadAreaSoundNames("Catacombs", "audio/enemy/catacombs");
            LoadAreaSoundNames("Gardens", "audio/enemy/gardens");
            LoadAreaSoundNames("Keep", "audio/enemy/keep");
            LoadAreaSoundNames("Temple", "audio/enemy/temple");
            LoadAreaSoundNames("Magma", "audio/enemy/magma");

            LoadAreaSoundNames("Surface", "audio/npc/surface");

            LoadAreaSoundNames("Mines", "audio/prop/mines");
            LoadAreaSoundNames("Catacombs", "audio/prop/catacombs");
            LoadAreaSoundNames("Gardens", "audio/prop/gardens");
            LoadAreaSoundNames("Keep", "audio/prop/keep");
            LoadAreaSoundNames("Magma", "audio/prop/magma");
            LoadAreaSoundNames("Temple", "audio/prop/temple");
        }

        /// <summary>
        /// Scans only the top level of Content/dir under the directory from Utility.GetDirectory
        /// and stores keys without extensions, matching the names GetSound loads. Keys already in
        /// the set are skipped.
        /// </summary>
        static void LoadAreaSoundNames(string area, string dir)
        {
			Console.WriteLine ("Adding Area Sounds");
            if (!AreaSoundNames.ContainsKey(area))
            {
                AreaSoundNames.Add(area, new HashSet<string>());
            }

            string assemblyPath = Utility.GetDirectory();
            string[] soundPaths = Directory.GetFiles(string.Format("{0}/Content/{1}", assemblyPath, dir), "*", SearchOption.TopDirectoryOnly).Unique();

            foreach (string path in soundPaths)
            {
                string key = dir + "/" + Path.GetFileNameWithoutExtension(path);

                if (!AreaSoundNames[area].Contains(key))
                {
                    AreaSoundNames[area].Add(key);
                }
            }
        }

        /// <summary>
        /// Unload comes before Clear, then each listed name is preloaded through GetSound. GetSound
        /// uses the area cache only if the game is playing and the current room's area is in the
        /// list; otherwise these names load into the shared cache.
        /// </summary>
        public static void LoadAreaSounds(string area)
        {
            GlobalShare.AreaSoundContent.Unload();
            AreaSounds.Clear();

            if (AreaSoundNames.ContainsKey(area))
            {
                foreach (string name in AreaSoundNames[area])
                {
                    GetSound(name);
                }
            }
        }


        /// <summary>
        /// Only top-level files are read, so area subfolders such as audio/enemy/mines are not
        /// loaded here.
        /// </summary>
        public static void PreLoadSounds()
        {
            PreLoadDirectory("audio/enemy");
            PreLoadDirectory("audio/npc");
            PreLoadDirectory("audio/player");
            PreLoadDirectory("audio/prop");
        }

        /// <summary>
        /// Passing overrideArea true forces loading into the shared cache regardless of the current
        /// area.
        /// </summary>
        static void PreLoadDirectory(string dir)
        {
            string assemblyPath = Utility.GetDirectory();
            string[] soundPaths = Directory.GetFiles(string.Format("{0}/Content/{1}", assemblyPath, dir), "*", SearchOption.TopDirectoryOnly).Unique();

            foreach (string path in soundPaths)
            {
                GetSound(dir + "/" + Path.GetFileNameWithoutExtension(path), true);
            }
        }
    }
}
