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

        // The names the scanning UI uses for the same modes.
        PM_B = MODE_B,
        PM_MMODE = MODE_BM,
        PM_COLOR = MODE_COLOR,
        PM_PDI = MODE_PDI,
        PM_PW = MODE_PW,
        PM_PWEX = MODE_PW,
        Enhance = MODE_B,
        Color = MODE_COLOR,
        COLOR = MODE_COLOR,
        POWER = MODE_PDI,
        PW = MODE_PW,
    }
}
