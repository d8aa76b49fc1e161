/*
 * Declares read-only screen state (orientation, mode names, filtered and current resolutions,
 * resolution mode) and two change events; neither event carries arguments, so subscribers must
 * re-read the properties.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    public interface IScreenSettingsManager 
    {
        bool IsPortrait { get; }
        List<string> ScreenModeList { get; }
        List<ScreenshotResolution> FilteredResolutions { get; }
        ScreenshotResolution CurrentResolution { get; }
        event Action OnResolutionChange;
        event Action OnMonitorChange;
        ResolutionMode ResolutionMode { get; }
    }
}
