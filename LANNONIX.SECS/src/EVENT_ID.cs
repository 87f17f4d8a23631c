/*
 * The kinds of event passed as lMsgID to _ICSWrapperEvents_CSEventEventHandler.
 */
namespace LANNONIX
{
    public enum EVENT_ID
    {
        QS_EVENT_RECV_MSG = 1,
        QS_EVENT_SEND_MSG = 2,
        QS_EVENT_CONNECTED = 3,
        QS_EVENT_DISCONNECTED = 4,
        QS_EVENT_REPLY_TIMEOUT = 5
    }
}
