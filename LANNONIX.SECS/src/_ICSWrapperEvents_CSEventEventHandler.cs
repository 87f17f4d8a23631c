/*
 * Callback for wrapper events; lMsgID holds the EVENT_ID, alongside raw data, header and event
 * text.
 */
namespace LANNONIX
{
    public delegate void _ICSWrapperEvents_CSEventEventHandler(int lID, EVENT_ID lMsgID, int S, int F, int W_Bit, int ulSystemBytes, object RawData, object Head, string pEventText);
}
