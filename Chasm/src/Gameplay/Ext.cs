/*
 * Adds helpers for working with room links: a search by link id and a mapping from a link side to
 * the opposite branch side.
 */
using System;
using System.Collections.Generic;
using Chasm.Gameplay.OverWorld;

namespace Chasm.Gameplay {
    internal static class Ext {
        /// <summary>
        /// Scans in order and stops at the first link whose Id matches; an empty sequence returns
        /// false.
        /// </summary>
        public static bool Any(this IEnumerable<RoomLink> links, int id) {
            foreach(var link in links) {
                if(link.Id == id) return true;
            }

            return false;
        }

        /// <summary>
        /// Left maps to Right and Right maps to Left; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static BranchDirection ToBranchDirection(this LinkDirection link) {
            switch(link) {
                case LinkDirection.Left:
                    return BranchDirection.Right;
                case LinkDirection.Right:
                    return BranchDirection.Left;
                default:
                    throw new ArgumentOutOfRangeException("link");
            }
        }
    }
}
