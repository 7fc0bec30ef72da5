namespace ZalteTro.Enums
{
    public enum ProbeMode
    {
        /// <summary>
        /// Values start at 0 and follow declaration order, so reordering changes the stored
        /// numbers.
        /// </summary>
        MODE_B = 0,			// B-MODE
        MODE_BM,			// B-MODE + M-MODE
        MODE_COLOR,			// COLOR DOPPLER MODE + B-MODE
        MODE_PDI,			// PDI MODE + B-MODE
        MODE_PW,			// PW MODE + B-MODE
        MODE_CD,			// CW MODE + B-MODE
        MODE_BB,			// BROADBEAM + B-MODE
    }
}
