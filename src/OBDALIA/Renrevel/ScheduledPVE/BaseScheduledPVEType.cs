/*
 * Scheduled PVE kinds, with SEASON the only one, and match kinds, regular or special.
 */
namespace OBDALIA.Renrevel.ScheduledPVE
{
    public enum ScheduledPVEType
    {
        SEASON
    }

    public enum ScheduledPVEMatchType
    {
        REGULAR,
        SPECIAL
    }
}
