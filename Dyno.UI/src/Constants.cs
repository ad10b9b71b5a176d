/*
 * Holds the storage root, JSON file names and setting key strings shared across the UI, plus two
 * static fields for animation values set at runtime.
 */
namespace Dyno.UI;

public static class Constants
{
    public const string RootFolder = "C:\\Ixvelia\\NewDyno";
    public const string SettingsFileName = "settings.json";
    public const string DataStoreFileName = "datastore.json";
    public const string CalibrationsStoreFileName = "calibrations.json";
    public const string IndicatorMappingsFileName = "indicatorMappings.json";
    public const string ChartConfigurationFileName = "chartConfiguration.json";
    public const string HelpInfoFileName = "helpInfo.json";

    /// <summary>
    /// Setting keys, each equal to its own name. Dark and Light are values for the Theme key.
    /// </summary>
    public const string Theme = "Theme";
    public const string Dark = "Dark";
    public const string Light = "Light";
    public const string RealTimeView = "RealTimeView";
    public const string RealTimeView2 = "RealTimeView2";
    public const string EnableSecondWindow = "EnableSecondWindow";
    public const string EnableLivePlot = "EnableLivePlot";
    public const string ShowFps = "ShowFps";
    public const string EnableMultiThreadedUI = "EnableMultiThreadedUI";
    public const string EnableRemoteControlServer = "EnableRemoteControlServer";
    /// <summary>
    /// AnimationsDurationKey and EnableAnimationKey name the stored settings. The static fields
    /// below them are writable, unlike consts, so they hold the values in use.
    /// </summary>
    public const string AnimationsDurationKey = "AnimationsDuration";
    public static int AnimationsDuration;
    public const string EnableAnimationKey = "EnableAnimation";
    public static bool EnableAnimation;
    public const string ShowIndicatorsNumber = "ShowIndicatorsNumber";
}
