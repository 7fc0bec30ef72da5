/*
 * Callbacks that report a driver core's connection, raw data and state, and that supply control
 * bytes for each tick.
 */
namespace ZalteTro.ZalteTro
{
    interface IUSDriverCoreDelegate
    {

        void OnCoreConnection(bool isConn);

        // 들어오는 원시 데이타
        void OnCoreData(byte[] data);

        void OnCoreState(byte[] stat);
		byte[] OnCoreControl(int tick);
    }
}
