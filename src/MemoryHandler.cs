using System;

/// <summary>
/// Reports the memory left for the app.
/// </summary>
public class MemoryHandler
{
    /// <summary>
    /// The memory the runtime may use (the device's, or the container's limit) less what this process holds, in megabytes.
    /// </summary>
    public long AvailableRamMegaBytes()
    {
        return (GC.GetGCMemoryInfo().TotalAvailableMemoryBytes - Environment.WorkingSet) / (1024 * 1024);
    }
}
