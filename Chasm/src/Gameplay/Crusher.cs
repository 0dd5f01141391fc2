/*
 * Runs crushing-block traps and a controller that sequences groups of them. Each Crusher finds its
 * lowest point by searching the room below its bounds. Every frame it advances through a timed
 * cycle of pause, crush, pause and return, with optional stops at the top or bottom. It damages
 * the local player when it overlaps them near the bottom of a crush. CrushMaster collects the
 * crushers overlapping its bounds in Loaded and parks them in HoldCrush. On the first Update after
 * that it applies a pattern, then keeps steering them by rewriting their state, HoldReturn flag
 * and DurationPauseCrush whenever they all come to rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Linq;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Tween;
using Chasm.Graphics;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay {
    [Category("Traps")]
    public class Crusher : GenericProp {
        /// <summary>
        /// HoldCrush and HoldReturn are resting states that no branch of Update leaves; only
        /// outside code such as CrushMaster moves a crusher out of them.
        /// </summary>
        public enum CrusherState {
            CrushWait,
            Crushing,
            ReturnWait,
            Returning,
            HoldCrush,
            HoldReturn
        }

        /// <summary>
        /// Where the body is drawn and collides this frame; Bounds is rebuilt from it at the top of
        /// every Update.
        /// </summary>
        private Vector2 _currentPosition;
        private Vector2 _startPosition;
        private Vector2 _endPosition;
        /// <summary>
        /// Equals _startPosition minus _endPosition, so crushing applies its negation and returning
        /// adds it back.
        /// </summary>
        private Vector2 _distance;

        /// <summary>
        /// Public so CrushMaster can set it directly; setting it this way does not reset
        /// _elapsedTime or the position, unlike SetPosition.
        /// </summary>
        public CrusherState state;
        /// <summary>
        /// When set, a finished crush stops in HoldReturn at the bottom instead of pausing and
        /// returning.
        /// </summary>
        public bool HoldReturn;
        /// <summary>
        /// When set, a finished return stops in HoldCrush at the top instead of waiting to crush
        /// again.
        /// </summary>
        public bool HoldCrush;

        /// <summary>
        /// Seconds left during which IgnoreBody reports true after the player was hit.
        /// </summary>
        private float hitPlayerTimeout;

        /// <summary>
        /// Y of the surface found below the crusher; the shadow in Draw is drawn on this row.
        /// </summary>
        private int floor;
        bool isInit;

        private float _elapsedTime;
        
        private Vector2 _velocity;
        /// <summary>
        /// Pixels above _endPosition that the current bounce rises to; quartered after each
        /// landing.
        /// </summary>
        private float _bounceTarget;
        private bool _bouncingUp;
        private bool _isBouncing;

        /// <summary>
        /// Number of tiles drawn in Draw, set from the collision box height divided by the sprite
        /// height.
        /// </summary>
        private int _tileCount;

        /// <summary>
        /// Set when the crusher touched the player during a crush, and cleared once their boxes
        /// stop overlapping.
        /// </summary>
        private bool wasColliding;

        [AllowEdit(10)]
        public int Damage {
            get;
            set;
        }

        [AllowEdit(Direction.Down)]
        public Direction CrushDirection {
            get;
            set;
        }

        public override bool CanActivate {
            get { return false; }
        }

        [AllowEdit(1f)]
        public float DurationCrush {
            get;
            set;
        }

        [AllowEdit(2f)]
        public float DurationReturn {
            get;
            set;
        }

        [AllowEdit(2f)]
        public float DurationPauseCrush {
            get;
            set;
        }

        [AllowEdit(1f)]
        public float DurationPauseReturn {
            get;
            set;
        }

        [AllowEdit(CrusherState.Crushing)]
        public CrusherState InitialState {
            get;
            set;
        }

        [AllowEdit(true)]
        public bool Bounce {
            get;
            set;
        }

        [AllowEdit("Prop/prop_crusher_tile")]
        public override string AtlasKey {
            get;
            set;
        }

        public override bool NeverClone {
            get {
                return true;
            }
        }
        
        /// <summary>
        /// Writes this crusher's fields before the base data, and Load must read them in exactly
        /// this order; enums are stored by name.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            writer.Write(Damage);
            writer.Write(CrushDirection.ToString());
            writer.Write(DurationCrush);
            writer.Write(DurationReturn);
            writer.Write(DurationPauseCrush);
            writer.Write(DurationPauseReturn);
            writer.Write(InitialState.ToString());

            base.Save(writer);
        }

        /// <summary>
        /// Enum.Parse throws if a stored name no longer matches a Direction or CrusherState member.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            Damage = reader.ReadInt32();
            CrushDirection = (Direction) Enum.Parse(typeof(Direction), reader.ReadString());
            DurationCrush = reader.ReadSingle();
            DurationReturn = reader.ReadSingle();
            DurationPauseCrush = reader.ReadSingle();
            DurationPauseReturn = reader.ReadSingle();
            InitialState = (CrusherState)Enum.Parse(typeof(CrusherState), reader.ReadString());

            base.Load(reader);
        }

        private bool _isCollidable = true;

        /// <summary>
        /// Update sets the backing field to true at the start of each frame, so any outside set
        /// lasts only until the next Update.
        /// </summary>
        public override bool IsCollidable
        {
            get { return _isCollidable; }
            set { _isCollidable = value; }
        }

        public override bool IgnoreBody {
            get {
                return hitPlayerTimeout > 0;
            }
        }

        /// <summary>
        /// Computes the end point once. It returns without setting isInit when no room is loaded,
        /// so a later call can still run.
        /// </summary>
        private void FindEndPoint() {
            if (GlobalShare.World.CurrentRoom == null) {
                return;
            }

            if (isInit) {
                return;
            }

            isInit = true;

            // Read here but not used further in this method.
            var roomheight = GlobalShare.World.CurrentRoom.Template.Height;

            // Only the Down direction computes an end point; for other directions _endPosition and
            // _distance keep their earlier values.
            if (CrushDirection == Direction.Down) {

                // Starts the search 30 pixels below the crusher's bottom edge, straight under its
                // start X.
                int bottom = Bounds.Bottom + 30;

                Vector2 start = new Vector2(_startPosition.X, bottom);

                Vector2? hit = GlobalShare.World.FindSpawn(GlobalShare.World.CurrentRoom, start, Direction.Down, 0, false);
                if (hit != null) {

                    floor = (int)hit.Value.Y;

                    // The end point sits 31 pixels above the surface found. Example: surface at Y
                    // 400 and start Y 100 give an end Y of 369 and a _distance.Y of -269.
                    hit = new Vector2(start.X, hit.Value.Y - 31);

                    _distance = _startPosition - hit.Value;
                    _endPosition = hit.Value;
                }
            }

            //set start
            switch (InitialState) {
                case CrusherState.CrushWait:
                    _currentPosition = _startPosition;
                    break;
                case CrusherState.Crushing:
                    _currentPosition = _startPosition;
                    break;
                case CrusherState.ReturnWait:
                    _currentPosition = _endPosition;
                    break;
                case CrusherState.Returning:
                    _currentPosition = _endPosition;
                    break;
            }
        }

        /// <summary>
        /// Restarts the cycle from InitialState with a zero timer. It also retries the end-point
        /// search in case no room existed during Initialize.
        /// </summary>
        public override void Loaded()
        {
            base.Loaded();

            FindEndPoint();

            _elapsedTime = 0;
            state = InitialState;
        }

        public override void Initialize() {
            base.Initialize();

            // The placed position becomes the top of the travel; Initialize must run before
            // FindEndPoint succeeds for the end point to be measured from it.
            _startPosition = Position;

            _tileCount = 0;
            // With no atlas texture _tileCount stays 0, which keeps the tile loop in Draw from
            // touching the texture.
            if (AtlasTexture != null) {
                _tileCount = CollisionBox.Height/SourceRect.Height;
            }

            FindEndPoint();
        }

        /// <summary>
        /// Offsets the collision box by an arbitrary position. CrushMaster calls this with the
        /// placed Position to test overlap, not with the current position.
        /// </summary>
        public Rectangle GetBounds(Vector2 pos) {
            return new Rectangle((int) (CollisionBox.X + pos.X),
                                 (int) (CollisionBox.Y + pos.Y),
                                 CollisionBox.Width,
                                 CollisionBox.Height);
        }

        public override void Update(float elapsedTime) {
            // Bounds follow the moving body and are computed before base.Update and before the hit
            // test below.
            Bounds = GetBounds(_currentPosition);

            TriggerEnabled = true;

            if (hitPlayerTimeout > 0) {
                hitPlayerTimeout -= elapsedTime;
            }

            base.Update(elapsedTime);

            _isCollidable = true;
            // After a hit the crusher stays non-collidable until the player's hit box no longer
            // overlaps Bounds.
            if (wasColliding) {

                _isCollidable = false;

                Rectangle intersect;
                if (!Utility.RectangleIntersect(Bounds, GlobalShare.LocalPlayer.HitBox, out intersect)) {
                    wasColliding = false;
                }

            }

            switch (state) {
                // Waits until the timer exceeds DurationPauseCrush, then restarts it at zero for
                // the crush.
                case CrusherState.CrushWait:
                    if (_elapsedTime > DurationPauseCrush) {
                        state = CrusherState.Crushing;
                        _elapsedTime = 0;
                    } else {
                        _elapsedTime += elapsedTime;
                    }
                    break;

                case CrusherState.Crushing:

                    // Damage is only tested once the remaining distance is no more than the
                    // player's height, and only while the hit box's left edge is strictly inside
                    // Bounds. Example: end Y 369, current Y 340 and a player 32 tall give 29 <=
                    // 32, so the test runs.
                    if (_endPosition.Y - _currentPosition.Y <= GlobalShare.LocalPlayer.HitBox.Height && GlobalShare.LocalPlayer.HitBox.X > Bounds.X) {
                        if (GlobalShare.LocalPlayer.HitBox.X < (Bounds.Right)) {
                            Rectangle intersect;
                            if (Utility.RectangleIntersect(Bounds, GlobalShare.LocalPlayer.HitBox, out intersect)) {
                                _isCollidable = false;
                                wasColliding = true;
                                // Collision is turned off before the hit so the body passes
                                // through the player. A hit that lands starts a one-second window
                                // during which IgnoreBody is true.
                                bool hitPlayer = GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, GameDamages.Props.Crusher, intersect.Center, true, false, true).WasHit;
                                if (hitPlayer) {
                                    hitPlayerTimeout = 1f;
                                }
                            }
                        }
                    }

                    // Linear tween from the start, changing by minus _distance over DurationCrush,
                    // which lands on _endPosition when the timer reaches the duration.
                    float x = Linear.EaseNone(_elapsedTime, _startPosition.X, -_distance.X, DurationCrush);
                    float y = Linear.EaseNone(_elapsedTime, _startPosition.Y, -_distance.Y, DurationCrush);
                  
                    // Half of this frame's step, kept as the per-frame speed for the bounce in
                    // ReturnWait.
                    _velocity = (new Vector2(x, y) - _currentPosition) / 2;
                    _currentPosition = new Vector2(x, y);

                    _elapsedTime += elapsedTime;

                    // Only Y is compared, so arrival is judged by vertical travel.
                    if (_currentPosition.Y >= _endPosition.Y) {
                        if (HoldReturn) {
                            state = CrusherState.HoldReturn;
                            // This clears the Bounce property itself, so the crusher will not
                            // bounce on any later crush either.
                            Bounce = false;
                        } else {
                            state = CrusherState.ReturnWait;
                        }

                        if (Bounce) {

                            // The first bounce rises 3 pixels; the ReturnWait branch handles the
                            // rest of the bounce.
                            _bounceTarget = 3f;
                            _bouncingUp = true;
                            _isBouncing = true;

                        }
                        
                        _elapsedTime = 0;
                        // Snaps to the exact end, because the tween can overshoot by a frame's
                        // worth of time.
                        _currentPosition = _endPosition;
                        
                        SoundHelper.PlayPositional(SoundNames.CRUSHER, Position, 0.5f, 0.2f, 400f);

                        GlobalShare.World.ParticleManager.AddBloodEffect(new Rectangle(Bounds.X, Bounds.Bottom - 3, Bounds.Width, 3), 20, new Color(142, 91, 49), new Color(96, 86, 76), 0.2f);

                        // Spawns 15 dust particles 3 pixels apart, starting 4 pixels inside the
                        // left edge (covering 46 pixels), alternating between left and right
                        // drift, all moving upward.
                        bool sign = false;
                        int x2 = Bounds.Left+4;
                        for (int i = 0; i < 15; i++) {
                            sign = !sign;
                            AnimatedParticle p = GlobalShare.World.ParticleManager.AddAnimatedParticle("fx_dust_player", new Vector2(x2, Bounds.Bottom), new Vector2(sign ? Utility.RandomBetween(-0.6f, -0.3f) : Utility.RandomBetween(0.3f, 0.6f), Utility.RandomBetween(-0.15f, -0.3f)), 0, 0);
                            x2 += 3;
                            p.UseCollisions = false;
                            p.Animation.PlaybackSpeed = Utility.RandomBetween(0.6f, 1.2f);
                            p.RemoveOnAnimationFinish = true;
                        }

                    }

                    break;

                case CrusherState.ReturnWait:
                    // Any bounce is cut off and the body snapped back to _endPosition before
                    // returning starts.
                    if (_elapsedTime > DurationPauseReturn) {
                        state = CrusherState.Returning;
                        _currentPosition = _endPosition;
                        _elapsedTime = 0;
                        _isBouncing = false;
                    } else {
                        _elapsedTime += elapsedTime;

                        // Moves by _velocity.Y each frame. Each landing quarters the height: 3
                        // pixels, then 0.75, then 0.1875. Since 0.1875 is below 0.5, bouncing
                        // stops after two rises.
                        if (Bounce && _isBouncing) {

                            if (_bouncingUp) {
                                _currentPosition = new Vector2(_currentPosition.X, _currentPosition.Y - _velocity.Y);

                                if (_currentPosition.Y <= _endPosition.Y - _bounceTarget) {
                                    _bouncingUp = false;
                                }
                            } else {
                                _currentPosition = new Vector2(_currentPosition.X, _currentPosition.Y + _velocity.Y);

                                if (_currentPosition.Y >= _endPosition.Y) {
                                    _bounceTarget /= 4;

                                    if (_bounceTarget < 0.5f) {
                                        _isBouncing = false;
                                    } else {
                                        _bouncingUp = true;
                                    }
                                }
                            }

                        }
                    }
                    break;

                case CrusherState.Returning:

                    // Quadratic ease-out from the end back toward the start, by adding _distance
                    // over DurationReturn.
                    x = Quadratic.EaseOut(_elapsedTime, _endPosition.X, _distance.X, DurationReturn);
                    y = Quadratic.EaseOut(_elapsedTime, _endPosition.Y, _distance.Y, DurationReturn);

                    _currentPosition = new Vector2(x, y);

                    _elapsedTime += elapsedTime;

                    // At the end of the duration the body is snapped to _startPosition and either
                    // rests in HoldCrush or waits to crush again.
                    if (_elapsedTime >= DurationReturn) {
                        if (HoldCrush) {
                            state = CrusherState.HoldCrush;
                        } else {
                            state = CrusherState.CrushWait;
                        }
                        _elapsedTime = 0;
                        _currentPosition = _startPosition;
                    }

                    break;
            }
        }

        /// <summary>
        /// Draws the sprite and the stacked crusher tiles, then a shadow on the floor row that
        /// grows as the body descends.
        /// </summary>
        public override void Draw(SpriteBatch sb) {

            // Only draws an outline here; the loop below is skipped in this case because
            // _tileCount was left at 0.
            if (AtlasTexture == null) {
                sb.DrawRectangle(Bounds, Color.Fuchsia, false);
            }

            float yt = _currentPosition.Y;
            // Each pass draws the atlas sprite at the body position, plus one crusher tile placed
            // 32 pixels higher for each index: 32, 64 and so on above it.
            for (int j = 0; j < _tileCount; j++) {

                sb.Draw(AtlasTexture.Texture, new Vector2((int) _currentPosition.X, (int) _currentPosition.Y), SourceRect, Color.White, Rotation, Origin, 1, 0, 1);

                yt -= AtlasTexture.Texture.Height;

                sb.Draw(Database.TextureAtlas["Prop/prop_crusher_tile"].Wrap.Texture, new Vector2((int) _currentPosition.X, (int) _currentPosition.Y - 32 - (j*32)), Database.TextureAtlas["Prop/prop_crusher_tile"].SrcRect, Color.White);

            }

            int farW = SourceRect.Width - 2;
            // The divisor equals _endPosition.Y, so per is the current Y as a fraction of the end
            // Y. Example: end Y 300 and current Y 150 give 0.5.
            float per = _currentPosition.Y/(_startPosition.Y - _distance.Y);
            // With a 32-pixel sprite, farW is 30. At per 0.5 the shadow is 15 pixels wide with
            // alpha 0.2, and it is only drawn once wider than 10.
            float farMW = per*farW;
            float farValue = per*0.4f;
            if (farMW > 10) {
                // Centres the shadow under the body and draws three one-pixel rows. The rows above
                // and below the floor are inset 2 pixels on each side and 0.1 fainter.
                int farx = (int) (_currentPosition.X + ((farW)/2f) - (farMW)/2f);
                GraphicUtil.DrawRectangle(sb, new Rectangle(farx + 2, floor - 1, (int)farMW - 4, 1), Color.Black*(farValue - 0.1f));
                GraphicUtil.DrawRectangle(sb, new Rectangle(farx, floor, (int)farMW, 1), Color.Black * farValue);
                GraphicUtil.DrawRectangle(sb, new Rectangle(farx + 2, floor + 1, (int)farMW - 4, 1), Color.Black * (farValue - 0.1f));
            }

            if (GlobalShare.Debug) {
                sb.DrawRectangle(Bounds, Color.Fuchsia, false);
            }

        }

        /// <summary>
        /// Forces a state and restarts its timer. Positions snap to the start or end as in
        /// FindEndPoint, and the two hold states keep the current position.
        /// </summary>
        public void SetPosition(CrusherState crushing)
        {
            state = crushing;
            _elapsedTime = 0;
            switch (crushing) {
                case CrusherState.CrushWait:
                    _currentPosition = _startPosition;
                    break;
                case CrusherState.Crushing:
                    _currentPosition = _startPosition;
                    break;
                case CrusherState.ReturnWait:
                    _currentPosition = _endPosition;
                    break;
                case CrusherState.Returning:
                    _currentPosition = _endPosition;
                    break;
            }
        }
    }

    [Category("Traps")]
    public class CrushMaster : GenericProp {
        public override bool IsCollidable {
            get { return false; }
        }

        public override bool CanActivate {
            get { return false; }
        }

        public override bool IsAlive {
            get {
                return true;
            }
        }

        public override bool FlipTexture {
            get {
                return false;
            }
        }

        public override bool IsOneWay {
            get { return false; }
        }

        /// <summary>
        /// None means waiting to start the next pattern. Wave and Alternating each run one pattern,
        /// and AllDown returns to None at once.
        /// </summary>
        enum CrusherMasterState { None, Wave, Alternating, AllDown }

        private CrusherMasterState CurrentState = CrusherMasterState.None;

        /// <summary>
        /// Kept sorted by X in Loaded, so index order runs from left to right.
        /// </summary>
        List<Crusher> crushers = new List<Crusher>();
        /// <summary>
        /// Every other CrushMaster in the room. None of them may be lacking a waiting crusher
        /// before this one starts a pattern.
        /// </summary>
        List<CrushMaster> masters = new List<CrushMaster>();
        /// <summary>
        /// The patterns this master cycles through, in shuffled order; _currentStateIndex walks
        /// through it and wraps.
        /// </summary>
        List<CrusherMasterState> States = new List<CrusherMasterState>();

        private int _currentStateIndex = 0;
        /// <summary>
        /// Picks the direction of the next wave: true runs left to right, and it flips after each
        /// wave.
        /// </summary>
        private bool _waveAlt = false;

        [AllowEdit()]
        public bool Wave { get; set; }
        [AllowEdit()]
        public bool Alternating { get; set; }
        [AllowEdit()]
        public bool AllDown { get; set; }

        [AllowEdit(2f)]
        public float DurationPauseCrush { get; set; }
        [AllowEdit(1f)]
        public float DurationPauseReturn { get; set; }

        bool isInit = false;
        /// <summary>
        /// Set by Loaded so that the next Update calls InitCrushers once.
        /// </summary>
        public bool SetupCrushers;

        /// <summary>
        /// A fixed 16 by 16 border.
        /// </summary>
        public override Rectangle GetBorder {
            get {
                return new Rectangle(0, 0, 16, 16);
            }
        }

        public override bool IsScripted {
            get {
                return false;
            }
        }

        public override bool IsDestructible {
            get {
                return false;
            }
        }

        public override bool EnemyActivated {
            get {
                return false;
            }
        }

        public override bool IsUsable {
            get {
                return false;
            }
        }

        public override bool NeverClone {
            get {
                return true;
            }
        }

        /// <summary>
        /// Builds the pattern list from the three flags, so zero to three entries, then shuffles
        /// it. An empty list leaves the master idle.
        /// </summary>
        public override void Initialize()
        {
            if (Wave)
                States.Add(CrusherMasterState.Wave);
            if (Alternating)
                States.Add(CrusherMasterState.Alternating);
            if (AllDown)
                States.Add(CrusherMasterState.AllDown);

            _waveAlt = Utility.Random5050();
            States.Shuffle();

            base.Initialize();
        }

        /// <summary>
        /// Flags and pauses are written before the base data, in the same order Load reads them.
        /// </summary>
        public override void Save(BinaryWriter writer) {
            writer.Write(Wave);
            writer.Write(Alternating);
            writer.Write(AllDown);

            writer.Write(DurationPauseCrush);
            writer.Write(DurationPauseReturn);

            base.Save(writer);
        }

        public override void Load(BinaryReader reader) {
            Wave = reader.ReadBoolean();
            Alternating = reader.ReadBoolean();
            AllDown = reader.ReadBoolean();
            DurationPauseCrush = reader.ReadSingle();
            DurationPauseReturn = reader.ReadSingle();
            
            base.Load(reader);
        }

        /// <summary>
        /// The first call gathers crushers and masters and configures them. Every call resets the
        /// pattern index and schedules InitCrushers for the next Update.
        /// </summary>
        public override void Loaded()
        {
            _currentStateIndex = 0;

            if (!isInit) {
                isInit = true;

                crushers.Clear();

                foreach (GenericProp p in GlobalShare.World.CurrentRoom.GenericProps) {
                    if (p is Crusher) {
                        Crusher c = p as Crusher;
                       
                        // A crusher joins this master when its collision box at its placed
                        // Position overlaps the master's Bounds.
                        if (Bounds.Collides(c.GetBounds(c.Position))) {
                            crushers.Add(c);
                        }
                    } else if (p is CrushMaster && p != this) {
                        masters.Add(p as CrushMaster);
                    }
                }

                // Each gathered crusher is parked in HoldCrush, keeps HoldCrush set so every cycle
                // ends at the top, and takes the master's pause durations in place of its own.
                foreach (Crusher c in crushers) {
                    c.HoldCrush = true;
                    c.HoldReturn = false;
                    c.state = Crusher.CrusherState.HoldCrush;
                    c.DurationPauseCrush = DurationPauseCrush;
                    c.DurationPauseReturn = DurationPauseReturn;
                }

                CurrentState = CrusherMasterState.None;

                //sort crushers left to right
                crushers.Sort((a, b) => a.Position.X.CompareTo(b.Position.X));
            }

            SetupCrushers = true;
            base.Loaded();
        }

        /// <summary>
        /// Starts a pattern by rewriting the crushers' state and timing. AllDown and None have no
        /// case here, so they only record the new CurrentState.
        /// </summary>
        private void ChangeState(CrusherMasterState state) {
            switch (state) {
                case CrusherMasterState.Wave:

                    // Staggers the waits so each crusher in order waits one more pause than the
                    // last. With a pause of 2 that gives 2, 4, 6 and so on.
                    float duration = DurationPauseCrush;
                    float crushwait = DurationPauseCrush;

                    if (_waveAlt) {
                        for (int i = 0; i < crushers.Count; i++) {
                            Crusher c = crushers[i];
                            c.DurationPauseCrush = crushwait;
                            crushwait += duration;
                            c.state = Crusher.CrusherState.CrushWait;
                            // Cleared so the crusher completes its return. Because HoldCrush stays
                            // set, it then rests in HoldCrush, which Update's Wave branch waits
                            // for.
                            c.HoldReturn = false;
                        }
                    } else {
                        //go in reverse order
                        for (int i = crushers.Count - 1; i >= 0; i--) {
                            Crusher c = crushers[i];
                            c.DurationPauseCrush = crushwait;
                            crushwait += duration;
                            c.state = Crusher.CrusherState.CrushWait;
                            c.HoldReturn = false;
                        }
                    }

                    _waveAlt = !_waveAlt;

                    break;

                case CrusherMasterState.Alternating:

                    float pauseCrush = DurationPauseCrush;
                    // Indexes 0, 2, 4 and so on crush and then stop at the bottom in HoldReturn.
                    // The other crushers are held at the top.
                    for (int i = 0; i < crushers.Count; i++) {
                        Crusher c = crushers[i];
                        if (IsOdd(i)) {
                            c.DurationPauseCrush = pauseCrush;
                            c.state = Crusher.CrusherState.CrushWait;
                            c.HoldReturn = true;
                        } else {
                            c.state = Crusher.CrusherState.HoldCrush;
                        }
                    }

                    break;
            }

            CurrentState = state;
        }

        /// <summary>
        /// Adds one before testing, so it is true for even indexes: 0 gives 1, which is odd, so
        /// true; 1 gives 2, so false.
        /// </summary>
        private bool IsOdd(int value) {
            value += 1;
            return !(value % 2 == 0);
        }

        /// <summary>
        /// True when every crusher rests in HoldCrush or HoldReturn, and also when the list is
        /// empty.
        /// </summary>
        public bool AllHolding() {
            foreach (Crusher c in crushers) {
                if (c.state != Crusher.CrusherState.HoldCrush && c.state != Crusher.CrusherState.HoldReturn) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True if any crusher is pausing or holding at either end. An empty list gives false,
        /// which holds back any master that lists this one.
        /// </summary>
        public bool HasWaitCrush() {
            foreach (Crusher c in crushers) {
                if (c.state == Crusher.CrusherState.CrushWait || c.state == Crusher.CrusherState.HoldCrush || c.state == Crusher.CrusherState.ReturnWait || c.state == Crusher.CrusherState.HoldReturn) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when every crusher is waiting or holding at the top, and also when the list is
        /// empty.
        /// </summary>
        private bool AllHoldingWaitCrush() {
            foreach (Crusher c in crushers) {
                if (c.state != Crusher.CrusherState.CrushWait && c.state != Crusher.CrusherState.HoldCrush) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the first listed pattern and snaps the crushers into place. It does not advance
        /// _currentStateIndex, so the None branch of Update next starts that same entry.
        /// </summary>
        public void InitCrushers() {
            if (States.Count == 0) {
                return;
            }

            CrusherMasterState state = States[_currentStateIndex];
            ChangeState(state);
            switch (state) {
                // Overrides the staggered CrushWait just set, so all crushers hold at once. Update
                // then falls back to None, and the real wave starts there in the opposite
                // direction, since ChangeState already flipped _waveAlt.
                case CrusherMasterState.Wave:

                    for (int i = 0; i < crushers.Count; i++) {
                        Crusher c = crushers[i];
                        c.SetPosition(Crusher.CrusherState.HoldCrush);
                    }

                    break;

                case CrusherMasterState.Alternating:

                    for (int i = 0; i < crushers.Count; i++) {
                        Crusher c = crushers[i];

                        // Even indexes start at the top waiting to crush; the rest start at the
                        // bottom and return, then rest in HoldCrush.
                        if (IsOdd(i)) {
                            c.SetPosition(Crusher.CrusherState.CrushWait);
                        } else {
                            c.SetPosition(Crusher.CrusherState.ReturnWait);
                        }

                    }

                    break;

                case CrusherMasterState.AllDown:
                    CurrentState = CrusherMasterState.None;
                    break;

                case CrusherMasterState.None:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs the one-time setup first, then advances the pattern controller based on where the
        /// crushers have come to rest.
        /// </summary>
        public override void Update(float elapsedTime) {
            if (SetupCrushers) {
                SetupCrushers = false;
                InitCrushers();
            }

            switch (CurrentState) {

                case CrusherMasterState.None:

                    // Every other master must report a waiting or holding crusher, and this
                    // master's crushers must all be at the top, before the next pattern starts.
                    bool canShow = true;
                    foreach (CrushMaster m in masters) {
                        if (!m.HasWaitCrush()) {
                            canShow = false;
                            break;
                        }
                    }

                    if (canShow && States.Count > 0 && AllHoldingWaitCrush()) {
                        ChangeState(States[_currentStateIndex]);

                        // Advances and wraps the index. Example: with two patterns it goes 0, 1,
                        // 0, and so on.
                        _currentStateIndex++;
                        if (_currentStateIndex >= States.Count) {
                            _currentStateIndex = 0;
                        }
                    }

                    break;

                case CrusherMasterState.Wave:

                    // A wave is over once each crusher has crushed, returned and come to rest in
                    // HoldCrush.
                    if (AllHolding()) {
                        ChangeState(CrusherMasterState.None);
                    }

                    break;

                case CrusherMasterState.Alternating:

                    // Once all rest, the roles swap: crushers at the bottom return, and those at
                    // the top crush after a 1-second pause.
                    if (AllHolding()) {
                        // With several patterns, the new crushers complete a full cycle and the
                        // master returns to None. With Alternating as the only pattern, they stop
                        // at the bottom again so the swap repeats indefinitely.
                        bool con = States.Count != 1;
                        float dur = 1f;

                        for (int i = 0; i < crushers.Count; i++) {
                            Crusher c = crushers[i];

                            if (c.state == Crusher.CrusherState.HoldReturn) {
                                c.state = Crusher.CrusherState.ReturnWait;
                            } else if (c.state == Crusher.CrusherState.HoldCrush) {
                                c.DurationPauseCrush = dur;
                                c.state = Crusher.CrusherState.CrushWait;
                                c.HoldReturn = !con;
                            }
                        }

                        if (con) {
                            ChangeState(CrusherMasterState.None);
                        }
                    }

                    break;

                case CrusherMasterState.AllDown:
                    CurrentState = CrusherMasterState.None;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            base.Update(elapsedTime);
        }
    }
}
