/*
 * Counts generation failures by reason and keeps each distinct failed link. Every method is marked
 * Conditional("DEBUG"), so calls to them are removed from builds without that symbol and the
 * collections stay empty there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Chasm.Gameplay.OverWorld;

namespace Chasm.Gameplay {
    public class DungeonStats {
        public List<RoomLink> FailedLinks = new List<RoomLink>();
        public Dictionary<string, int> FailedReason = new Dictionary<string, int>();
        public DateTime Start;
        /// <summary>
        /// Static, so every DungeonStats instance shares this one scratch list.
        /// </summary>
        private static readonly List<string> keys = new List<string>();

        [Conditional("DEBUG")]
        public void Increment(string id, string name) {
            // The key left-aligns name in 10 characters and right-aligns id in 2. For example,
            // name "Cap" and id "3" give "Cap        |  3".
            id = string.Format("{0,-10} | {1,2}", name, id);
            if(FailedReason.ContainsKey(id)) FailedReason[id]++;
            else FailedReason.Add(id, 1);
        }

        [Conditional("DEBUG")]
        public void Print() {
            keys.Clear();
            foreach(var k in FailedReason) {
                keys.Add(k.Key);
            }

            keys.Sort();
            foreach(var k in FailedReason) {}
        }

        [Conditional("DEBUG")]
        public void AddRoomLink(RoomLink infoLink) {
            // A linear scan compares links with ==, so a link equal to an existing entry is not
            // added again.
            foreach(var f in FailedLinks) {
                if(f == infoLink) return;
            }

            FailedLinks.Add(infoLink);
        }
    }
}
