/*
 * Measures the length of a path between two rooms with an A* style search over door links. Each
 * step costs the straight-line distance between the rooms' X/Y positions, and the estimate to the
 * goal is the straight-line distance to it. FindRoom owns the whole run: it clears the shared
 * static sets and score tables, expands rooms through their left and right door links, sums the
 * distances along the recorded predecessor chain with reconstruct_path, then clears the tables
 * again. Because this state is static, one call must finish before another starts.
 */
using System.Collections.Generic;
using System.Linq;
using Chasm.Gameplay.OverWorld;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay.RoomPathFinding
{
    public class RoomPathMeasure
    {
        /// <summary>
        /// Search state lives in static fields shared by every call; FindRoom clears them on entry
        /// and on exit, so they only hold data while a search runs.
        /// </summary>
        private static HashSet<RoomInstance> closedSet = new HashSet<RoomInstance>();
        private static HashSet<RoomInstance> openSet = new HashSet<RoomInstance>();
        /// <summary>
        /// Maps each reached room to the room it was best reached from; reconstruct_path walks it
        /// backwards from the goal.
        /// </summary>
        private static Dictionary<RoomInstance, RoomInstance> came_from = new Dictionary<RoomInstance, RoomInstance>();
        /// <summary>
        /// Cost of the best known route from the start to each room, as summed straight-line
        /// distances.
        /// </summary>
        private static Dictionary<RoomInstance, float> g_score = new Dictionary<RoomInstance , float>();
        /// <summary>
        /// g_score plus the straight-line distance to the goal, used to pick the next open room to
        /// expand; every room in openSet has an entry here.
        /// </summary>
        private static Dictionary<RoomInstance, float> f_score = new Dictionary<RoomInstance , float>();

        /// <summary>
        /// Returns the summed straight-line length of the route found from start to goal. Door
        /// destinations are resolved by id through lookupRoomInstances, and goal is also accepted
        /// by its Id when the lookup lacks it. Returns 0 when goal never gets a predecessor, which
        /// covers start being goal and goal being unreachable.
        /// </summary>
        public static float FindRoom(Dictionary<int, RoomInstance> lookupRoomInstances, RoomInstance start, RoomInstance goal)
        {
            float d = 0;
            closedSet.Clear();
            openSet.Clear();
            came_from.Clear();
            g_score.Clear();
            f_score.Clear();
            openSet.Add(start);

            Vector2 goalPosition = new Vector2(goal.X, goal.Y);

            g_score.Add(start, 0);
            // The start's f score is just the estimate, for example 5 when start is at (0,0) and
            // goal at (3,4).
            f_score.Add(start, Vector2.Distance(new Vector2(start.X,start.Y), goalPosition));
            // There is no early exit on reaching the goal: the loop runs until every reachable
            // room has been expanded, and a closed room can re-enter the open set when a cheaper
            // route to it turns up.
            while (openSet.Count > 0)
            {
                // Picks the open room with the lowest f score by a linear scan, because the open
                // set is an unordered HashSet; on ties the room met first is kept.
                RoomInstance current = openSet.FirstOrDefault();
                if(openSet.Count > 1 )
                {
                    float lowest = f_score[current];
                    foreach (var roomInstance in openSet)
                    {
                        if (f_score.ContainsKey(roomInstance))
                        {
                            float score = f_score[roomInstance];
                            if (score < lowest)
                            {
                                lowest = score;
                                current = roomInstance;
                            }
                        }
                    }
                }
                Vector2 currentPosition = new Vector2(current.X, current.Y);
                openSet.Remove(current);
                closedSet.Add(current);
                // Relaxes one door link. The lambda captures current and currentPosition from this
                // iteration, so it is rebuilt for each expanded room. Ids that are neither in the
                // lookup nor equal to goal.Id are ignored.
                System.Action<int> handleRoom = i =>
                                                    {
                                                        RoomInstance neighbor = null;
                                                        if (lookupRoomInstances.ContainsKey(i))
                                                        {
                                                            neighbor = lookupRoomInstances[i];
                                                        }
                                                        else if(i == goal.Id)
                                                        {
                                                            neighbor = goal;
                                                        }
                                                        if(neighbor != null)
                                                        {
                                                            Vector2 neighborPosition = new Vector2(neighbor.X, neighbor.Y);
                                                            // Example: current has g 5 at (3,4) and the neighbor
                                                            // sits at (6,8), so tentative_g_score is 5 + 5 = 10.
                                                            float tentative_g_score = g_score[current] +Vector2.Distance(currentPosition,neighborPosition);
                                                            float dist = Vector2.Distance(neighborPosition, goalPosition);
                                                            // The goal gets an estimate of zero, so its f score
                                                            // equals its route cost.
                                                            if(neighbor == goal){ dist = 0; }
                                                            float tentative_f_score = tentative_g_score + dist;
                                                            // A closed room is only reconsidered when the new
                                                            // route gives it a strictly lower f score; closed
                                                            // rooms always have an f score, so the lookup cannot
                                                            // miss.
                                                            if (closedSet.Contains(neighbor) && tentative_f_score >= f_score[neighbor])
                                                            { return; }
                                                            
                                                            // Records the route when the room is not in the open
                                                            // set or the new f score beats its stored one; a
                                                            // closed room that passed the check above lands here
                                                            // and is reopened.
                                                            if (!openSet.Contains(neighbor) || tentative_f_score < f_score[neighbor])
                                                            {
                                                                if (!came_from.ContainsKey(neighbor))
                                                                {
                                                                    came_from.Add(neighbor, current);
                                                                }
                                                                else
                                                                {
                                                                    came_from[neighbor] = current;
                                                                }
                                                                if (!g_score.ContainsKey(neighbor))
                                                                {
                                                                    g_score.Add(neighbor, tentative_g_score);
                                                                }
                                                                else
                                                                {
                                                                    g_score[neighbor] = tentative_g_score;
                                                                }
                                                                if (!f_score.ContainsKey(neighbor))
                                                                {
                                                                    f_score.Add(neighbor, tentative_f_score);
                                                                }
                                                                else
                                                                {
                                                                    f_score[neighbor] = tentative_f_score;
                                                                }
                                                                if (!openSet.Contains(neighbor)) openSet.Add(neighbor);
                                                            }
                                                        }
                                                    };

                // Both door sides are followed; the doorway keys are not used, only each link's
                // destination room id.
                foreach (var doorway in current.LeftDoors.Keys)
                {
                    LinkDefinition link = current.LeftDoors[doorway];
                    handleRoom(link.DestinationRoomId);
                }
                foreach (var doorway in current.RightDoors.Keys)
                {
                    LinkDefinition link = current.RightDoors[doorway];
                    handleRoom(link.DestinationRoomId);
                }



            }
            // Turns the recorded predecessors into a length by walking back from the goal.
            d = reconstruct_path(goal, 0);
            // Clearing again leaves the static tables holding no rooms after the call returns.
            closedSet.Clear();
            openSet.Clear();
            came_from.Clear();
            g_score.Clear();
            f_score.Clear();

            return d;
        }

        /// <summary>
        /// Returns the first room whose recorded predecessor is node, or null if there is none; it
        /// scans all of came_from, so its cost grows with the number of rooms reached.
        /// </summary>
        private static RoomInstance FindConnector(RoomInstance node)
        {
            foreach (var roomInstance in came_from.Keys)
            {
                if(came_from[roomInstance] == node)
                {
                    return roomInstance;
                }
            }
            return null;
        }

        /// <summary>
        /// Recursively adds the straight-line distance from node to its predecessor until it
        /// reaches a room with no predecessor, normally the start. Example: goal (6,8) reached from
        /// (3,4), which was reached from start (0,0), gives 5 and then 5 + 5 = 10, returned once
        /// the start is reached. Recursion depth equals the number of rooms on the route.
        /// </summary>
        private static float reconstruct_path(RoomInstance node, float distance)
        {
            if (came_from.ContainsKey(node))
            {
                RoomInstance connector = came_from[node];
                float newDist = Vector2.Distance(new Vector2(node.X,node.Y), new Vector2(connector.X,connector.Y)) + distance;
                return reconstruct_path(connector, newDist);
            }
            return distance;
        }
    }

}
