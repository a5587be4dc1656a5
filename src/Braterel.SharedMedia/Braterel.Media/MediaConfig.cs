/*
 * Options for requesting audio and video, with every size defaulting to -1, and the states a media
 * configuration reports.
 */
namespace Braterel.Media
{
    public class MediaConfig
    {
        public bool Audio { get; set; }
        public bool Video { get; set; }
        public string VideoDeviceName { get; set; }
        public int IdealWidth { get; set; } = -1;
        public int IdealHeight { get; set; } = -1;
        public int MinWidth { get; set; } = -1;
        public int MinHeight { get; set; } = -1;
        public int MaxWidth { get; set; } = -1;
        public int MaxHeight { get; set; } = -1;
    }

    /// <summary>
    /// The test expects Failed, with error text, for an unknown device, and None again after
    /// ResetConfiguration.
    /// </summary>
    public enum MediaConfigurationState
    {
        None, InProgress, Successful, Failed
    }
}
