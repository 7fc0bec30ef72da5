/*
 * Holds the phased-array flag that USPAColorExDriver reads and sets. MakeDriver builds the colour
 * pipeline around a USPAColorExDriver, which calls MakeDriver again after each PA toggle to copy
 * the rebuilt parts.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Colour probe with a built-in phased-array (PA) sector mode; subclasses swap their geometry
    /// in setIsPAEnabled.
    /// </summary>
    public class USPAColorExProbe : USColorExProbe
    {
        public bool isPAEnabled = false;

        protected USPAColorExProbe()
        {
        }

        public USPAColorExProbe(string ssid) : base(ssid)
        {
        }

        /// <summary>
        /// enablePA calls this before MakeDriver, so an override must change the geometry here for
        /// the new packager and line count to match.
        /// </summary>
        public virtual void setIsPAEnabled(bool isPAEnabled)
        {
            this.isPAEnabled = isPAEnabled;
        }

        public override bool buildInPAFunction()
        {
            return true;
        }

        /// <summary>
        /// Built like USColorExProbe's driver, but with the PA driver.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USPAColorExDriver thisDriver = new USPAColorExDriver();
            // Ti5G probes get an NT core with its own packager; other probes get no core here.
            if (IsTi5GProbe())
            {
                NTDriverWiFiCore driverWiFi = new NTDriverWiFiCore(thisDriver);
                driverWiFi.setPackager(new NTPackager());
                thisDriver.setDriverCore(driverWiFi);
            }
            thisDriver.theProbe = this;
            // Starts the B line at the middle line, e.g. 64 of 128.
            thisDriver.SetBMLine(imagingParameter.lineCount / 2);
            thisDriver.thePackager = MakePackager();
            thisDriver.theCompounder = MakeCompounder();
            thisDriver.theReverter = MakeReverter();
            thisDriver.theBCProcor = MakeBCProcor();
            thisDriver.setEnhanceMode(defaultImageEnhaneMode());
            return thisDriver;
        }
    }
}
