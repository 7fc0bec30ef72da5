/*
 * Sets up a probe without color parameters: it derives from USKeyProbe, and its constructor fills
 * only imagingParameter and enhanceParameter before registering six exam presets. Each four-slot
 * table is written one slot at a time. The focus tables use three columns for normal imaging and
 * two for harmonic imaging. The constructor ends with MakeExaminationSettings and makes no
 * loadDefaultParams call of its own.
 */
using ZalteTro.ZalteTro;

//腹部
namespace ZalteTro.ZalteTro
{
    public class USProbeKC1 : USKeyProbe
    {
        /// <summary>
        /// Protected and parameterless, so only derived classes can call it; it passes no ssid and
        /// sets none of the parameters below.
        /// </summary>
        protected USProbeKC1() { }
        public USProbeKC1(string ssid) : base(ssid)
        {
            MakeProbeSN("KCA");
            imagingParameter.deadRegion = 60;
            imagingParameter.sectorAngle = 1.0471976f;
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Depths 90, 120, 160, 200 pair by index with abstractRate 11, 16, 20, 25.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 120;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 200;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(0);
            imagingParameter.originSampleRate = 50000000;
            imagingParameter.abstractRate[0] = 11;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 20;
            imagingParameter.abstractRate[3] = 25;

            // With focusCount 3, columns 0 to 2 of every focusPos row are filled, and all four
            // rows hold the same 20, 40, 70.
            enhanceParameter.focusCount = 3;

            enhanceParameter.focusPos[0, 0] = 20;
            enhanceParameter.focusPos[0, 1] = 40;
            enhanceParameter.focusPos[0, 2] = 70;

            enhanceParameter.focusPos[1, 0] = 20;
            enhanceParameter.focusPos[1, 1] = 40;
            enhanceParameter.focusPos[1, 2] = 70;

            enhanceParameter.focusPos[2, 0] = 20;
            enhanceParameter.focusPos[2, 1] = 40;
            enhanceParameter.focusPos[2, 2] = 70;


            enhanceParameter.focusPos[3, 0] = 20;
            enhanceParameter.focusPos[3, 1] = 40;
            enhanceParameter.focusPos[3, 2] = 70;

            // Two harmonic focus columns, 30 and 70, identical in all four rows.
            enhanceParameter.harmonicFocusCount = 2;

            enhanceParameter.harmonicFocusPos[0, 0] = 30;
            enhanceParameter.harmonicFocusPos[0, 1] = 70;

            enhanceParameter.harmonicFocusPos[1, 0] = 30;
            enhanceParameter.harmonicFocusPos[1, 1] = 70;

            enhanceParameter.harmonicFocusPos[2, 0] = 30;
            enhanceParameter.harmonicFocusPos[2, 1] = 70;

            enhanceParameter.harmonicFocusPos[3, 0] = 30;
            enhanceParameter.harmonicFocusPos[3, 1] = 70;

            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5.0f;

            // Six presets, all with gain 80, dr 80 and enhLevel 2; harmonic is on only for cardiac
            // and urology, and only abdomen uses focuspos 3.
            string exam = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            this.MakeExaminationSettings(exam);    
        }
    }
}
