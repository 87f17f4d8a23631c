/*
 * Chooses whether communication runs in HSMS mode or SECS mode.
 */
namespace LANNONIX
{
    public enum COMMMODE
    {
        HSMS_MODE = 0,
        SECS_MODE = 1
    }
}
