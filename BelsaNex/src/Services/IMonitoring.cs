namespace BelsaNex.Services
{
    /// <summary>
    /// Marks a monitor of a node's test state (TechNodeMonitor); nothing is called through it.
    /// </summary>
    public interface IMonitoring
    {
    }
}
