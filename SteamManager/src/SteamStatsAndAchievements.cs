using System;

namespace SteamManager
{
	/// <summary>
	/// Wraps the Steam user-stats calls for this game. SetStat and SetAcheivement only mark a
	/// change, and Update sends it. Result callbacks are delivered when SteamAPI.Update calls
	/// RunCallbacks.
	/// </summary>
	public class SteamStatsAndAchievements
	{
		private Steamworks.CGameID m_GameID;
		private bool m_bRequestedStats;
		private bool m_bStatsValid;
		private bool m_bStoreStats;

		protected Steamworks.Callback<Steamworks.UserStatsReceived_t> m_UserStatsReceived;
		protected Steamworks.Callback<Steamworks.UserStatsStored_t> m_UserStatsStored;
		protected Steamworks.Callback<Steamworks.UserAchievementStored_t> m_UserAchievementStored;

		/// <summary>
		/// Must run after the Steam API has initialized. The game ID is read here, and callbacks
		/// created before then could not be registered.
		/// </summary>
		public void OnEnable()
		{
			if (!SteamAPI.Initialized)
				return;

			// Stat callbacks compare against this ID, so callbacks for other apps are dropped.
			m_GameID = new Steamworks.CGameID(Steamworks.SteamUtils.GetAppID());

			m_UserStatsReceived = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(OnUserStatsReceived);
			m_UserStatsStored = Steamworks.Callback<Steamworks.UserStatsStored_t>.Create(OnUserStatsStored);
			m_UserAchievementStored = Steamworks.Callback<Steamworks.UserAchievementStored_t>.Create(OnAchievementStored);

			m_bRequestedStats = false;
			m_bStatsValid = false;
		}

		public void SetStat(string stat, int value)
		{
			// Update the stats!
			Steamworks.SteamUserStats.SetStat(stat, value);
			// Several changes made in one frame are sent together by a single StoreStats in the
			// next Update.
			m_bStoreStats = true;
		}

		public void SetAcheivement(string id)
		{
			Steamworks.SteamUserStats.SetAchievement(id);
			m_bStoreStats = true;
		}

		public int GetStat(string id)
		{
			int value = 0;
			Steamworks.SteamUserStats.GetStat(id, out value);
			return value;
		}

		public void Update()
		{
			// The flag stays set when StoreStats fails, so the next Update retries. The stored result arrives later in
			// OnUserStatsStored.
			if(m_bStoreStats)
			{
				// Store stats in the Steam database
				bool bSuccess = Steamworks.SteamUserStats.StoreStats();
				m_bStoreStats = !bSuccess;
			}
		}

		/// <summary>
		/// If the lookup fails, this returns a default Achievement_t with null strings and
		/// m_bAchieved false.
		/// </summary>
		public Achievement_t GetAchievment(string id)
		{
			bool achieved = false;

			bool ret = Steamworks.SteamUserStats.GetAchievement(id, out achieved);

			Achievement_t achievement = new Achievement_t();
			if (ret)
			{
				// "name" and "desc" are the display attribute keys that Steam defines.
				string name = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(id, "name");
				string desc = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(id, "desc");

				achievement.m_bAchieved = achieved;
				achievement.m_strName = name;
				achievement.m_strDescription = desc;
				achievement.m_eAchievementID = id;
			}
			else
			{
				Console.WriteLine("SteamUserStats.GetAchievement failed for Achievement " + id + "\nIs it registered in the Steam Partner site?");
			}
			
			return achievement;
		}

		//-----------------------------------------------------------------------------
		// Purpose: We have stats data from Steam. It is authoritative, so update
		//			our data with those results now.
		//-----------------------------------------------------------------------------
		private void OnUserStatsReceived(Steamworks.UserStatsReceived_t pCallback)
		{
			if (!SteamAPI.Initialized)
				return;

			// we may get callbacks for other games' stats arriving, ignore them
			if ((ulong)m_GameID == pCallback.m_nGameID)
			{
				if (Steamworks.EResult.k_EResultOK == pCallback.m_eResult)
				{
					Console.WriteLine("Received stats and achievements from Steam\n");

					m_bStatsValid = true;
				}
				else
				{
					Console.WriteLine("RequestStats - failed, " + pCallback.m_eResult);
				}
			}
		}

		//-----------------------------------------------------------------------------
		// Purpose: Our stats data was stored!
		//-----------------------------------------------------------------------------
		private void OnUserStatsStored(Steamworks.UserStatsStored_t pCallback)
		{
			// we may get callbacks for other games' stats arriving, ignore them
			if ((ulong)m_GameID == pCallback.m_nGameID)
			{
				if (Steamworks.EResult.k_EResultOK == pCallback.m_eResult)
				{
					Console.WriteLine("StoreStats - success");
				}
				else if (Steamworks.EResult.k_EResultInvalidParam == pCallback.m_eResult)
				{
					// One or more stats we set broke a constraint. They've been reverted,
					// and we should re-iterate the values now to keep in sync.
					Console.WriteLine("StoreStats - some failed to validate");
					// Fake up a callback here so that we re-load the values.
					Steamworks.UserStatsReceived_t callback = new Steamworks.UserStatsReceived_t();
					// A synthetic success result makes OnUserStatsReceived mark the local values
					// valid again after Steam reverted the rejected stats.
					callback.m_eResult = Steamworks.EResult.k_EResultOK;
					callback.m_nGameID = (ulong)m_GameID;
					OnUserStatsReceived(callback);
				}
				else
				{
					Console.WriteLine("StoreStats - failed, " + pCallback.m_eResult);
				}
			}
		}

		//-----------------------------------------------------------------------------
		// Purpose: An achievement was stored
		//-----------------------------------------------------------------------------
		private void OnAchievementStored(Steamworks.UserAchievementStored_t pCallback)
		{
			// We may get callbacks for other games' stats arriving, ignore them
			if ((ulong)m_GameID == pCallback.m_nGameID)
			{
				// A maximum progress of 0 marks a real unlock. Any other value is a progress
				// notification.
				if (0 == pCallback.m_nMaxProgress)
				{
					Console.WriteLine("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
				}
				else
				{
					Console.WriteLine("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
				}
			}
		}

		public void Render()
		{
		}

		public void Clear()
		{
			// Passing true also resets achievements, not only stats.
			Steamworks.SteamUserStats.ResetAllStats(true);
		}
	}
}
