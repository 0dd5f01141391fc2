// Stand-in for Steamworks.NET (the Steam store and sign-in client), which no package registry here
// serves. It holds only the members that Chasm/src/Platforms/Steam and SteamManager call,
// written from those callers. It answers as a Steam client on this machine with one local user
// (the OS user) would: stats, achievements and leaderboard scores that are set are kept for the
// run and read back, and callbacks and call results fire through SteamAPI.RunCallbacks. The user
// holds no licence for the game until a test's own call sets SteamApps.LicensedAppId, so Init
// fails by default as it does for a user who has not bought the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultInvalidParam
	}

	public enum ELeaderboardUploadScoreMethod
	{
		/// <summary>
		/// The uploaded score replaces the user's stored one, even when it is lower.
		/// </summary>
		k_ELeaderboardUploadScoreMethodForceUpdate
	}

	public enum ELeaderboardDataRequest
	{
		/// <summary>
		/// Entries by global rank, from the start rank to the end rank inclusive.
		/// </summary>
		k_ELeaderboardDataRequestGlobal
	}

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	/// <summary>
	/// Handle of an asynchronous call; its result reaches the CallResult that was Set with it.
	/// </summary>
	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;

		internal SteamAPICall_t(ulong value)
		{
			m_SteamAPICall = value;
		}
	}

	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID)
		{
			m_SteamID = ulSteamID;
		}

		public override string ToString()
		{
			return m_SteamID.ToString(CultureInfo.InvariantCulture);
		}
	}

	public struct CGameID
	{
		private ulong m_GameID;

		public CGameID(uint nAppID)
		{
			m_GameID = nAppID;
		}

		public static explicit operator ulong(CGameID gameID)
		{
			return gameID.m_GameID;
		}
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	/// <summary>
	/// Sent for each achievement unlocked when the stats are stored; a zero m_nMaxProgress means an
	/// unlock rather than progress.
	/// </summary>
	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public struct LeaderboardFindResult_t
	{
		public ulong m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public ulong m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
	}

	/// <summary>
	/// A handler for every result of type T that the client posts.
	/// </summary>
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private static readonly List<Callback<T>> s_registered = new List<Callback<T>>();
		private readonly DispatchDelegate m_Func;

		private Callback(DispatchDelegate func)
		{
			m_Func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T>(func);
			s_registered.Add(callback);
			return callback;
		}

		internal static void Dispatch(T param)
		{
			foreach (Callback<T> callback in s_registered.ToArray())
			{
				callback.m_Func(param);
			}
		}
	}

	/// <summary>
	/// Receives the result of the one asynchronous call it was last Set with.
	/// </summary>
	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private static readonly List<CallResult<T>> s_created = new List<CallResult<T>>();
		private readonly APIDispatchDelegate m_Func;
		private ulong m_hAPICall;

		private CallResult(APIDispatchDelegate func)
		{
			m_Func = func;
		}

		public static CallResult<T> Create(APIDispatchDelegate func)
		{
			CallResult<T> callResult = new CallResult<T>(func);
			s_created.Add(callResult);
			return callResult;
		}

		public void Set(SteamAPICall_t hAPICall)
		{
			m_hAPICall = hAPICall.m_SteamAPICall;
		}

		internal static void Complete(ulong hAPICall, T result)
		{
			foreach (CallResult<T> callResult in s_created.ToArray())
			{
				if (callResult.m_hAPICall == hAPICall)
				{
					callResult.m_hAPICall = 0;
					callResult.m_Func(result, false);
				}
			}
		}
	}

	public static class Packsize
	{
		/// <summary>
		/// True when the call handles marshal as the plain 64-bit values this process expects.
		/// </summary>
		public static bool Test()
		{
			return Marshal.SizeOf(typeof(SteamAPICall_t)) == sizeof(ulong);
		}
	}

	public static class SteamAPI
	{
		private static bool s_running;
		private static ulong s_lastCall;
		private static readonly Queue<Action> s_pending = new Queue<Action>();

		internal static bool Running
		{
			get { return s_running; }
		}

		/// <summary>
		/// Connects to the client; fails while the local user holds no licence for the app. On
		/// success the client hands over the user's stats (UserStatsReceived_t).
		/// </summary>
		public static bool Init()
		{
			if (SteamApps.LicensedAppId == 0)
			{
				return false;
			}
			s_running = true;
			UserStatsReceived_t received = new UserStatsReceived_t();
			received.m_nGameID = SteamUtils.GameID;
			received.m_eResult = EResult.k_EResultOK;
			Post(received);
			return true;
		}

		public static void Shutdown()
		{
			s_running = false;
			s_pending.Clear();
		}

		/// <summary>
		/// Fires the callbacks and call results posted before this call; those posted while they run
		/// wait for the next call.
		/// </summary>
		public static void RunCallbacks()
		{
			if (!s_running)
			{
				return;
			}
			for (int count = s_pending.Count; count > 0; count--)
			{
				s_pending.Dequeue()();
			}
		}

		internal static void Post<T>(T result)
		{
			s_pending.Enqueue(delegate { Callback<T>.Dispatch(result); });
		}

		internal static SteamAPICall_t NewCall()
		{
			return new SteamAPICall_t(++s_lastCall);
		}

		internal static SteamAPICall_t PostCallResult<T>(T result)
		{
			SteamAPICall_t call = NewCall();
			s_pending.Enqueue(delegate { CallResult<T>.Complete(call.m_SteamAPICall, result); });
			return call;
		}
	}

	public static class SteamClient
	{
		private static SteamAPIWarningMessageHook_t s_warningHook;

		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
		{
			s_warningHook = pFunction;
		}

		internal static void Warn(string text)
		{
			if (s_warningHook != null)
			{
				s_warningHook(1, new StringBuilder(text));
			}
		}
	}

	public static class SteamApps
	{
		/// <summary>
		/// Stand-in only: the app the local user holds a licence for. None (0) until a test's own
		/// call sets it, so SteamAPI.Init fails as for a user who has not bought the game.
		/// </summary>
		public static uint LicensedAppId;

		/// <summary>
		/// The language of this machine's user interface, as its lower-case English name.
		/// </summary>
		public static string GetCurrentGameLanguage()
		{
			CultureInfo culture = CultureInfo.InstalledUICulture;
			if (!culture.IsNeutralCulture && culture.Parent.Name.Length > 0)
			{
				culture = culture.Parent;
			}
			// The invariant (C/POSIX) locale is English.
			if (culture.Name.Length == 0)
			{
				return "english";
			}
			return culture.EnglishName.ToLowerInvariant();
		}

		/// <summary>
		/// The running app is installed where its program lies; other apps are not installed.
		/// Returns the length of the path given back, cut to cchFolderBufferSize.
		/// </summary>
		public static uint GetAppInstallDir(uint appID, out string pchFolder, uint cchFolderBufferSize)
		{
			pchFolder = string.Empty;
			if (!SteamAPI.Running || appID != LicensedAppId)
			{
				return 0;
			}
			string folder = AppContext.BaseDirectory.TrimEnd('/', '\\');
			if (folder.Length > cchFolderBufferSize)
			{
				folder = folder.Substring(0, (int)cchFolderBufferSize);
			}
			pchFolder = folder;
			return (uint)folder.Length;
		}
	}

	public static class SteamUtils
	{
		public static uint GetAppID()
		{
			return SteamApps.LicensedAppId;
		}

		internal static ulong GameID
		{
			get { return (ulong)new CGameID(GetAppID()); }
		}

		/// <summary>
		/// Copies an image the client holds; the local user has set no avatar, so the client holds
		/// none and every handle is unknown.
		/// </summary>
		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
		{
			SteamClient.Warn("GetImageRGBA: no image " + iImage);
			return false;
		}
	}

	public static class SteamUser
	{
		/// <summary>
		/// The local user's id, taken from the OS user name so it stays the same on every run.
		/// </summary>
		internal static readonly CSteamID LocalUser = new CSteamID(Fnv1a(Environment.UserName));

		public static CSteamID GetSteamID()
		{
			return LocalUser;
		}

		public static bool BLoggedOn()
		{
			return SteamAPI.Running;
		}

		private static ulong Fnv1a(string text)
		{
			ulong hash = 14695981039346656037UL;
			foreach (char c in text)
			{
				hash = (hash ^ c) * 1099511628211UL;
			}
			return hash;
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return Environment.UserName;
		}

		/// <summary>
		/// Only the local user is known to this client; any other id has no name.
		/// </summary>
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			if (steamIDFriend.m_SteamID == SteamUser.LocalUser.m_SteamID)
			{
				return GetPersonaName();
			}
			return string.Empty;
		}

		/// <summary>
		/// 0 is "no avatar": the local user has set none and other users are unknown.
		/// </summary>
		public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
		{
			return 0;
		}
	}

	public static class SteamUserStats
	{
		private static readonly Dictionary<string, int> s_stats = new Dictionary<string, int>();
		private static readonly Dictionary<string, bool> s_achievements = new Dictionary<string, bool>();
		private static readonly List<string> s_unlockedSinceStore = new List<string>();
		private static readonly List<string> s_boardNames = new List<string>();
		private static readonly List<Dictionary<ulong, int>> s_boardScores = new List<Dictionary<ulong, int>>();
		private static readonly List<LeaderboardEntry_t[]> s_downloads = new List<LeaderboardEntry_t[]>();

		private static bool Check(string call)
		{
			if (!SteamAPI.Running)
			{
				SteamClient.Warn(call + ": SteamAPI is not initialized");
			}
			return SteamAPI.Running;
		}

		public static bool SetStat(string pchName, int nData)
		{
			if (!Check("SetStat"))
			{
				return false;
			}
			s_stats[pchName] = nData;
			return true;
		}

		/// <summary>
		/// False, with 0, for a stat that was never set.
		/// </summary>
		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			return Check("GetStat") && s_stats.TryGetValue(pchName, out pData);
		}

		public static bool SetAchievement(string pchName)
		{
			if (!Check("SetAchievement"))
			{
				return false;
			}
			bool achieved;
			if (!s_achievements.TryGetValue(pchName, out achieved) || !achieved)
			{
				s_achievements[pchName] = true;
				s_unlockedSinceStore.Add(pchName);
			}
			return true;
		}

		/// <summary>
		/// Every achievement name is known; one never set reads as locked.
		/// </summary>
		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = false;
			if (!Check("GetAchievement"))
			{
				return false;
			}
			s_achievements.TryGetValue(pchName, out pbAchieved);
			return true;
		}

		/// <summary>
		/// No display text ("name", "desc", ...) is held for any achievement, so it is empty.
		/// </summary>
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			return string.Empty;
		}

		/// <summary>
		/// Stores what was set: posts UserStatsStored_t, then UserAchievementStored_t for each
		/// achievement unlocked since the last store.
		/// </summary>
		public static bool StoreStats()
		{
			if (!Check("StoreStats"))
			{
				return false;
			}
			UserStatsStored_t stored = new UserStatsStored_t();
			stored.m_nGameID = SteamUtils.GameID;
			stored.m_eResult = EResult.k_EResultOK;
			SteamAPI.Post(stored);
			foreach (string name in s_unlockedSinceStore)
			{
				UserAchievementStored_t unlocked = new UserAchievementStored_t();
				unlocked.m_nGameID = SteamUtils.GameID;
				unlocked.m_rgchAchievementName = name;
				SteamAPI.Post(unlocked);
			}
			s_unlockedSinceStore.Clear();
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			if (!Check("ResetAllStats"))
			{
				return false;
			}
			s_stats.Clear();
			if (bAchievementsToo)
			{
				s_achievements.Clear();
				s_unlockedSinceStore.Clear();
			}
			return true;
		}

		/// <summary>
		/// Posts a LeaderboardFindResult_t. No board is set up ahead here, so a board is made the
		/// first time its name is looked up.
		/// </summary>
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			if (!Check("FindLeaderboard"))
			{
				return new SteamAPICall_t();
			}
			int index = s_boardNames.IndexOf(pchLeaderboardName);
			if (index < 0)
			{
				s_boardNames.Add(pchLeaderboardName);
				s_boardScores.Add(new Dictionary<ulong, int>());
				index = s_boardNames.Count - 1;
			}
			LeaderboardFindResult_t result = new LeaderboardFindResult_t();
			result.m_hSteamLeaderboard = (ulong)index + 1;
			result.m_bLeaderboardFound = 1;
			return SteamAPI.PostCallResult(result);
		}

		private static Dictionary<ulong, int> Board(ulong hSteamLeaderboard)
		{
			if (hSteamLeaderboard == 0 || hSteamLeaderboard > (ulong)s_boardScores.Count)
			{
				return null;
			}
			return s_boardScores[(int)hSteamLeaderboard - 1];
		}

		/// <summary>
		/// Keeps the score as the local user's entry on the board.
		/// </summary>
		public static SteamAPICall_t UploadLeaderboardScore(ulong hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			Dictionary<ulong, int> board = Board(hSteamLeaderboard);
			if (!Check("UploadLeaderboardScore") || board == null)
			{
				return new SteamAPICall_t();
			}
			board[SteamUser.LocalUser.m_SteamID] = nScore;
			return SteamAPI.NewCall();
		}

		/// <summary>
		/// Ranks the board's entries by score, highest first, and posts a
		/// LeaderboardScoresDownloaded_t holding those ranked nRangeStart to nRangeEnd.
		/// </summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(ulong hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			Dictionary<ulong, int> board = Board(hSteamLeaderboard);
			if (!Check("DownloadLeaderboardEntries") || board == null)
			{
				return new SteamAPICall_t();
			}
			List<KeyValuePair<ulong, int>> ranked = new List<KeyValuePair<ulong, int>>(board);
			ranked.Sort(delegate(KeyValuePair<ulong, int> a, KeyValuePair<ulong, int> b) { return b.Value.CompareTo(a.Value); });
			List<LeaderboardEntry_t> entries = new List<LeaderboardEntry_t>();
			for (int rank = Math.Max(nRangeStart, 1); rank <= nRangeEnd && rank <= ranked.Count; rank++)
			{
				LeaderboardEntry_t entry = new LeaderboardEntry_t();
				entry.m_steamIDUser = new CSteamID(ranked[rank - 1].Key);
				entry.m_nGlobalRank = rank;
				entry.m_nScore = ranked[rank - 1].Value;
				entries.Add(entry);
			}
			s_downloads.Add(entries.ToArray());
			LeaderboardScoresDownloaded_t result = new LeaderboardScoresDownloaded_t();
			result.m_hSteamLeaderboardEntries = (ulong)s_downloads.Count;
			result.m_cEntryCount = entries.Count;
			return SteamAPI.PostCallResult(result);
		}

		public static bool GetDownloadedLeaderboardEntry(ulong hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = new LeaderboardEntry_t();
			if (hSteamLeaderboardEntries == 0 || hSteamLeaderboardEntries > (ulong)s_downloads.Count)
			{
				return false;
			}
			LeaderboardEntry_t[] entries = s_downloads[(int)hSteamLeaderboardEntries - 1];
			if (index < 0 || index >= entries.Length)
			{
				return false;
			}
			pLeaderboardEntry = entries[index];
			return true;
		}
	}
}
