namespace TallaLio
{
    /// <summary>
    /// One entry of an activation event log: its type ("error", "info"), its source and its
    /// message.
    /// </summary>
    public class Event
    {
        public string Type { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
    }
}
