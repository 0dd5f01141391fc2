/*
 * Defines a rectangular room region that CheckCollisions tests against the player and, when
 * EnemyActivated is set, against enemies. OnEnter and OnExit fire when contact starts and ends.
 * OnActivate fires once per interact press while the player is inside. Save and Load keep the
 * enabled flag, the enemy flag, Id and Bounds in one fixed order, and script methods toggle
 * TriggerEnabled.
 */
using System;
using System.IO;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Scripting
{
    [ScriptEntity(false)]
    public class Trigger : IBinarySaveLoad
    {
        #region Properties

        /// <summary>
        /// Tracks whether the player is in contact; Reset clears it so the next overlap raises
        /// OnEnter again.
        /// </summary>
        public bool IsTouchingPlayer { get; set; }
        public virtual bool TriggerEnabled { get; set; }
        [AllowEdit(false)]
        public virtual bool EnemyActivated { get; set; }
        #endregion;

        #region Fields
        /// <summary>
        /// _isTouchingEnemy tracks enemy contact on its own; wasInteracting holds the last interact
        /// state so that a held button activates only once.
        /// </summary>
        private bool _isTouchingEnemy, wasInteracting;
        [ScriptTrigger("When player Touches")]
        public event Action OnEnter;
        [ScriptTrigger("When player Activates")]
        public event Action OnActivate;
        [ScriptTrigger("When player Leaves")]
        public event Action OnExit;
        #endregion;
        public int Id { get; set; }

        public virtual Rectangle Bounds
        {
            get;
            set;
        }

        #region Constructors

        public virtual void Save(BinaryWriter writer)
        {
            writer.Write(this.TriggerEnabled);
            writer.Write(this.EnemyActivated);
            writer.Write(Id);
            writer.Write(Bounds);
        }

        public virtual void Load(BinaryReader reader)
        {
            TriggerEnabled = reader.ReadBoolean();
            EnemyActivated = reader.ReadBoolean();
            Id = reader.ReadInt32();
            Bounds = reader.ReadRectangle();
        }

        [JsonIgnore]
        public virtual bool CanActivate
        {
            // True when anything subscribes to OnActivate; only then does the player get
            // IsActionAvailable.
            get { return OnActivate != null; }
        }

        public Trigger() { }
        public Trigger(int index)
        {
            Id = index;
        }

        #endregion

        [ScriptMethod]
        public void EnableTrigger()
        {
            this.TriggerEnabled = true;
        }

        [ScriptMethod]
        public void DisableTrigger()
        {
            this.TriggerEnabled = false;
        }

        #region Methods

        public virtual void Activated()
        {
            if (OnActivate != null)
                OnActivate();
        }

        public virtual void Entered()
        {
            if (OnEnter != null)
                OnEnter();
        }

        public virtual void Exited()
        {
            if (OnExit != null)
                OnExit();
        }

        public virtual void Reset()
        {
            IsTouchingPlayer = false;
        }

        /// <summary>
        /// Returns early while disabled, or in a dark room when the player has no lantern; contact
        /// state is then left untouched, so no exit is raised either.
        /// </summary>
        public void CheckCollisions(float elapsed)
        {

            if (!this.TriggerEnabled)
                return;

            // Check light level before any triggers will happen
            if (GlobalShare.World.CurrentRoom.Template.IsDarkRoom && !GlobalShare.LocalPlayer.Stats.HasLantern)
                return;
            

            // Enemy contact and player contact both call Entered and Exited, so OnEnter
            // subscribers cannot tell which of them caused the event.
            if (this.EnemyActivated)
            {

                if (GlobalShare.World.SpawnManager.Collide(Bounds))
                {
                    if (!(_isTouchingEnemy))
                    {
                        _isTouchingEnemy = true;
                        Entered();
                    }
                }
                else if (_isTouchingEnemy)
                {
                    _isTouchingEnemy = false;
                    Exited();
                }
            }

            if (GlobalShare.LocalPlayer.HitBox.Intersects(Bounds))
            {
                //first made contact
                if (IsTouchingPlayer == false)
                {
                    IsTouchingPlayer = true;
                    Entered();
                }
                //activate if applicable
                if (this.CanActivate && GlobalShare.LocalPlayer.CanInteract)
                {
                    GlobalShare.LocalPlayer.IsActionAvailable = true;

                    // Activation needs no room transition to be in progress; the press edge comes
                    // from wasInteracting, and the player's ResetInput is called afterwards.
                    if (GlobalShare.LocalPlayer.Input.IsInteracting && GlobalShare.World.CurrentTransition == Gameplay.TransitionAction.None)
                    {
                        if (!wasInteracting)
                        {
                            Activated();
                            wasInteracting = true;
                            GlobalShare.LocalPlayer.ResetInput();
                        }
                    }
                    else
                        wasInteracting = false;
                }
                // Returning here skips the exit handling below while the player stays inside.
                return;
            }
            //left contact
            wasInteracting = true;
            if (IsTouchingPlayer)
            {

                IsTouchingPlayer = false;            
                Exited();
            }
        }

        public virtual void DrawDebug(SpriteBatch sb)
        {
            sb.DrawRectangle(Bounds, Color.CornflowerBlue, false);
        }

        #endregion;

        public override string ToString()
        {
            // A Trigger with Id 5 gives "Trigger [5]".
            return string.Format("{0} [{1}]", GetType().Name, Id);
        }
    }
}
