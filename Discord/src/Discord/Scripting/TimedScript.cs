/*
 * Plays key frames on a timeline measured in whole seconds. Intialize creates the empty
 * bookkeeping and Start zeroes the clock. Update accumulates time, and when the truncated second
 * changes it initializes every key frame filed under that second. Frames with a positive duration
 * are kept in an active list and updated on each call until their Update returns true. A blocking
 * key frame, when set, is updated alone and holds back the clock until it finishes.
 */
using System;
using System.Collections.Generic;
using Json2;

namespace Discord.Scripting
{
    /// <summary>
    ///Stores information in regards to timed events.
    /// </summary>
    public class TimedScript
    {
        /// <summary>
        ///   List of Key frames that this timeline wil execute.
        /// </summary>
        public List<IKeyFrame> KeyFrames;

        [NonSerialized] [JsonIgnore] private Dictionary<int, List<LinkedListNode<IKeyFrame>>> _arrangedKeyFrames;
        public bool IsActive = false;

        [NonSerialized] [JsonIgnore] private float _elapsedTime;

        [NonSerialized] [JsonIgnore] private LinkedList<IKeyFrame> _activeKeyFrames;
        private IKeyFrame _blockingKeyFrame; 

        public void Start()
        {
            _elapsedTime = 0;
        }

        [JsonIgnore]
        public int CurrentSecond
        {
            get;
            set;
        }

        [NonSerialized] [JsonIgnore] private int _lastSecond = -1;

        public void Intialize()
        {
            _activeKeyFrames = new LinkedList<IKeyFrame>();
            _arrangedKeyFrames = new Dictionary<int, List<LinkedListNode<IKeyFrame>>>();
            _lastSecond = -1;
        }

        public void Update(float elapsedTime)
        {
            if (_blockingKeyFrame != null)
            {
                // Once the blocking frame reports done, the same call goes on to advance the
                // clock.
                bool done = _blockingKeyFrame.Update(elapsedTime);
                if (done)
                {
                    _blockingKeyFrame = null;
            
                }
                else
                {
                    return;
                }
            }

            _elapsedTime += elapsedTime;
            // Truncation: updates of 0.6 and then 0.5 seconds give 1.1, so second 1, and the
            // frames under key 1 start on the second call.
            CurrentSecond = (int) _elapsedTime;

            // The lookup happens only when the second changes, so frames for a second start once
            // however many updates fall inside it.
            if (_lastSecond != CurrentSecond)
            {
                if (_arrangedKeyFrames.ContainsKey(CurrentSecond))
                {
                    foreach (LinkedListNode<IKeyFrame> keyFname in _arrangedKeyFrames[CurrentSecond])
                    {
                        keyFname.Value.Intialize();
                        // Frames with zero duration get only Intialize. Longer ones are added to
                        // the active list and updated every frame until their Update returns
                        // true.
                        if (keyFname.Value.Duration > 0)
                        {
                            _activeKeyFrames.AddLast(keyFname);
                        }
                    }
                }
            }
            _lastSecond = CurrentSecond;

            LinkedListNode<IKeyFrame> node = _activeKeyFrames.First;
            while (node != null)
            {
                // Next is read before Update, so removing a finished node doesn't break the walk.
                LinkedListNode<IKeyFrame> next = node.Next;
                if (node.Value.Update(elapsedTime))
                {
                    _activeKeyFrames.Remove(node);
                }
                node = next;
            }
        }
    }
}
