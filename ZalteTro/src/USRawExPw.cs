namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Doppler data of the current colour generation, with its pulse rate, the rate of the
    /// spectrum lines and the transmit frequency.
    /// </summary>
    public class USRawExPw : USRawPw
    {
        public int PRF;
        public int wavePRF;
        public float f0;
    }
}
