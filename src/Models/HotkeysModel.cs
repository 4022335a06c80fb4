namespace SmartText.Models
{
    /// <summary>
    /// The one global hotkey that runs the text replacements.
    /// </summary>
    public class HotkeysModel
    {
        public int Id { get; set; }
        public string Hotkey { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
