/*
 * HSMS connection role, either passive or active, with NOT_CONNECT as a third state.
 */
namespace LANNONIX
{
    public enum HSMS_COMM_MODE
    {
        HSMS_PASSIVE_MODE = 0,
        HSMS_ACTIVE_MODE = 1,
        NOT_CONNECT = 2
    }
}
