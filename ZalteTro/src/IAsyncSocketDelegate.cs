/*
 * Callbacks for an AsyncSocket's connect, disconnect and data-read events, each receiving the
 * socket.
 */
namespace ZalteTro.ZalteTro
{
    interface IAsyncSocketDelegate
    {
        void OnSocketConnected(AsyncSocket sock);
        void OnSocketDisconnected(AsyncSocket sock);

        void OnSocketDidReadData(AsyncSocket sock, byte[] data, int length);
    }
}
