using System.Text;
using Staple;
using Steamworks;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour 
{
	private const uint SteamAppId = 0u;

	private static SteamManager s_instance;

    private static SteamManager Instance
    {
        get
        {
            // Adding the component runs its Awake at once, which sets s_instance, so a first read
            // of Initialized creates and initialises the manager.
            return s_instance ?? new GameObject("SteamManager").AddComponent<SteamManager>();
        }
    }

	private static bool s_EverInitialized;

	private bool m_bInitialized = false;

	public static bool Initialized
	{
		get
		{
			return Instance.m_bInitialized;
		}
	}

	private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
	private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
	{
		Debug.LogWarning(pchDebugText);
	}

	void Awake()
	{
		// Any later copy destroys itself, so SteamAPI.Init is attempted by one instance only.
		if (s_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;
        
        // Runs before RestartAppIfNecessary, since a steam_appid.txt beside the game lets it skip
        // the relaunch through Steam.
        DeleteSteamAppID();

		// Static, so it outlives a destroyed instance; it is only set after every check below has
		// passed.
		if (s_EverInitialized)
		{
			throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
		}

		DontDestroyOnLoad(gameObject);

		if (!Packsize.Test())
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test())
		{
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try
		{
		    if (SteamAPI.RestartAppIfNecessary(new AppId_t(SteamAppId)))
		    {
                Application.Quit();
                return;
		    }
		}
		catch (System.DllNotFoundException e)
		{
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

            Application.Quit();
			return;
		}
        
        m_bInitialized = SteamAPI.Init();
		if (!m_bInitialized)
		{
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

			Application.Quit();
			return;
        }

		if (!SteamApps.BIsSubscribedApp(new AppId_t(SteamAppId)))
		{
			Application.Quit();
			return;
		}

		s_EverInitialized = true;
	}

	// This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
	void OnEnable()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}

		if (!m_bInitialized)
		{
			return;
		}
	    
		// The delegate stays in a field so it is not collected while the native client still calls
		// it.
		if (m_SteamAPIWarningMessageHook == null)
		{
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	void OnDestroy()
	{
		// Only the registered instance shuts Steam down; a copy destroyed in Awake returns here.
		if (s_instance != this)
		{
			return;
		}

	    s_instance = null;

		if (!m_bInitialized)
		{
			return;
		}

		SteamAPI.Shutdown();
	}

	void Update()
	{
		if (!m_bInitialized)
		{
			return;
		}

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}

    private void DeleteSteamAppID()
    {
        if (Application.isEditor)
        {
            return;
        }
        
        if (System.IO.File.Exists("steam_appid.txt"))
        {
            try
            {
                System.IO.File.Delete("steam_appid.txt");
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }

            // Also reached when Delete threw, so a file that stays leads to Quit.
            if (System.IO.File.Exists("steam_appid.txt"))
            {
                Application.Quit();
            }
        }
    }
}
