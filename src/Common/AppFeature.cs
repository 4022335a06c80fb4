namespace SmartText.Common
{
    /// <summary>
    /// A feature listed in the about box's package detail.
    /// </summary>
    public class AppFeature
    {
    }
}
