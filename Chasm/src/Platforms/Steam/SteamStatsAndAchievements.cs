using Microsoft.Xna.Framework.Graphics;
using Steamworks;
using System;

namespace Chasm.Platforms.Steam {
	/// <summary>
	/// Batches stat and achievement changes into one store call per update and logs store
	/// callbacks.
	/// </summary>
	public class SteamStatsAndAchievements {

		#region Callbacks
		// We want these created once, not per frame
		protected Callback<UserStatsReceived_t> m_UserStatsReceived;
		protected Callback<UserStatsStored_t> m_UserStatsStored;
		protected Callback<UserAchievementStored_t> m_UserAchievementStored;
		#endregion

		public void OnEnable()
		{
			// Without a started store API no callbacks are registered and no game id is cached.
			if ( !SteamPlatform.m_instance.Initialized) {
				return;
			}
			
			// Cache the GameID for use in the Callbacks
			m_GameID = new CGameID( SteamUtils.GetAppID() );
			
			m_UserStatsReceived = Callback<UserStatsReceived_t>.Create( new Callback<UserStatsReceived_t>.DispatchDelegate( OnUserStatsReceived ));
			m_UserStatsStored = Callback<UserStatsStored_t>.Create( new Callback<UserStatsStored_t>.DispatchDelegate( OnUserStatsStored ));
			m_UserAchievementStored = Callback<UserAchievementStored_t>.Create( new Callback<UserAchievementStored_t>.DispatchDelegate( OnAchievementStored ));
			
			m_bRequestedStats = false;
			m_bStatsValid = false;
		}

		public void SetStat(string stat, int value)
		{
			SteamUserStats.SetStat(stat, value);
			// Marks stats dirty; Update then calls StoreStats once however many were set.
			m_bStoreStats = true;
		}

		public void SetAcheivement(string id)
		{
			SteamUserStats.SetAchievement(id);
			m_bStoreStats = true;
		}

		public int GetStat(string id)
		{
			// Stays 0 when the store has no value for the id.
			int r = 0;
			SteamUserStats.GetStat(id, out r);
			return r;
		}

		public void Update()
		{
			if(m_bStoreStats)
			{
				m_bStoreStats = !SteamUserStats.StoreStats();
			}
		}

		public Achievement_t GetAchievment(string id)
		{
			// Get Achievement name from Steam
			
			bool ret;
			bool bSuccess = SteamUserStats.GetAchievement(id, out ret);
			// On failure a default struct comes back, so m_bAchieved reads false.
			Achievement_t ach = new Achievement_t();
			if ( bSuccess == true )
			{
				string strName = SteamUserStats.GetAchievementDisplayAttribute(id, "name");
				string strDesc = SteamUserStats.GetAchievementDisplayAttribute(id, "desc");
				ach.m_bAchieved = ret;
				ach.m_strName = strName;
				ach.m_strDescription = strDesc;
				ach.m_eAchievementID = id;
			}
			else
			{
				Console.WriteLine("SteamUserStats.GetAchievement failed for Achievement " + id +
				                  "\nIs it registered in the Steam Partner site?");
			}
			return ach;
		}

		void OnUserStatsReceived( UserStatsReceived_t pCallback )
		{
			if (!SteamPlatform.m_instance.Initialized) {
				return;
			}
			
			// we may get callbacks for other games' stats arriving, ignore them
			if ( (ulong)m_GameID == pCallback.m_nGameID ) {
				if ( EResult.k_EResultOK == pCallback.m_eResult ) {
					Console.WriteLine("Received stats and achievements from Steam\n");
					m_bStatsValid = true;
				} else {
					Console.WriteLine("RequestStats - failed, " + pCallback.m_eResult);
				}
			}
		}
		
		void OnUserStatsStored( UserStatsStored_t pCallback )
		{
			// we may get callbacks for other games' stats arriving, ignore them
			if ( (ulong)m_GameID == pCallback.m_nGameID ) {
				if ( EResult.k_EResultOK == pCallback.m_eResult ) {
					Console.WriteLine("StoreStats - success");
				} else if ( EResult.k_EResultInvalidParam == pCallback.m_eResult ) {
					// One or more stats we set broke a constraint. They've been reverted,
					// and we should re-iterate the values now to keep in sync.
					Console.WriteLine("StoreStats - some failed to validate");
					// Fake up a callback here so that we re-load the values.
					UserStatsReceived_t callback = new UserStatsReceived_t();
					callback.m_eResult = EResult.k_EResultOK;
					callback.m_nGameID = (ulong)m_GameID;
					// Reuses the received handler to mark stats valid again after the store rolled
					// back rejected values.
					OnUserStatsReceived( callback );
				} else {
					Console.WriteLine("StoreStats - failed, " + pCallback.m_eResult);
				}
			}
		}

		void OnAchievementStored( UserAchievementStored_t pCallback)
		{
			// we may get callbacks for other games' stats arriving, ignore them
			if ( (ulong)m_GameID == pCallback.m_nGameID ) {
				// Zero maximum progress means a full unlock, not a progress report.
				if ( 0 == pCallback.m_nMaxProgress ) {
					Console.WriteLine("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
				} else {
					Console.WriteLine("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
				}
			}
		}
		
		public void Render()
		{
		}

		public void Clear()
		{
			SteamUserStats.ResetAllStats(true);
		}

		#region Private vars
		private CGameID m_GameID;
		bool m_bRequestedStats;
		bool m_bStatsValid;
		bool m_bStoreStats;
		#endregion
	}
}
