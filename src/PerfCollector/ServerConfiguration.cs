namespace TelteFen.Tools.PerfCollector
{
    /// <summary>
    /// The server/session JSON that comes with each captured record: {"SQLServerName": "..."}.
    /// </summary>
    public class ServerConfiguration
    {
        public string? SQLServerName { get; set; }
    }
}
