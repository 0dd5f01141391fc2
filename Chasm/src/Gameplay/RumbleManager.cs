/*
 * Plays gamepad vibration from named presets that are loaded once from a serialized settings file.
 * Init fills the name-to-preset dictionary and must run before Rumble(name) or Update.
 * Rumble(name) queues a timed copy of a preset in a fixed array, and Rumble(left, right) sets a
 * one-shot pair of motor levels. Update runs once per tick: it adds up every level, ages and
 * removes expired entries, and sends the total to the controller.
 */
using Chasm.Gameplay;

namespace Chasm.Gameplay
{
    public static class RumbleManager
    {
        #region Variables

        /// <summary>
        /// Rumble(name) drops a request without any signal once this many rumbles are queued.
        /// </summary>
        const int MaxActiveRumbles = 20;

        private struct ActiveRumble
        {
            public float leftMotor;
            public float rightMotor;
            public string name;
            public int timeRemaining;

            public ActiveRumble(welsalor.common.CSVProcessor.RumbleData data)
            {
                name = data.name;
                leftMotor = data.leftMotor;
                rightMotor = data.rightMotor;
                timeRemaining = data.time;
            }
        }
        static ActiveRumble[] m_ActiveRumbles;
        static int m_NumActiveRumbles;
        static System.Collections.Generic.Dictionary<string, welsalor.common.CSVProcessor.RumbleData> m_RumbleTypes;
        static welsalor.common.CSVProcessor.ConstantRumble ConstantRumble;

        #endregion

        #region Functions

        /// <summary>
        /// Only the count is reset. Old entries stay in the array, but they lie past the count and
        /// later Rumble calls overwrite them.
        /// </summary>
        public static void ClearRumbles()
        {
            m_NumActiveRumbles = 0;
        }

        public static void Init()
        {
            m_ActiveRumbles = new ActiveRumble[MaxActiveRumbles];
            m_NumActiveRumbles = 0;
            m_RumbleTypes = new System.Collections.Generic.Dictionary<string, welsalor.common.CSVProcessor.RumbleData>();
            welsalor.common.CSVProcessor.RumbleDataArray rb =
                welsalor.common.CSVProcessor.CSVUtility.LoadRumbleBinary(welsalor.common.Utility.GetDirectory() +
                                                    "/Content/databases/rumblesettings.ser");

            foreach (var rumbleData in rb.array)
            {
                // Dictionary.Add throws on a duplicate key, so each preset name in the file must
                // be unique.
                m_RumbleTypes.Add(rumbleData.name, rumbleData);
            }
        }

        /// <summary>
        /// This replaces any earlier constant pair instead of adding to it. The next Update that
        /// passes its checks applies the pair and then clears it, so the pair lasts for one tick
        /// only.
        /// </summary>
        public static void Rumble(float left, float right)
        {
            ConstantRumble = new welsalor.common.CSVProcessor.ConstantRumble();
            ConstantRumble.Active = true;
            ConstantRumble.left = left;
            ConstantRumble.right = right;
        }

        public static void Rumble(string name)
        {

            if (!GlobalShare.InputState.RumbleEnabled || GlobalShare.InputState.InputType != InputType.Gamepad)
            {
                return;
            }

            if (m_NumActiveRumbles >= MaxActiveRumbles)
            {
                return;
            }

            welsalor.common.CSVProcessor.RumbleData rumbleData;
            bool isNamePresent = m_RumbleTypes.TryGetValue(name, out rumbleData);
            if (!isNamePresent)
            {
                return;
            }

            m_ActiveRumbles[m_NumActiveRumbles] = new ActiveRumble(rumbleData);
            m_NumActiveRumbles++;
        }

        public static void Update()
        {
            var index = GlobalShare.InputState.ControllerIndex;
            bool connected = Microsoft.Xna.Framework.Input.GamePad.GetState(index).IsConnected;
            // When the controller is disconnected, all queued rumbles are discarded rather than
            // kept for later.
            if (!connected)
            {
                ClearRumbles();
                return;
            }
            float lm = 0f;
            float rm = 0f;

            // While any of these conditions holds, lm and rm stay 0, so SetVibration stops the
            // motors. Timers are not decremented either, so queued rumbles resume once the
            // condition clears.
            if (GlobalShare.InputState.InputType != InputType.Gamepad || !GlobalShare.InputState.RumbleEnabled ||
                !GlobalShare.Game.IsActive || GlobalShare.Menus.IsDialogVisible)
            {

            }
            else
            {

                for (int c = 0; c < m_NumActiveRumbles; c++)
                {
                    lm += m_ActiveRumbles[c].leftMotor;
                    rm += m_ActiveRumbles[c].rightMotor;

                    // Time is counted in Update calls. A preset with time 3 contributes on three
                    // calls and is removed on the third, when it reaches 0. A time of 0 or less
                    // still contributes once.
                    m_ActiveRumbles[c].timeRemaining--;
                    if (m_ActiveRumbles[c].timeRemaining <= 0)
                    {
                        // Later entries shift down so the active ones stay packed at the front.
                        // The c-- makes the loop revisit the slot that now holds the next entry:
                        // with three entries and the first expiring, entries 1 and 2 move to 0 and
                        // 1, and c goes to -1 and then back to 0.
                        for (int j = c + 1; j < m_NumActiveRumbles; j++)
                        {
                            m_ActiveRumbles[j - 1] = m_ActiveRumbles[j];
                        }
                        m_NumActiveRumbles--;
                        c--;
                    }
                }

                if (ConstantRumble.Active)
                {
                    lm += ConstantRumble.left;
                    rm += ConstantRumble.right;
                    ConstantRumble=new welsalor.common.CSVProcessor.ConstantRumble();
                }
                // Summed levels can exceed 1, for example 0.6 + 0.7 = 1.3, so each motor is capped
                // at 1. There is no lower bound.
                if(lm>1.0f){lm = 1.0f;}
                if(rm>1.0f){rm = 1.0f;}
            }

            Microsoft.Xna.Framework.Input.GamePad.SetVibration(index, lm, rm);

        }

        #endregion
    }
}
