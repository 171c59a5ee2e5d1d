/*
 * Five triggers: three calendar periods, at sign-in, and when idle.
 */
namespace LormeZo.Core.Scheduling;

public enum ScheduleTrigger
{
    Daily = 0,
    Weekly = 1,
    Monthly = 2,
    AtSignIn = 3,
    WhenIdle = 4,
}
