using System;

namespace SteamManager
{
	/// <summary>
	/// Describes one achievement. A default value, as returned when a lookup fails, has null
	/// strings and is not achieved.
	/// </summary>
	public struct Achievement_t
	{
		public String m_eAchievementID;
		public string m_strName;
		public string m_strDescription;
		public bool m_bAchieved;

		/// <summary>
		/// Creates an Achievement.
		/// </summary>
		/// <param name="achievementID">Steam will provide this value to you.</param>
		/// <param name="name">Name.</param>
		/// <param name="desc">Description.</param>
		public Achievement_t(String achievementID, string name, string desc)
		{
			// Every new achievement starts out as not yet achieved.
			m_eAchievementID = achievementID;
			m_strName = name;
			m_strDescription = desc;
			m_bAchieved = false;
		}
	}
}
