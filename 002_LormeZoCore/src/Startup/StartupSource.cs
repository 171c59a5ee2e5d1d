/*
 * Lists where a startup entry comes from: the registry, a startup folder, or a scheduled task.
 */
using LormeZo.Core.Removal;
using Microsoft.Win32;

namespace LormeZo.Core.Startup
{
    public enum StartupSource { Registry, StartupFolder, ScheduledTask }
}
