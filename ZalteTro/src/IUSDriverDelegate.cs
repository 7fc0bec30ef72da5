/*
 * Callbacks through which a driver reports probe connection, live state, captured images, probe
 * refreshes, menu changes and key-value miscellaneous commands.
 */
using System.Collections.Generic;

namespace ZalteTro.ZalteTro
{
    interface IUSDriverDelegate
    {
        void OnProbeConnection(bool isConn);

        void OnUSLive(bool live);

        void OnUSImage(USRawImage rawImg);

        void OnRefreshProbe(int probeindex);

        void OnUSMenuChanged(int menu);

        void OnUSMiscs(Dictionary<string, string> saveCommand);
    }

}
