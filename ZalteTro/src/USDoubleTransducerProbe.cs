namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Probe with two heads in one body; the subclass loads the selected head's parameters.
    /// </summary>
    public class USDoubleTransducerProbe : USEnhanceProbe
    {
        protected int transducerSelection = TRANSDUCER_SELECTION_A;

        protected USDoubleTransducerProbe()
        {
        }

        public USDoubleTransducerProbe(string ssid) : base(ssid)
        {
        }

        public virtual void SetTransducerSelection(int transducerSelection)
        {
            this.transducerSelection = transducerSelection;
        }
    }
}
