using AOT;
using Solbevio.Utilities;
using Steamworks;
using System;
using System.Text;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	protected static bool s_EverInitialized;

	protected static SteamManager s_instance;
	/// <summary>
	/// Reading Instance when none exists creates one. AddComponent runs Awake immediately, so even
	/// reading Initialized can start the Steam API.
	/// </summary>
	protected static SteamManager Instance {
		get {
			if (s_instance == null) {
				return new GameObject("SteamManager").AddComponent<SteamManager>();
			} else {
				return s_instance;
			}
		}
	}

	protected bool m_bInitialized = false;
	public static bool Initialized {
		get {
			return Instance.m_bInitialized;
		}
	}

    public static Action<bool> OnSteamOverlay;
    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated = null;


	protected SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook = 
		null;

	/// <summary>
	/// Lets AOT builds call this static method back from native code.
	/// </summary>
	[AOT.MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
	protected static void SteamAPIDebugTextHook(int nSeverity, 
		StringBuilder pchDebugText) 
	{
		Debug.LogWarning(pchDebugText);
	}

    /// <summary>
    /// Resets the statics when entering play mode without a domain reload. Otherwise the
    /// double-init guard below would throw.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void InitOnPlayMode() 
	{
		s_EverInitialized = false;
		s_instance = null;
	}

	protected virtual void Awake() 
	{
		// Only one instance of SteamManager at a time!
		if (s_instance != null) {
			// A duplicate destroys itself. Its OnDestroy sees it is not s_instance, so it does not
			// shut the API down.
			Destroy(gameObject);
			return;
		}
		s_instance = this;

		if (s_EverInitialized) {
			// This is almost always an error.
			// The most common case where this happens is when SteamManager gets destroyed because of Application.Quit(),
			// and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
			// You should never call Steamworks functions in OnDestroy, always prefer OnDisable if possible.
			throw new Exception("Tried to Initialize the SteamAPI twice in one session!");
		}

		// We want our SteamManager Instance to persist across scenes.
		DontDestroyOnLoad(gameObject);

		if (!Packsize.Test())
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test()) {
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try {
			// When this returns true, Steam relaunches the game through the client and this
			// process must quit.
			if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid)) {
				Application.Quit();
				return;
			}
		}
		catch (DllNotFoundException e) { // We catch this exception here, as it will be the first occurrence of it.
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

			Application.Quit();
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
		m_bInitialized = SteamAPI.Init();
		// On failure s_EverInitialized stays false. Update does nothing, and the achievement
		// helpers return false or 0.
		if (!m_bInitialized) {
			Debug.LogWarning("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

			return;
		}

		s_EverInitialized = true;
	}

	// This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
	protected virtual void OnEnable()
	{
		// Static fields are reset after an assembly reload, so the surviving component registers
		// itself again here.
		if (s_instance == null)
		{
			s_instance = this;
		}

		if (!m_bInitialized)
			return;

		// The delegate is kept in a field so it stays alive while native code holds it. Both
		// registrations happen only once per component.
		if (m_SteamAPIWarningMessageHook == null)
		{
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);

            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(SteamOverlay);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	protected virtual void OnDestroy() 
	{
		// Only the registered instance owns shutdown.
		if (s_instance != this)
			return;

		s_instance = null;

		if (!m_bInitialized)
			return;

        // Drops subscribers, which may belong to destroyed objects, before the API goes away.
        OnSteamOverlay = null;

        SteamAPI.Shutdown();
	}

	protected virtual void Update() 
	{
		// Steam callbacks, including the overlay one, are only dispatched from here, once per
		// frame.
		if (!m_bInitialized)
			return;

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();

    }

    public void SteamOverlay(GameOverlayActivated_t p_state)
    {
        // A nonzero m_bActive means the overlay opened; zero means it closed.
        if (p_state.m_bActive != 0)
        {
			OnSteamOverlay?.Invoke(true);
        }
        else
        {
            OnSteamOverlay?.Invoke(false);
        }
    }

    #region Achievement
    public static void CompleteAchievement(string p_id)
	{
		if (!Initialized)
			return;
        // StoreStats uploads the change. Each call sends immediately.
        SteamUserStats.SetAchievement(p_id);
		SteamUserStats.StoreStats();
    }

	public static void UpdateAchievementStat(string p_id, int p_value)
	{
		if (!Initialized)
			return;
        SteamUserStats.SetStat(p_id, p_value);
        SteamUserStats.StoreStats();
    }

	public static bool IsAchievementCompleted(string p_id)
	{
        if (!Initialized)
            return false;
		SteamUserStats.GetAchievement(p_id, out bool val);
        return val;
    }

	public static int GetAchievementStat(string p_id)
	{
        if (!Initialized)
            return 0;
		SteamUserStats.GetStat(p_id, out int val);
        return val;
    }
    #endregion

    /// <summary>
    /// Unlike the helpers above, this does not check Initialized. Read it only after Steam has
    /// initialized.
    /// </summary>
    public static ulong GetUserID
	{
		get
		{
			var l_user = SteamUser.GetSteamID();
			return l_user.m_SteamID;
        }
	}
}
