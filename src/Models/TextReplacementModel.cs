namespace SmartText.Models
{
    /// <summary>
    /// A shortcut that the global hotkey replaces by its phrase in the focused control.
    /// </summary>
    public class TextReplacementModel
    {
        public int Id { get; set; }
        public string Phrase { get; set; }
        public string Shortcut { get; set; }
        public string Hotkey { get; set; }
        public string ReplacementText { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
