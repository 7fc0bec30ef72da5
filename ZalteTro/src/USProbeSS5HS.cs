/*
 * Configures a convex probe with two full parameter profiles, normal and PA, written into the
 * shared imagingParameter, enhanceParameter and colorParameter objects. The constructor writes the
 * normal profile, registers the exam presets and then loads defaults. setIsPAEnabled sets the base
 * flag, overwrites all three parameter sets with one profile and reloads defaults.
 * getImagingParameterWithZoom, MakeBCProcor, MakeCompounder and defaultImageEnhaneMode read the
 * flag each time they are called. A compounder or BC processor made before a switch therefore
 * keeps the settings of the mode that was active when it was built.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Convex probe with a built-in PA mode. setIsPAEnabled swaps the whole parameter set between
    /// two profiles, and several factory methods branch on the same flag.
    /// </summary>
    public class USProbeSS5HS : USPAColorExProbe
    {
        /// <summary>
        /// Sets no serial prefix and no parameters, so an instance built this way has only what the
        /// base parameterless constructor provides.
        /// </summary>
        protected USProbeSS5HS() { }
        /// <summary>
        /// Runs in a fixed order: the base constructor, the serial prefix, all parameter writes,
        /// the exam presets, then loadDefaultParams. The values written here are the normal profile
        /// whatever the PA flag holds.
        /// </summary>
        public USProbeSS5HS(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");

            imagingParameter.deadRegion = 60;
            imagingParameter.sectorAngle = (float)(60.0 * Math.PI / 180.0);
            imagingParameter.isLinear = false;
            // Uses 128 lines against 160 in USProbeSS5H, while the sample count and depth table
            // are the same. bcMaxLineCount 64 below is half of this.
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Depth levels 90, 160, 220 and 305 pair by index with abstractRate 9, 16, 22 and 31.
            // This is the same normal-mode table as USProbeSS5H.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;
            // The gray map comes from the shared GrayMapTable instance with argument 4. Both
            // profiles of setIsPAEnabled request the same table.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40000000.0f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 40.0f;
            enhanceParameter.focusPos[1, 0] = 60.0f;
            enhanceParameter.focusPos[2, 0] = 80.0f;
            enhanceParameter.focusPos[3, 0] = 100.0f;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 60.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 80.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 100.0f;
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            // The steer order is 0, -7, +7, the reverse of USProbeSS5H.
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;
            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5.0f;

            colorParameter.version = 1;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // Must come after sampleCount is set at 203, since it is computed from it.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            // Normal-mode colour PRFs run 1250 to 2500 here, matching bdPRF, where USProbeSS5H
            // uses 1000 to 2000.
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 1600;
            colorParameter.bcPRF[2] = 2000;
            colorParameter.bcPRF[3] = 2500;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;
            // Only one colour steer angle is used, straight ahead.
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 40;
            colorParameter.bdFocusPos[1] = 60;
            colorParameter.bdFocusPos[2] = 80;
            colorParameter.bdFocusPos[3] = 100;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 1600;
            colorParameter.bdPRF[2] = 2000;
            colorParameter.bdPRF[3] = 2500;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 2.5f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            // Three Doppler volume steps, each roughly half the one before: 255, 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // Unlike USProbeSS5H, 'harmonic' is 0 or 1 here and each exam also sets 'PRF' and
            // 'WF'. The cardiac preset alone uses PRF 3 and WF 10.
            string settings = "{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3,'PRF':0,'WF':3},'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'obstetric':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2,'PRF':3,'WF':10},'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3}}";
            // Of the six presets, only abdomen uses focuspos 3; the others use 2.
            MakeExaminationSettings(settings);
            // Dispatches to this class's override below, which sets the Doppler dynamic range to
            // 40 and compounding off after the base defaults.
            loadDefaultParams();
        }
        /// <summary>
        /// A new probe gets the normal-mode parameters from its constructor; copying the PA flag
        /// afterwards switches it to the PA profile through setIsPAEnabled.
        /// </summary>
        public override USColorExProbe duplicate()
        {
            // The copy is built through the full constructor with the same SSID, so it starts from
            // the normal profile, presets and defaults.
            USProbeSS5HS probe = new USProbeSS5HS(probeSSID);
            if (probe != null)
            {
                // When the flag is false, this still runs the normal branch of setIsPAEnabled,
                // rewriting the constructor values and calling loadDefaultParams a second time.
                probe.setIsPAEnabled(isPAEnabled);
            }
            return probe;
        }
        /// <summary>
        /// In PA mode the geometry the base class returns for a zoom level is replaced with the
        /// fixed PA geometry, the same values setIsPAEnabled writes: no dead region, 80 degrees,
        /// shallower depths.
        /// </summary>
        public override USProbe.IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            // The base result is changed in place when PA is on.
            USProbe.IMAGING_PARAMETER ret = base.getImagingParameterWithZoom(zoom);
            // In PA mode the zoom argument has no effect on the fields written below, because
            // every zoom level gets the same PA geometry. mapTable is not written here, so it
            // keeps the value the base call returned.
            if (isPAEnabled)
            {
                ret.deadRegion = 0;
                // 80 degrees is about 1.396 radians, against about 1.047 for the normal 60 degree
                // sector.
                ret.sectorAngle = (float)(80 * Math.PI / 180);
                ret.isLinear = false;
                ret.lineCount = 128;
                ret.sampleCount = 512;
                ret.usingSample[0] = 512;
                ret.usingSample[1] = 512;
                ret.usingSample[2] = 512;
                ret.usingSample[3] = 512;
                // Keep these in step with the PA branch of setIsPAEnabled; if the two differ,
                // zoomed frames will not match the stored parameters.
                ret.namicDepth[0] = 90;
                ret.namicDepth[1] = 120;
                ret.namicDepth[2] = 140;
                ret.namicDepth[3] = 160;
                // Rates 9, 12, 14 and 16 follow the PA depths 90 to 160 at roughly depth / 10.
                ret.originSampleRate = 40000000.0f;
                ret.abstractRate[0] = 9;
                ret.abstractRate[1] = 12;
                ret.abstractRate[2] = 14;
                ret.abstractRate[3] = 16;
            }
            return ret;
        }
        public override void loadDefaultParams()
        {
            // Base defaults are applied first, so the two calls below override whatever the base
            // sets for the same settings.
            base.loadDefaultParams();

            // The Doppler default dynamic range is 40 in both modes, because this method does not
            // read isPAEnabled.
            SetBdDefaultDynamicRange(40);
            // Compounding defaults to off for this model, while USProbeSS5H and USProbeST1C
            // default it on.
            SetDefaultCompound(false);
        }
        /// <summary>
        /// Reported as true in both modes, as for USProbeSS5H.
        /// </summary>
        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            // The base processor is created first and then adjusted. Median smoothing level 2 is
            // set in both branches, so only the extra PA settings and the divider differ.
            BCProcor ret = base.MakeBCProcor();
            // PA mode adds mean smoothing, a divider of 3 and a dark-pass filter at 24. Normal
            // mode keeps median smoothing only, with a divider of 2.
            if (isPAEnabled)
            {
                ret.setMedianSmoothLevel(2);
                ret.setSmoothDivider(3);
                ret.setMeanSmoothLevel(1);
                ret.EnableDarkPassFilter(true, 24);
                return ret;
            }
            else
            {
                ret.setMedianSmoothLevel(2);
                ret.setSmoothDivider(2);
                return ret;
            }
        }
        /// <summary>
        /// The default enhancement mode is 0 in PA mode and 1 otherwise.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            if (isPAEnabled)
                return 0;
            else
                return 1;
        }
        /// <summary>
        /// Returns null in both modes without calling base.MakeReverter, so any setup the base
        /// version does is skipped. USProbeSS5H, by contrast, builds one with 512 B-mode and 256
        /// colour samples per line.
        /// </summary>
        internal override USReverter MakeReverter()
        {
            // This model creates no reverter.
            return null;
        }
        public override USCompounder MakeCompounder()
        {
            // In PA mode no compounder is built, so callers must accept null.
            if (isPAEnabled)
            {
                return null;    
            }
            else
            {
                // One scale per depth level. The loop bound 4 matches the four namicDepth and
                // abstractRate entries.
                float[] scales = new float[4];
                for (int i = 0; i < 4; ++i)
                {
                    float scale = SampleScale(i);
                    scales[i] = scale;
                }
                // Line and sample counts are read when the compounder is built, so they reflect
                // the profile active at that moment.
                int line = LineCount(), sample = SampleCount();
                // Same constants as USProbeSS5H: the radius matches the 60 dead region, the sector
                // angle is 60 degrees and the steer angle 7 degrees.
                double radius = 60, sectorAngle = 60 * Math.PI / 180.0, steerAngle = 7 * Math.PI / 180.0;
                USCompounder compounder = new USCompounder();
                // Arguments go in the order line count, sample count, radius, sector angle in
                // radians, steer angle in radians, then the per-depth scales.
                compounder.initWithLine(line, sample, radius, sectorAngle, steerAngle, scales);
                return compounder;
            }
        }

        /// <summary>
        /// Reports PA support as built in; setIsPAEnabled and the PA branches above are the parts
        /// that act on it.
        /// </summary>
        public override bool buildInPAFunction()
        {
            return true;
        }
        /// <summary>
        /// Only forwards to the base driver; no probe-specific driver setup is added.
        /// </summary>
        public override USDriver MakeDriver()
        {
            return base.MakeDriver();
        }
        /// <summary>
        /// The base flag is set first, so the parameter writes and the loadDefaultParams call below
        /// run with the new mode in effect.
        /// </summary>
        public override void setIsPAEnabled(bool isPAEnabled)
        {
            base.setIsPAEnabled(isPAEnabled);
            if (isPAEnabled)
            {
                // PA profile: no dead region, an 80 degree sector and depths 90 to 160 with rates
                // 9 to 16. Each rate is about depth / 10.
                imagingParameter.deadRegion = 0;
                imagingParameter.sectorAngle = (float)(80.0 * Math.PI / 180.0);
                imagingParameter.isLinear = false;
                // Line count and sample count are 128 and 512 in both profiles. The swap changes
                // dead region, sector angle, depths, rates, focus positions and PRFs.
                imagingParameter.lineCount = 128;
                imagingParameter.sampleCount = 512;
                imagingParameter.usingSample[0] = 512;
                imagingParameter.usingSample[1] = 512;
                imagingParameter.usingSample[2] = 512;
                imagingParameter.usingSample[3] = 512;
                imagingParameter.namicDepth[0] = 90;
                imagingParameter.namicDepth[1] = 120;
                imagingParameter.namicDepth[2] = 140;
                imagingParameter.namicDepth[3] = 160;
                // Same gray map as the normal profile; it is rewritten here but does not change
                // between modes.
                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
                imagingParameter.originSampleRate = 40000000.0f;
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 12;
                imagingParameter.abstractRate[2] = 14;
                imagingParameter.abstractRate[3] = 16;

                enhanceParameter.version = 1;
                enhanceParameter.focusCount = 1;
                // Focus rows repeat in pairs (50, 50, 80, 80), so depth levels 0-1 and 2-3 share a
                // focus.
                enhanceParameter.focusPos[0, 0] = 50.0f;
                enhanceParameter.focusPos[1, 0] = 50.0f;
                enhanceParameter.focusPos[2, 0] = 80.0f;
                enhanceParameter.focusPos[3, 0] = 80.0f;
                enhanceParameter.harmonicFocusCount = 1;
                enhanceParameter.harmonicFocusPos[0, 0] = 50.0f;
                enhanceParameter.harmonicFocusPos[1, 0] = 50.0f;
                enhanceParameter.harmonicFocusPos[2, 0] = 80.0f;
                enhanceParameter.harmonicFocusPos[3, 0] = 80.0f;
                // The three compound steer angles are kept in the PA profile even though
                // MakeCompounder returns null while PA is on.
                enhanceParameter.compoundLevel = 3;
                enhanceParameter.compoundSteer[0] = 0;
                enhanceParameter.compoundSteer[1] = -7;
                enhanceParameter.compoundSteer[2] = 7;
                enhanceParameter.frequency = 3.2f;
                enhanceParameter.harmonicFrequency = 5.0f;

                colorParameter.version = 1;
                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 50;
                colorParameter.bcFocusPos[1] = 50;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 80;
                // The colour dead region stays at 20 in both modes, although the imaging dead
                // region drops from 60 to 0.
                colorParameter.bcDeadRegion = 20;
                colorParameter.bcMinVolume = 16;
                // Recomputed from sampleCount, which is 512 in both modes, giving 204.
                colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                colorParameter.bcMaxLineCount = 64;
                colorParameter.bcPRFLevel = 4;
                // PA pulse repetition rates are about twice the normal-mode ones.
                colorParameter.bcPRF[0] = 2500;
                colorParameter.bcPRF[1] = 3200;
                colorParameter.bcPRF[2] = 4000;
                colorParameter.bcPRF[3] = 5000;
                colorParameter.bcF0 = 2.5f;
                colorParameter.bcWFLevel = 16;
                // A single straight colour steer angle, as in normal mode.
                colorParameter.bcSteerLevel = 1;
                colorParameter.bcSteerAngle[0] = 0;
                colorParameter.bcHarmonicAvailable = false;
                colorParameter.bdFocusLevel = 4;
                colorParameter.bdFocusPos[0] = 50;
                colorParameter.bdFocusPos[1] = 50;
                colorParameter.bdFocusPos[2] = 80;
                colorParameter.bdFocusPos[3] = 80;
                colorParameter.bdPRFLevel = 4;
                // PA Doppler PRFs run 2000 to 4000, against 1250 to 2500 in normal mode.
                colorParameter.bdPRF[0] = 2000;
                colorParameter.bdPRF[1] = 2500;
                colorParameter.bdPRF[2] = 3200;
                colorParameter.bdPRF[3] = 4000;
                colorParameter.bdWaveDiv = 8;
                colorParameter.bdF0 = 2.5f;
                colorParameter.bdSteerLevel = 1;
                colorParameter.bdSteerAngle[0] = 0;
                colorParameter.bdVolumeLevel = 3;
                colorParameter.bdVolume[0] = 255;
                colorParameter.bdVolume[1] = 128;
                colorParameter.bdVolume[2] = 64;
                colorParameter.bdHarmonicAvailable = false;
                // Defaults are reloaded after every swap so they follow the new parameter set.
                loadDefaultParams();
            }
            else
            {
                // Normal profile: the same values the constructor sets, so turning PA off restores
                // the constructor state.
                imagingParameter.deadRegion = 60;
                // 60 degrees is about 1.047 radians, matching the angle MakeCompounder passes to
                // the compounder.
                imagingParameter.sectorAngle = (float)(60.0 * Math.PI / 180.0);
                imagingParameter.isLinear = false;
                imagingParameter.lineCount = 128;
                imagingParameter.sampleCount = 512;
                imagingParameter.usingSample[0] = 512;
                imagingParameter.usingSample[1] = 512;
                imagingParameter.usingSample[2] = 512;
                imagingParameter.usingSample[3] = 512;
                imagingParameter.namicDepth[0] = 90;
                imagingParameter.namicDepth[1] = 160;
                imagingParameter.namicDepth[2] = 220;
                imagingParameter.namicDepth[3] = 305;
                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
                imagingParameter.originSampleRate = 40000000.0f;
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 16;
                imagingParameter.abstractRate[2] = 22;
                imagingParameter.abstractRate[3] = 31;

                enhanceParameter.version = 1;
                enhanceParameter.focusCount = 1;
                enhanceParameter.focusPos[0, 0] = 40.0f;
                enhanceParameter.focusPos[1, 0] = 60.0f;
                enhanceParameter.focusPos[2, 0] = 80.0f;
                enhanceParameter.focusPos[3, 0] = 100.0f;
                enhanceParameter.harmonicFocusCount = 1;
                enhanceParameter.harmonicFocusPos[0, 0] = 40.0f;
                enhanceParameter.harmonicFocusPos[1, 0] = 60.0f;
                enhanceParameter.harmonicFocusPos[2, 0] = 80.0f;
                enhanceParameter.harmonicFocusPos[3, 0] = 100.0f;
                enhanceParameter.compoundLevel = 3;
                enhanceParameter.compoundSteer[0] = 0;
                enhanceParameter.compoundSteer[1] = -7;
                enhanceParameter.compoundSteer[2] = 7;
                enhanceParameter.frequency = 3.2f;
                enhanceParameter.harmonicFrequency = 5.0f;

                colorParameter.version = 1;
                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 40;
                colorParameter.bcFocusPos[1] = 60;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 100;
                colorParameter.bcDeadRegion = 20;
                colorParameter.bcMinVolume = 16;
                // With sampleCount back at 512, this gives 204 again, the constructor value.
                colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                colorParameter.bcMaxLineCount = 64;
                colorParameter.bcPRFLevel = 4;
                colorParameter.bcPRF[0] = 1250;
                colorParameter.bcPRF[1] = 1600;
                colorParameter.bcPRF[2] = 2000;
                colorParameter.bcPRF[3] = 2500;
                colorParameter.bcF0 = 2.5f;
                colorParameter.bcWFLevel = 16;
                colorParameter.bcSteerLevel = 1;
                colorParameter.bcSteerAngle[0] = 0;
                colorParameter.bcHarmonicAvailable = false;
                colorParameter.bdFocusLevel = 4;
                colorParameter.bdFocusPos[0] = 40;
                colorParameter.bdFocusPos[1] = 60;
                colorParameter.bdFocusPos[2] = 80;
                colorParameter.bdFocusPos[3] = 100;
                colorParameter.bdPRFLevel = 4;
                colorParameter.bdPRF[0] = 1250;
                colorParameter.bdPRF[1] = 1600;
                colorParameter.bdPRF[2] = 2000;
                colorParameter.bdPRF[3] = 2500;
                colorParameter.bdWaveDiv = 8;
                colorParameter.bdF0 = 2.5f;
                colorParameter.bdSteerLevel = 1;
                colorParameter.bdSteerAngle[0] = 0;
                colorParameter.bdVolumeLevel = 3;
                colorParameter.bdVolume[0] = 255;
                colorParameter.bdVolume[1] = 128;
                colorParameter.bdVolume[2] = 64;
                colorParameter.bdHarmonicAvailable = false;
                // Reloading here makes the defaults follow the restored normal parameters, as the
                // PA branch does for its own set.
                loadDefaultParams();
            }
        }
    }
}
