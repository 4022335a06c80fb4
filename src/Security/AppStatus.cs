namespace SmartText.Security
{
    /// <summary>
    /// The licence server's app_status values, compared by name.
    /// </summary>
    public enum AppStatus
    {
        REQUIRED_INIT,
        REQUIRED_WAITING,
        NOT_REQUIRED,
        REGISTERED
    }
}
