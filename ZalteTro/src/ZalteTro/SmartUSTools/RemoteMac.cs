/*
 * Calls two Windows network functions through P/Invoke to look up a remote IPv4 host's hardware
 * address by ARP, returned packed in a long.
 */
using System.Runtime.InteropServices;
using System;

namespace ZalteTro.SmartUSTools
{
    public class RemoteMac
    {
        [DllImport("Iphlpapi.dll")]
        private static extern int SendARP(Int32 dest, int host, ref Int64 mac, ref Int32 length);

        [DllImport("Ws2_32.dll")]

        private static extern Int32 inet_addr(string ip);

        public static long GetRemoteMAC(string localIP, string remoteIP)
        {
            Int32 ldest = inet_addr(remoteIP); //目的ip
            try
            {
                Int64 macinfo = new Int64();
                // SendARP is given the buffer length in len, and 6 matches a six-byte hardware
                // address written into macinfo's eight-byte storage.
                int len = 6;
                SendARP(ldest, 0, ref macinfo, ref len);
                return macinfo;
            }
            catch (System.Exception err)
            {
                System.Console.WriteLine("Error:{0}", err.Message);
            }
            return 0;
        }
        public static long GetRemoteMAC(string remoteIP)
        {
            Int32 ldest = inet_addr(remoteIP); //目的ip
            try
            {
                Int64 macinfo = new Int64();
                int len = 6;
                SendARP(ldest, 0, ref macinfo, ref len);

                return macinfo;
            }
            catch (System.Exception err)
            {
                System.Console.WriteLine("Error:{0}", err.Message);
            }
            return 0;
        }
    }
}
