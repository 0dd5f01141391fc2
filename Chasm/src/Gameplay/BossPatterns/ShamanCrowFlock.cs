/*
 * Runs a boss attack in which a flock of 25 crows flies along one of the room's paths and damages
 * the local player on contact. Enter picks the path on the side away from the boss and pulls five
 * pooled crow animations. It then places the flock outside the room and sends the boss to its
 * spawn. UpdatePattern then steps through phases: wait for the boss to arrive, play a tell, start
 * the conduction animation and sound, then move and hit-test every crow until none is active. The
 * CrowFlockItem structs share the five animations by index. Exit clears the flock and returns the
 * animations to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay.BossPatterns
{
    public class ShamanCrowFlock : BossPattern
    {
        private ShamanRoom _room;
        private PathList currentPathList;
        private Vector2 FlockSpawnPoint { get; set; }
        /// <summary>
        /// CrowFlockItem is a struct, so reading an element yields a copy; any change must be
        /// stored back into the list.
        /// </summary>
        private List<CrowFlockItem> Flock = new List<CrowFlockItem>();
        private Shaman _boss;
        private SoundEmitter flockSound;
        /// <summary>
        /// Holds exactly five animations filled in Enter; each flock item draws and hit-tests
        /// through one of them by AnimationIndex.
        /// </summary>
        private List<Animation2D> crows = new List<Animation2D>();

        public ShamanCrowFlock(Shaman boss) : base(boss)
        {
            _boss = boss;
            flockSound = new SoundEmitter(SoundNames.SHAMAN_CROWS, 0.9f, 0.0f, true, true, 400.0f);
        }

        public override void Initialize()
        {
        }

        public override void LoadAnimation()
        {
            flockSound.Loaded(false);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            flockSound.Deactivate();
        }

        public override void Enter()
        {
            // The boss goes to the Left spawn unless it is to the right of the player, and the
            // path list is then picked from that spawn side.
            var spawnPoint = ShamanSpawns.Left;
            if (_boss.Position.X > GlobalShare.LocalPlayer.Position.X)
                spawnPoint = ShamanSpawns.Right;

            _room = _boss.OlytRoom;
            currentPathList = spawnPoint == ShamanSpawns.Left ? _room.PathList[2] : _room.PathList[1];

            // initialize crows
            crows.Clear();

            var frame = 0;
            Animation2D crowBullet;
            // Start frames are staggered 0,1,2,3,4 and wrap to 0 if the animation has fewer
            // frames, so the shared crows do not flap in sync.
            for (var i = 0; i < 5; i++)
            {
                crowBullet = Database.GetAnimationPooled("boss_olyt_crowbullet");
                crowBullet.Play(frame);
                crows.Add(crowBullet);
                frame++;
                if (frame >= crowBullet.Info.TotalFrames)
                    frame = 0;
            }

            // Shuffling scatters the staggered frames across the flock, since items take their
            // animation in index order.
            crows.Shuffle();

            // calculate spawnPoint
            var roomBounds = _room.RoomBounds;
            // Inflating by 10 adds a 10-unit margin on every side, so the spawn point lands
            // clearly off-screen.
            roomBounds.Inflate(10, 10);

            var pathPositionOffset = 1;
            // dif points from the second path point back through the first, so the search walks
            // outward away from the path; the path needs two distinct first points for this to be
            // a direction.
            var dif = currentPathList.Path[0] - currentPathList.Path[1];
            dif.Normalize();
            var targetSpawnPoint = Vector2.Zero;
            // Steps one unit per pass along dif; if Path[0] sits 30 units inside the inflated
            // edge, the loop ends at about offset 31, the first point outside.
            do
            {
                // position = pathList.points[0] + (unitvector pointing away from pathList.points[1]) * offset
                targetSpawnPoint = currentPathList.Path[0] + dif * pathPositionOffset;
                pathPositionOffset++;

            } while (roomBounds.Contains(targetSpawnPoint));

            //spawn crows
            int animationIndex = 0;
            // Offsets run 0,10,...,240, so the crows trail behind the spawn point in a line up to
            // 240 units long; animation indices cycle 0 to 4, so item 7 uses crow 2.
            for (var i = 0; i < 25; i++)
            {
                Flock.Add(new CrowFlockItem(currentPathList, targetSpawnPoint, (int)(i * 10.0f), animationIndex));
                animationIndex++;
                if (animationIndex >= crows.Count)
                    animationIndex = 0;
            }

            _boss.GotoSpawn(spawnPoint);
            // Enter must run before UpdatePattern, since it fills the crows and flock that Phase3
            // indexes.
            IntializePhase1();
        }

        public override void Exit()
        {
            // The flock is emptied only here, so each Enter must follow an Exit or the new crows
            // are added to the old ones.
            Flock.Clear();
            foreach (var a in crows)
                Database.EnqueueAnimation(a);
            flockSound.Stop();
        }

        public override bool PatternReady()
        {
            return true;
        }

        public override void Pause(bool paused)
        {
            flockSound.TogglePause(paused);
        }

        public override bool UpdatePattern(float elapsed)
        {
            // done ends up true only in Phase3 while any crow is active, and the method returns
            // !done. It therefore returns true only on a Phase3 update that finds every crow
            // inactive.
            bool done = true;

            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    // Phase1 waits each update until the boss reaches the spawn from GotoSpawn.
                    if (!_boss.FinishedMoving)
                        return false;
                    _boss.FacePlayer();
                    _boss.PlayAnimation(_boss.boss_olyt_crowsconduction_tell, _boss.boss_olyt_crowsconduction_tell_loop);
                    ChangePhase(PatternPhase.Phase2);
                    break;
                case PatternPhase.Phase2:
                    // Phase2 holds the tell loop for at least 0.75 of phase time before the
                    // conduction starts and the flock sound begins.
                    if (CurrentAnimation != _boss.boss_olyt_crowsconduction_tell_loop || ElapsedPhaseTime < 0.75f)
                        break;
                    _boss.PlayAnimation(_boss.boss_olyt_crowsconduction, _boss.boss_olyt_crowsconduction_loop);
                    ChangePhase(PatternPhase.Phase3);
                    flockSound.Play();
                    break;
                case PatternPhase.Phase3:
                    if (CurrentAnimation != _boss.boss_olyt_crowsconduction_loop)
                        break;
                    // Until the conduction loop animation is playing, the crows stay still and the
                    // pattern keeps running.
                    done = false;

                    for (var i = 0; i < Flock.Count; i++)
                    {
                        var item = Flock[i];
                        item.Update();

                        // The looping sound follows the first crow, which is the one spawned
                        // nearest the path.
                        if (i == 0)
                            flockSound.Update(elapsed, item.Position);

                        if (item.IsActive)
                        {
                            int index = Flock[i].AnimationIndex;
                            // Collision uses the item's shared animation frame at the item's
                            // position and flip, so crows sharing an animation hit with the same
                            // frame.
                            var collision = crows[index].HitTest(Flock[i].Position,
                                GlobalShare.LocalPlayer.HitBox,
                                item.Flip, 0.0f);
                            if (collision.IsHit)
                                GlobalShare.LocalPlayer.Hit(this, DamageType.Hit, Boss.SpawnData.ProjectileDamage3, collision.Overlap.Center, true);
                        }

                        if (item.IsActive)
                            done = true;

                        // Writes the updated copy back; without this the movement from Update
                        // would be lost.
                        Flock[i] = item;
                    }

                    // Each shared animation advances once per update, however many crows use it.
                    for (var i = 0; i < crows.Count; i++)
                    {
                        var a = crows[i];
                        a.Update(elapsed);
                    }
                    break;
                case PatternPhase.Phase4:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return !done;
        }

        public override void Draw(SpriteBatch sb)
        {
            // The flock is drawn only once the boss has arrived and is hovering.
            if (!_boss.FinishedMoving)
                return;

            if (Boss.State != EnemyState.Hover)
                return;

            base.Draw(sb);

            for (var i = 0; i < Flock.Count; i++)
            {
                if (Flock[i].IsActive)
                {
                    int index = Flock[i].AnimationIndex;
                    crows[index].Draw(sb, Flock[i].Position.Truncate(), Flock[i].Flip, 0.0f);
                }
            }
        }
    }

    /// <summary>
    /// One crow of the flock. It flies along the path's points, each shifted by its own random
    /// offset, and turns inactive after passing the last point. Update is a fixed step per call and
    /// is not scaled by elapsed time.
    /// </summary>
    public struct CrowFlockItem
    {
        public Vector2 Position;
        private int _pathListIndex;
        private readonly PathList _pathList;
        private Vector2 Velocity;
        public bool IsActive;
        private float TargetRotation;
        private float Rotation;
        private float Distance;
        /// <summary>
        /// Hover bobs the crow vertically between -6 and +6 at 0.3 per update, so a full sweep from
        /// one end to the other takes 40 updates.
        /// </summary>
        private const float HoverOffset = 6.0f;
        private const float HoverSpeed = 0.3f;
        private int _offset;
        public int AnimationIndex;
        private float _hoverOffset;
        private bool _floatUp;

        /// <summary>
        /// True while the crow moves right, and this is passed as the sprite flip.
        /// </summary>
        public bool Flip { get { return Velocity.X > 0.0f; } }

        public CrowFlockItem(PathList pth, Vector2 startPosition, int offset, int animationIndex)
        {
            AnimationIndex = animationIndex;
            _pathList = pth;
            var dif = pth.Path[0] - pth.Path[1];
            dif.Normalize();
            _offset = offset;
            // Rotation and Distance are fixed per crow, giving each one a point 5 to 15 units from
            // every waypoint at a constant angle relative to the path direction.
            Rotation = Utility.RandomBetween(0.0f, Utility.Radians360);
            Distance = Utility.RandomBetween(5, 15);
            TargetRotation = dif.ToRadians();
            // Starts the crow offset units further out along dif, plus its personal offset around
            // the shared spawn point.
            Position = dif*(float) _offset + Utility.GetVectorFromDistanceAndAngle(startPosition, Distance, TargetRotation + Rotation);
            _pathListIndex = 0;
            _floatUp = false;
            _hoverOffset = Utility.RandomBetween(-6, 6);
            IsActive = true;
            Velocity = Vector2.Zero;
        }

        private void HoverLogic()
        {
            // Removes last update's hover before changing it and adds it back afterwards, so the
            // bob never builds up in the travel position.
            Position = new Vector2(Position.X, Position.Y - _hoverOffset);

            if (_floatUp)
            {
                if (Utility.HeadToFloat(ref _hoverOffset, -HoverOffset, HoverSpeed))
                    _floatUp = false;
            }
            else
            {
                if (Utility.HeadToFloat(ref _hoverOffset, HoverOffset, HoverSpeed))
                    _floatUp = true;
            }

            Position = new Vector2(Position.X, Position.Y + _hoverOffset);
        }

        public void Update()
        {
            if (!IsActive)
                return;

            // check if next path position has been reached
            var vec = Utility.GetVectorFromDistanceAndAngle(_pathList.Path[_pathListIndex], Distance, TargetRotation + Rotation);
            var dis = Position.Distance(vec);
            // A crow counts as arriving within 15 units of its offset waypoint; advancing past the
            // last point deactivates it.
            if (dis < 15.0f)
            {
                _pathListIndex += 1;
                if (_pathListIndex >= _pathList.Path.Count)
                {
                    IsActive = false;
                    return;
                }
            }

            // calculate target rotation
            Vector2 dif;
            // On the last point there is no next point, so the direction of the previous segment
            // is used instead.
            if (_pathListIndex + 1 >= _pathList.Path.Count)
            {
                // get rotation of last path
                dif = _pathList.Path[_pathListIndex - 1] - _pathList.Path[_pathListIndex];
                dif.Normalize();
                TargetRotation = dif.ToRadians();
            }
            else
            {
                // get rotation of current path
                dif = _pathList.Path[_pathListIndex] - _pathList.Path[_pathListIndex + 1];
                dif.Normalize();
                TargetRotation = dif.ToRadians();
            }

            // move towards target
            var targetVector = Utility.GetVectorFromDistanceAndAngle(_pathList.Path[_pathListIndex], Distance, TargetRotation + Rotation);
            var distToTarget = targetVector - Position;
            distToTarget.Normalize();
            // Velocity is steered toward the unit direction to the target at rate 0.05, then
            // scaled by 3.5 per update, which gives the flock its smooth turning arcs.
            Velocity = Velocity.HeadToPosition(distToTarget, 0.05f);
            Position += Velocity * 3.5f;

            HoverLogic();
        }
    }
}
