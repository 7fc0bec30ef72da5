/*
 * Base NT core that holds the delegate receiving connection, data, state and control callbacks.
 * Its resume, suspend and connection checks do nothing here, so a subclass such as
 * NTDriverWiFiCore overrides them to drive a real link.
 */
using System;

namespace ZalteTro.ZalteTro
{
    internal class NTDriverCore : USDriverCore 
    {
        public interface INTDriverCoreDelegate
        {
            void onNTCoreConnection(Boolean isConn);
            void onNTCoreData(byte[] data);
            void onNTCoreState(byte[] stat);
            byte[] onNTCoreControl(int tick);
        }

        protected INTDriverCoreDelegate theDelegate;

        public NTDriverCore(USDriver driver) : base(driver)
        {
            // USDriver implements INTDriverCoreDelegate; initWithDelegate can replace it
            // afterwards.
            theDelegate = driver;
        }
        public override string coreType() { return "NT"; }
        public override void ResumeCore() { }
        public override void SuspendCore() { }
        public override bool IsConnected () { return false; }
        /// <summary>
        /// Returns this so the call can be chained after the constructor.
        /// </summary>
        public NTDriverCore initWithDelegate(INTDriverCoreDelegate myDelegate)
        {
            theDelegate = myDelegate;
            return this;
        }

    }
}
