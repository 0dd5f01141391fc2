/*
 * Drives gamepad vibration by summing named rumble effects loaded at Init. Rumble starts an effect
 * in a fixed pool of 20 slots kept packed at the front. Each Update adds up their motor strengths,
 * counts each effect down by one call, drops expired ones, and sends the clamped totals to the
 * controlling player's pad.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Chasm
{
    public static class RumbleManager
    {
        private const int MaxActiveRumbles = 20;
        struct ActiveRumble
        {
            public string name;
            public float leftMotor;
            public float rightMotor;

            /// <summary>
            /// Counted in Update calls, not seconds.
            /// </summary>
            public int timeRemaining;

            public ActiveRumble(RumbleData data)
            {
                name = data.name;
                leftMotor = data.leftMotor;
                rightMotor = data.rightMotor;
                timeRemaining = data.time;
            }
        }

        static ActiveRumble[] m_ActiveRumbles;

        static Dictionary<string,RumbleData> m_RumbleTypes;
        static int m_NumActiveRumbles;

        public static void Init()
        {
            //Initialize the list of rumbles
            m_ActiveRumbles = new ActiveRumble[MaxActiveRumbles];
            m_NumActiveRumbles = 0;
            
            m_RumbleTypes = new Dictionary<string, RumbleData>();
            var data = GlobalShare.SharedContent.Load<RumbleDataArray>("Databases/rumblesettings");
            foreach (RumbleData rd in data.array)
            {
                // Dictionary.Add throws an ArgumentException on a duplicate rumble name.
                m_RumbleTypes.Add(rd.name, rd);
            }
        }

        public static void Rumble(string name)
        {
            if (!GlobalShare.RumbleEnabled || !GlobalShare.IsGamepad)
                return;

            //Can't rumble if there are no slots left
            if (m_NumActiveRumbles >= MaxActiveRumbles)
                return;

            //Look for the specified rumble effect
            RumbleData data;
            bool found = m_RumbleTypes.TryGetValue(name, out data);
            if (!found)
                return;

            // The effect is appended after the last active slot. The same effect may occupy
            // several slots, and their strengths add up.
            m_ActiveRumbles[m_NumActiveRumbles] = new ActiveRumble(data);
            m_NumActiveRumbles++;

        }

        public static void Update()
        {
            PlayerIndex index = GlobalShare.ControllingPlayer;
            GamePadState padState = GamePad.GetState(index);
            if (!padState.IsConnected)
            {
                //controller disconnected or changed during rumble
                ClearRumbles();
            }
            else
            {
                // Each effect adds its strength before its timer is decremented, so one with time
                // 1 or 0 still counts for exactly one Update.
                float totalLeft = 0, totalRight = 0;
                //Get totals for all active rumbles
                for (int i = 0; i < m_NumActiveRumbles;i++)
                {
                    totalLeft += m_ActiveRumbles[i].leftMotor;
                    totalRight += m_ActiveRumbles[i].rightMotor;

                    //Update the timer for the current effect
                    m_ActiveRumbles[i].timeRemaining--;
                    //Remove the active rumble if it is expired
                    if (!(m_ActiveRumbles[i].timeRemaining > 0))
                    {
                        // Shifting later entries down keeps the slots packed, and the i-- makes
                        // the loop process the entry that moved into index i.
                        for (int j = i + 1; j < m_NumActiveRumbles; j++)
                        {
                            m_ActiveRumbles[j - 1] = m_ActiveRumbles[j];
                        }
                        m_NumActiveRumbles--;
                        i--;
                    }
                }

                //clamp totals
                if (totalLeft > 1f)
                    totalLeft = 1f;
                // Only the upper bound is clamped: a left total of 0.7 plus 0.6 is 1.3, which is
                // sent as 1.
                if (totalRight > 1f)
                    totalRight = 1f;

                // Vibration is sent on every connected Update, so zero totals stop the motors once
                // all effects expire.
                GamePad.SetVibration(GlobalShare.ControllingPlayer, totalLeft, totalRight);
            }
        }

        //Use carefully when game is negatively impacted by lag
        public static void ClearRumbles()
        {
            // The motors are not stopped here; the next Update with a connected pad sends zero
            // totals.
            m_NumActiveRumbles = 0;
        }
    }
}
