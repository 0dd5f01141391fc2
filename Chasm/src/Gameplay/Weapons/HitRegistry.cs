using System.Collections.Generic;

namespace Chasm.Gameplay.Weapons
{
    /// <summary>
    /// One record that a hitter already hit a hittee, optionally expiring after Timeout seconds.
    /// </summary>
    struct HitRegisterInfo
    {
        public object Hitter;
        public object Hittee;
        public float Timeout;
        public bool UseTimeout;

        public HitRegisterInfo(object hitter, object hittee)
        {
            Hitter = hitter;
            Hittee = hittee;
            UseTimeout = false;
            Timeout = 0;
        }
    }
    /// <summary>
    /// Global static registry preventing the same hitter from hitting the same target twice; shared
    /// across all scenes until Cleanup.
    /// </summary>
    public class HitRegister
    {
        private static List<HitRegisterInfo> IgnoreList = new List<HitRegisterInfo>(50);

        /// <summary>
        /// Registers a hit to a hitter.
        /// </summary>
        /// <param name="key">hitter</param>
        /// <param name="hit">hittee</param>
        /// <returns>Whether or not the key already hit the 'hit' object.</returns>
        public static bool RegisterHit(object key, object hit)
        {
            // A timeout of zero makes the entry permanent until ResetCollisions or Cleanup.
            return RegisterHit(key, hit, 0);
        }

        /// <summary>
        /// Registers a hit to a hitter.
        /// </summary>
        /// <param name="key">hitter</param>
        /// <param name="hit">hittee</param>
        /// <param name="timeout">When hittee should be able to be hit again.</param>
        /// <returns>Whether or not the key already hit the 'hit' object.</returns>
        public static bool RegisterHit(object key, object hit, float timeout)
        {
            for (int i = 0; i < IgnoreList.Count; i++)
            {
                // Objects compare by reference, so only the exact same hitter and hittee instances
                // match.
                if (IgnoreList[i].Hitter == key
                    && IgnoreList[i].Hittee == hit)
                    return true;
            }

            var h = new HitRegisterInfo(key, hit);
            // Negative timeouts behave like zero and never expire.
            if (timeout > 0)
            {
                h.UseTimeout = true;
                h.Timeout = timeout;
            }
            IgnoreList.Add(h);
            return false;
        }

        /// <summary>
        /// Updates the timeouts on the hit registers. Call this every frame.
        /// </summary>
        /// <param name="elapsedTime"></param>
        public static void Update(float elapsedTime)
        {
            // Walked backwards so RemoveAt does not shift unvisited entries.
            for (int i = IgnoreList.Count-1; i > -1; i--)
            {
                if (IgnoreList[i].UseTimeout)
                {
                    var h = IgnoreList[i];
                    h.Timeout -= elapsedTime;
                    if (h.Timeout <= 0)
                    {
                        IgnoreList.RemoveAt(i);
                    }
                    else
                    {
                        // The struct is a copy, so the decremented timeout must be written back.
                        IgnoreList[i] = h;
                    }
                }
            }
        }

        /// <summary>
        /// Resets all collisions to a hitter. Use this for projectiles that stop at hitting something.
        /// </summary>
        /// <param name="key">Guess what?</param>
        public static void ResetCollisions(object key)
        {
            // Backwards loop for the same reason as in Update.
            for (int i = IgnoreList.Count-1; i > -1; i--)
            {
                if (IgnoreList[i].Hitter == key)
                {
                    IgnoreList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Cleans hit register. Call at new scenes.
        /// </summary>
        public static void Cleanup()
        {
            IgnoreList.Clear();
        }
    }
}
