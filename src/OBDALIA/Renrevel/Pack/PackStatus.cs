/*
 * Pack states; UNOPENED is the default value, zero.
 */
namespace OBDALIA.Renrevel.Pack
{
    public enum PackStatus
    {
        UNOPENED,
        OPENED
    }
}
