/*
 * Builds the lists of resolutions and window modes offered in settings, and applies the one the
 * player picks. Choices pass through two Unity Atoms StringVariables. screenResolution holds a
 * JSON ScreenshotResolution and screenMode holds "Fullscreen" or "Windowed". Their Changed
 * handlers save the value to PlayerPrefs, change Screen, and raise OnResolutionChange for
 * resolutions. Initialization runs once and restores saved choices. Update polls the main window's
 * display every refreshInterval. A monitor switch or size change rebuilds the lists through
 * ResetData and raises OnMonitorChange. After a switch, the next left mouse-button release
 * re-applies the current resolution.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using UnityAtoms.BaseAtoms;
using VContainer;

namespace NORDEVEX
{
    public class ScreenSettingsManager : MonoBehaviour, IScreenSettingsManager, IInitialization
    {
        [Header("Screen Mode")]

    	[SerializeField] private StringVariable screenMode;

        [Header("Screen Resolution")]

    	[SerializeField] private StringVariable screenResolution;

    	public event System.Action OnResolutionChange;
    
    	public event System.Action OnMonitorChange;
    	
    	/// <summary>
    	/// Time between display checks in Update, counted down as described there.
    	/// </summary>
    	[SerializeField] private float refreshInterval = 1f;

        /// <summary>
        /// A landscape list with fewer entries than this is rebuilt with the filters relaxed.
        /// </summary>
        [SerializeField] private int minCountResolution = 10;
        
        private List<string> screenModeList = new List<string>();
        private List<ScreenshotResolution> filteredResolutions = new List<ScreenshotResolution>();
        /// <summary>
        /// True when the main window's display is taller than it is wide.
        /// </summary>
        private bool isPortrait;
        public bool IsPortrait { get => isPortrait; }

        public List<string> ScreenModeList => screenModeList;

        public List<ScreenshotResolution> FilteredResolutions => filteredResolutions;

        private bool _initialized = false;
        private ScreenshotResolution _currentResolution;
        public ScreenshotResolution CurrentResolution => _currentResolution;

        private ResolutionMode resolutionMode;

        public ResolutionMode ResolutionMode => resolutionMode;

        private Vector2 lastScreenSize;
        /// <summary>
        /// Set by ResetData so that the next resolution change is applied one frame later.
        /// </summary>
        private bool isDelay;

    	private void Awake()
        {
    		Initialization();
    	}

        private DisplayInfo _currentDisplayMain;

        public void Initialization()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

    		isPortrait = false;
            // Uses the display's size, not the window's size.
            lastScreenSize = new Vector2(Screen.mainWindowDisplayInfo.width, Screen.mainWindowDisplayInfo.height);
    		
            if (lastScreenSize.x < lastScreenSize.y)
    		{
    			isPortrait = true;
    		}

    		// Registered before setup, so the SetValue calls made during setup reach the handlers
    		// and are applied.
    		screenResolution.Changed.Register(OnScreenResolutionChanged);
    		screenMode.Changed.Register(OnScreenModeChange);

            ResolutionSetup(false);
            ScreenModeSetUp(false);
            // Re-applying the resolution on mouse release is armed only by a later monitor switch.
            isTargetResolution = false;

            // Snapshot that Update compares against to detect a monitor switch.
            _currentDisplayMain = Screen.mainWindowDisplayInfo;

        }
    	
        /// <summary>
        /// Selects a resolution in this order: the saved "ScreenRes" if it matches a filtered
        /// entry, then the current screen resolution if it is listed, then the list's last entry.
        /// With isReset set, only the list is rebuilt.
        /// </summary>
        private void ResolutionSetup(bool isReset = false)
        {
            filteredResolutions.Clear();
            FilterResolution();

            if(isReset)
            {
                return;
            }
            // check targetResolution
            if (PlayerPrefs.HasKey("ScreenRes"))
            {
                try
                {
                    var value = PlayerPrefs.GetString("ScreenRes");
                    var temp = JsonUtility.FromJson<ScreenshotResolution>(value);
                    // Entries are matched by their ToString text, not by reference.
                    var index = FilteredResolutions.FindIndex(x => x.ToString() == temp.ToString());
                    if (index != -1)
                    {
                        screenResolution.SetValue(value, true);
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Malformed saved JSON is only logged, and selection falls through to the
                    // defaults below.
                    Debug.Log(e);
                }
            }

            var resolution = Screen.currentResolution;
            var res = new ScreenshotResolution(resolution, isPortrait);
            var searchIndex = FilteredResolutions.FindIndex(x => x.ToString() == res.ToString());
            if (searchIndex != -1)
            {
                var jsonValue = JsonUtility.ToJson(res);
                screenResolution.SetValue(jsonValue, true);
                return;
            }

            // The list is sorted in descending order, so the last entry is the smallest size.
            res = FilteredResolutions[^1];
            var json = JsonUtility.ToJson(res);

            screenResolution.SetValue(json, true);


        }

        /// <summary>
        /// Keeps resolutions no larger than the display. Portrait keeps raw heights above 400 and
        /// not above the display's width; landscape keeps widths of 800 or more. For example, on a
        /// 1920x1080 landscape display, 1280x720 stays while 640x480 and 2560x1440 are dropped.
        /// </summary>
        private void FilterResolution()
        {
            var mainResolutions = Screen.resolutions;
            var info = new Vector2Int(Screen.mainWindowDisplayInfo.width, Screen.mainWindowDisplayInfo.height);
            var targetRes = new ScreenshotResolution(info.x, info.y, isPortrait);

            foreach (var resolution in mainResolutions)
            {

                var res = new ScreenshotResolution(resolution, isPortrait);
                // Both sides are built by ScreenshotResolution's constructor with the same
                // isPortrait flag, so they are compared in the same form.
                if (res.m_Width > targetRes.m_Width || res.m_Height > targetRes.m_Height)
                {
                    continue;
                }

                if (isPortrait)
                {

                    if (resolution.height <= 400 || resolution.height > info.x)
                    {
                        continue;
                    }

                    filteredResolutions.Add(res);
                }
                else
                {
                    if (resolution.width < 800)
                    {
                        continue;
                    }
                    filteredResolutions.Add(res);
                }
            }

            if (filteredResolutions.Count != 0)
            {
    			// Removes the earlier of two neighbours when the next entry is not at least 10
    			// larger in width or in height. The differences are signed, so a smaller next
    			// entry also counts. For example, 1920x1080@60 followed by 1920x1080@144 keeps
    			// only the later one. i-- re-checks the new neighbour at the same position.
    			for (var i = 0; i < filteredResolutions.Count - 1; i++)
    			{
    				if (filteredResolutions[i + 1].m_Width - filteredResolutions[i].m_Width < 10 &&
    				    filteredResolutions[i + 1].m_Height - filteredResolutions[i].m_Height < 10)
    				{
    					filteredResolutions.RemoveAt(i);
    					i--;
    				}
    			}

            }

            // Landscape only: rebuilds from all resolutions within display size, with no width
            // floor and no near-duplicate removal.
            if (filteredResolutions.Count < minCountResolution && !isPortrait)
            {
                filteredResolutions.Clear();
    			foreach (var resolution in mainResolutions)
    			{

    				var res = new ScreenshotResolution(resolution, isPortrait);
    				if (res.m_Width > targetRes.m_Width || res.m_Height > targetRes.m_Height)
    				{
    					continue;
    				}
    				filteredResolutions.Add(res);
    			}
            }
    				
    		if (filteredResolutions.Count == 0)
    		{
    			// Falls back to the first reported resolution, so the list is not left empty as
    			// long as Screen.resolutions has an entry.
    			filteredResolutions.Add(new ScreenshotResolution(mainResolutions[0],isPortrait));
    		}

            var comparer = new DinoComparer();
            filteredResolutions.Sort(comparer);
        }
    	
    	/// <summary>
    	/// The order here sets the order of screenModeList, and its first entry becomes the default
    	/// mode.
    	/// </summary>
    	private readonly List<FullScreenMode> modes = new List<FullScreenMode>()
    	{
    		FullScreenMode.ExclusiveFullScreen,
    		FullScreenMode.Windowed
    	};
    	
        /// <summary>
        /// Rebuilds the mode labels, restores a saved "ScreenMode" if it matches a label, and
        /// otherwise saves and assigns the first label. With isReset set, only the labels are
        /// rebuilt.
        /// </summary>
        private void ScreenModeSetUp(bool isReset = false)
        {
    		screenModeList.Clear();
            foreach (var mode in modes)
            {

    			switch (mode)
    			{
    				case FullScreenMode.ExclusiveFullScreen:
    					{
    						screenModeList.Add("Fullscreen");
    						break;
    					}
    				case FullScreenMode.Windowed:
    					{
    						screenModeList.Add("Windowed");
    						break;
    					}
    			}
            }

            if (isReset)
            {
                return;
            }

            if (PlayerPrefs.HasKey("ScreenMode"))
            {
                var value = PlayerPrefs.GetString("ScreenMode");
                for (var i = 0; i < screenModeList.Count; i++)
                {
                    if (value == screenModeList[i])
                    {
                        screenMode.SetValue(value, true);
                        return;
                    }
                }
            }

            var defaultString = "Fullscreen";
            if (screenModeList != null && screenModeList.Count > 0)
            {
                defaultString = screenModeList[0];

            }

            PlayerPrefs.SetString("ScreenMode", defaultString);
            screenMode.Value = defaultString;


        }

        #region Main Menu

        /// <summary>
        /// Strings other than the two labels are ignored.
        /// </summary>
        private void OnScreenModeChange(string mode)
        {
    		switch (mode)
    		{
    			case "Fullscreen":
    			{
    				SetFullScreen();
    				break;
    			}
    			case "Windowed":
    			{
    				SetWindowed();
    				break;
    			}
    		}

        }

        /// <summary>
        /// Parses the JSON. If parsing throws, it falls back to the current screen resolution and
        /// saves that instead. The result becomes CurrentResolution and its ResolutionMode, and is
        /// applied now or one frame later.
        /// </summary>
        private void OnScreenResolutionChanged(string res)
        {
            ScreenshotResolution resolution;
            try
            {
                resolution = JsonUtility.FromJson<ScreenshotResolution>(res);
                PlayerPrefs.SetString("ScreenRes", res);
            }
            catch
            {
                var resolutionScreen = Screen.currentResolution;
                resolution = new ScreenshotResolution(resolutionScreen,isPortrait);
                var currentRes = JsonUtility.ToJson(resolution);
                PlayerPrefs.SetString("ScreenRes",currentRes);
            }

            _currentResolution = resolution;
            resolutionMode = ResolutionUtility.GetResolutionMode(_currentResolution);
            // isDelay is used up by the first change after ResetData, and the coroutine then waits
            // one frame.
            if (isDelay)
            {
                isDelay = false;
                StartCoroutine(DelaySetResolution(_currentResolution));
                return;
            }
            // Passes the Screen.fullScreen bool, whereas the delayed path passes
            // Screen.fullScreenMode.
            Screen.SetResolution(resolution.m_Width, resolution.m_Height, Screen.fullScreen, resolution.m_refreshRate);
            OnResolutionChange?.Invoke();

        }

        private IEnumerator DelaySetResolution(ScreenshotResolution resolution)
        {
            yield return null;
            Screen.SetResolution(resolution.m_Width, resolution.m_Height,Screen.fullScreenMode, resolution.m_refreshRate);
            OnResolutionChange?.Invoke();
        }

        private void SetFullScreen()
        {
            Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
            PlayerPrefs.SetString("ScreenMode", "Fullscreen");
        }

        private void SetWindowed()
        {
            Screen.fullScreenMode = FullScreenMode.Windowed;
            PlayerPrefs.SetString("ScreenMode", "Windowed");
        }
    	
        #endregion

        /// <summary>
        /// Unregisters from the shared Atoms variables so their Changed events stop reaching this
        /// destroyed component.
        /// </summary>
        private void OnDestroy()
        {
    		screenMode.Changed.Unregister(OnScreenModeChange);
    		screenResolution.Changed.Unregister(OnScreenResolutionChanged);

        }

        /// <summary>
        /// Orders by width and then height, both largest first, so 1920x1080 comes before 1280x720.
        /// Equal sizes compare as 0 and keep no guaranteed order. A null on either side gives -1.
        /// </summary>
        public class DinoComparer : IComparer<ScreenshotResolution>
        {
            public int Compare(ScreenshotResolution x, ScreenshotResolution y)
            {
                if (x != null && y != null)
                {
                    int w = y.m_Width.CompareTo(x.m_Width);
                    if (w != 0) return w;
                    if (w == 0)
                    {
                        int h = y.m_Height.CompareTo(x.m_Height);
                        if (h != 0) return h;
                    }

                    return 0;
                }

                return -1;
            }
        }

        private float _refreshTimer = 0f;
        
        private void Update()
        {
            // A display switch rebuilds the lists, arms the mouse-release re-apply and skips the
            // size check in that round. Otherwise, a change in display size alone rebuilds the
            // lists.
            if (_refreshTimer <= 0)
			{
                _refreshTimer = refreshInterval;
                var info = Screen.mainWindowDisplayInfo;
                if (!_currentDisplayMain.Equals(info))
                {
                    
                    _currentDisplayMain = info;
                    ResetData();
                    isTargetResolution = true;
                    
                    return;
        		}

                var monitorCurrentSize = new Vector2(info.width, info.height);
            if (lastScreenSize != monitorCurrentSize)
    			{
                    lastScreenSize = monitorCurrentSize;
                    ResetData();
    			}
             } 
     		 else
     		 {
                 // Counts down by Time.fixedDeltaTime on each Update call. With refreshInterval 1
                 // and a 0.02 fixed step, a check runs about every 51 frames.
                 _refreshTimer -= Time.fixedDeltaTime;
     		 }

            // Only armed after a monitor switch; the resolution is then re-applied on the next
            // left-button release.
            if (!isTargetResolution)
            {
                return;
            }
            
            if (Input.GetMouseButtonUp(0))
            {
                TryTargetResolution();
            }

        }

        private bool isTargetResolution;
        /// <summary>
        /// Disarms when the current resolution is not in the list. It stays armed without acting
        /// when the window already has that size. Otherwise it applies the resolution, notifies
        /// listeners and disarms.
        /// </summary>
        private void TryTargetResolution()
        {
            var index = FilteredResolutions.FindIndex(x => x.ToString() == CurrentResolution.ToString());
            if (index == -1)
            {
                isTargetResolution = false; 
                return;
            }

            if (Screen.width == CurrentResolution.m_Width && Screen.height == CurrentResolution.m_Height)
            {
                return;
            }

            Screen.SetResolution(CurrentResolution.m_Width, CurrentResolution.m_Height, Screen.fullScreenMode, CurrentResolution.m_refreshRate);
            OnResolutionChange?.Invoke();
            isTargetResolution = false;

        }

        /// <summary>
        /// Recomputes orientation from lastScreenSize and sets isDelay so that the resulting change
        /// is applied next frame. It re-selects a resolution against the new list and rebuilds only
        /// the mode labels, leaving the current mode unchanged.
        /// </summary>
        private void ResetData()
        {
            isPortrait = false;
            if (lastScreenSize.x < lastScreenSize.y)
            {
                isPortrait = true;
            }
            isDelay = true;
            ResolutionSetup(false);
            ScreenModeSetUp(true);

            OnMonitorChange?.Invoke();

        }
    }
}
