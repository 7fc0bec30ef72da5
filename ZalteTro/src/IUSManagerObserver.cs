using System.Collections.Generic;

namespace ZalteTro.ZalteTro
{
    public delegate void SaveDriverParmetersDelegate(string key, string value);
    public interface IUSManagerObserver
    {
        void OnProbeFound(USProbe probe);

        /// <summary>
        /// Reports a connect (true) or disconnect (false) of the probe.
        /// </summary>
        void OnProbeConnection(bool conn);

        void OnProbeLive(bool live);

        void OnProbeMenu(int menuIndex);

        void OnImageCaptured(USRawImage rawImage);

        //First refresh Probe List, Second Active ProbeIndex changed
        //probeindex == -1 Refresh ProbeList; probeindex > 0 Active ProbeIndex
        void OnRefreshProbe(int probeindex);

        /// <summary>
        /// Carries keyed string commands; the key and value meanings are set by the sender.
        /// </summary>
        void OnMiscs(Dictionary<string, string> commands);

    }

}
