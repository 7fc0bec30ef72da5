/*
 * Keeps the examination presets for the current probe as two JSON trees: defaults from
 * examination.json and user-saved values from customexamination.json. GetInstance creates one
 * shared instance and loads both trees. MakeExaminationSettings follows a probe's default entry
 * through its chain of "super" parents, merges those defaults into the custom tree, and returns
 * one USExamination per preset. When a setting changes, ExaminationModeParameters writes the value
 * into the custom tree under probe, save mode and examination, then rewrites
 * customexamination.json with the whole tree. ExaminationSelectedIndex picks which preset in the
 * examinations list receives saved values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalteTro;
using ZalteTro.ZalteTro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace ZalteTro_CS.Examinations
{
    public class USExamUSManager : INotifyPropertyChanged
    {
        /// <summary>
        /// mylock serializes changes to CustomExaminationsParams between SetValue and
        /// MakeExaminationSettings. SaveFilelock serializes WriteNewFile's delete-and-create of the
        /// file.
        /// </summary>
        private static Object mylock = new Object();
        private static Object SaveFilelock = new Object();
        /// <summary>
        /// Used only by GetInstance to guard creation of the single instance.
        /// </summary>
        protected static Object _lock = new Object();
        private static USExamUSManager instance = null;

        /// <summary>
        /// Refilled by MakeExaminationSettings. ExaminationSelectedIndex indexes into it, and
        /// ExaminationModeParameters reads the selected preset's name from it.
        /// </summary>
        public List<USExamination> examinations = new List<USExamination>();
        public event PropertyChangedEventHandler PropertyChanged;
        public static USExamUSManager GetInstance()
        {
            // Double-checked creation: the outer test skips the lock once the instance exists, and
            // the inner test stops a thread that waited on the lock from creating a second
            // instance.
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new USExamUSManager();
                        // The nested GetInstance call returns the instance already assigned above,
                        // so it does not create another one. Defaults are loaded before custom
                        // values.
                        instance.LoadDefaultParameters();
                        instance.LoadCustomParameters(GetInstance().ExaminationSaveMode);
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Shape as built by SetValue and MakeExaminationSettings: probe mark → save mode number as
        /// a string → preset name → key → string value.
        /// </summary>
        private JObject CustomExaminationsParams = new JObject();
        /// <summary>
        /// Shape as read by MakeExaminationSettings: probe mark → preset name → settings object,
        /// plus an optional "super" property that names the probe entry this one extends.
        /// </summary>
        private JObject DefaultExaminationsParams = new JObject();

        public SaveMode ExaminationSaveMode { get; set; } = SaveMode.EXAM_TYPE_USERS;

        private USExamUSManager()
        {
        }

        /// <summary>
        /// Lines are joined without their line breaks before parsing. JSON treats line breaks only
        /// as whitespace between tokens, so the parsed result is the same.
        /// </summary>
        public JObject LoadCustomParameters(SaveMode mode)
        {
            var sb = new StringBuilder();

            string path = "customexamination.json";
            CustomExaminationsParams = new JObject();
            // The custom tree is reset before this check, so a missing file or a non-saving mode
            // leaves an empty tree, which the caller shares and MakeExaminationSettings fills.
            if (File.Exists(path) == false || mode == SaveMode.EXAM_TYPE_NOUSE || mode == SaveMode.EXAM_TYPE_MAN || mode == SaveMode.EXAM_TYPE_ANIMAL)
            {
                return CustomExaminationsParams;
            }
            // FileShare.ReadWrite lets this read open the file even while other handles have it
            // open for reading or writing.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {

                using (StreamReader sw = new StreamReader(fs))
                {
                    string line;
                    while ((line = sw.ReadLine()) != null)
                    {
                        sb.Append(line);
                    }
                }
            }
            // If parsing fails, the error is logged and the empty tree set above is kept. Saved
            // settings are then ignored instead of an exception reaching GetInstance.
            try
            {
                CustomExaminationsParams = JObject.Parse(sb.ToString());
                return CustomExaminationsParams;
            }
            catch (Exception e)
            {
                USLog.LogInfo(e.ToString());
            }
            return CustomExaminationsParams;
        }
        /// <summary>
        /// -1 means no preset is selected. ExaminationModeParameters stores nothing while the index
        /// is negative.
        /// </summary>
        private int examinationSelectedIndex = -1;
        public int ExaminationSelectedIndex
        {
            get
            {
                return examinationSelectedIndex;
            }
            set
            {
                examinationSelectedIndex = value;
                // The notification is raised on every set, even when the value has not changed.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ExaminationSelectedIndex"));
                }
            }
        }
        /// <summary>
        /// On a missing file or a parse failure, this returns a fresh JObject instead of the field,
        /// and DefaultExaminationsParams stays the empty tree set here. MakeExaminationSettings
        /// then finds no entries and uses the LinearProbe or NotLinearProbe fallback.
        /// </summary>
        public JObject LoadDefaultParameters()
        {
            var sb = new StringBuilder();

            string path = "examination.json";
            DefaultExaminationsParams = new JObject();
            if (File.Exists(path) == false)
            {
                return new JObject();
            }
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {

                using (StreamReader sw = new StreamReader(fs))
                {
                    string line;
                    while ((line = sw.ReadLine()) != null)
                    {
                        sb.Append(line);
                    }
                }
            }
            try
            {
                DefaultExaminationsParams = JObject.Parse(sb.ToString());
                return DefaultExaminationsParams;
            }
            catch (Exception e)
            {
                USLog.LogInfo(e.ToString());
            }
            return new JObject();
        }

        private string Readfile()
        {
            StreamReader sw = new StreamReader(new FileStream("defaultexamination.json", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            var sb = new StringBuilder();
            string line;
            while ((line = sw.ReadLine()) != null)
            {
                sb.Append(line);
            }

            return JObject.Parse(sb.ToString()).Root["KL-4C"].ToString();

        }
        /// <summary>
        /// Same delete-then-create write as WriteNewFile, without taking SaveFilelock.
        /// </summary>
        private void SaveFile(string FileName, string Message)
        {
            if (System.IO.File.Exists(FileName))
                System.IO.File.Delete(FileName);
            using (System.IO.FileStream stream = System.IO.File.Create(FileName))
            {
                byte[] buffer = new System.Text.UTF8Encoding(true).GetBytes(Message);
                stream.Write(buffer, 0, buffer.Length);
            }
        }
        /// <summary>
        /// 修改考试模式参数
        /// </summary>
        public void ExaminationModeParameters(string key, string value)
        {
            // Each guard returns without storing anything: no presets loaded, no current probe, a
            // save mode that does not persist (the same three that LoadCustomParameters skips), or
            // no selection.
            try
            {
                if (examinations.Count <= 0)
                {
                    return;
                }
                var usManager = USManager.GetInstance();
                if (usManager.GetCurrentProbe() == null)
                {
                    return;
                }
                if (ExaminationSaveMode == SaveMode.EXAM_TYPE_NOUSE || ExaminationSaveMode == SaveMode.EXAM_TYPE_MAN || ExaminationSaveMode == SaveMode.EXAM_TYPE_ANIMAL)
                {
                    return;
                }
                if (examinationSelectedIndex < 0)
                {
                    return;
                }

                var examination = "0";
                if (examinationSelectedIndex >= 0)
                {
                    examination = examinations[examinationSelectedIndex].examinationName;
                    if (examination == "")
                    {
                        try
                        {
                            examination = examinations[examinationSelectedIndex].examinationName;
                        }
                        catch (Exception e)
                        {
                            USLog.LogInfo(e.ToString());
                        }
                    }
                    // An empty preset name is logged and nothing is stored.
                    if (examination == "")
                    {
                        USLog.LogInfo("examination:" + examination);
                        return;
                    }
                }
                // This mark chooses the probe branch that receives the value. For a
                // USDTColorExProbe other than USProbeKX1CT, the mark comes from its inner
                // currentProbe instead.
                var transducerMark = usManager.GetCurrentProbe().TransducerMark();
                if (usManager.GetCurrentProbe() is USDTColorExProbe)
                {
                    if (usManager.GetCurrentProbe() is USProbeKX1CT)
                    {
                        transducerMark = usManager.GetCurrentProbe().TransducerMark();
                    }
                    else
                    {
                        transducerMark = ((USDTColorExProbe)usManager.GetCurrentProbe()).currentProbe.TransducerMark();
                    }

                }
                if (usManager.GetCurrentProbe() is USProbeUX1CA)
                {
                    transducerMark = usManager.GetCurrentProbe().TransducerMark();
                }
                if (usManager.GetCurrentProbe() is USProbeUX8CA)
                {
                    transducerMark = usManager.GetCurrentProbe().TransducerMark();
                }
                // Only the text before the first underscore is kept, for example "AB-1_X" becomes
                // "AB-1". SetValue then also runs the result through ConvertExaminationProbeType.
                if (transducerMark.Contains("_"))
                {
                    transducerMark = transducerMark.Split('_').First();
                }
                // The save mode's numeric value, as a string, is the second-level key.
                // MakeExaminationSettings uses the same key for the branch it builds.
                var examinationMode = ((int)this.ExaminationSaveMode).ToString();
                if (ExaminationSaveMode == SaveMode.EXAM_TYPE_USERS)
                {
                    //自定义 过滤存储属性
                    var bcColorFactors = new List<string>();
                    bcColorFactors.Add("ENH_COMPOUND");
                    bcColorFactors.Add("COLOR_BC_FOCUS_POS");
                    bcColorFactors.Add("COLOR_BC_START_POINT");
                    bcColorFactors.Add("COLOR_BC_VOLUME");
                    bcColorFactors.Add("COLOR_BC_LINE_START");
                    bcColorFactors.Add("COLOR_BC_LINE_END");
                    bcColorFactors.Add("COLOR_BC_STEER_INDEX");
                    bcColorFactors.Add("COLOR_BD_STEER_INDEX");
                    bcColorFactors.Add("COLOR_BD_FOCUS_POS");
                    bcColorFactors.Add("COLOR_BD_START_POINT");
                    bcColorFactors.Add("COLOR_BD_VOLUME_INDEX");
                    bcColorFactors.Add("COLOR_BD_LINE_POS");
                    bcColorFactors.Add("COLOR_BD_ANGLE");
                    // For this probe, the caller's value is replaced before storing. For cardiac,
                    // harmonic is stored as "1" and bc_PRF as "3". For abdomen, both are stored as
                    // "0".
                    if (transducerMark == "PA-2C")
                    {

                        if (examination == "cardiac")
                        {
                            if (key == "harmonic")
                            {
                                value = "1";
                            }
                            if (key == "bc_PRF")
                            {
                                value = "3";
                            }
                        }
                        if (examination == "abdomen")
                        {
                            if (key == "harmonic")
                            {
                                value = "0";
                            }
                            if (key == "bc_PRF")
                            {
                                value = "0";
                            }
                        }

                    }
                    // Listed keys are never stored in this mode. This check runs after the PA-2C
                    // replacement, and neither harmonic nor bc_PRF is in the list.
                    if (bcColorFactors.Contains(key))
                    {
                        return;
                    }


                    // SetValue changes only the in-memory tree. The whole tree is then rewritten,
                    // so the file always holds every probe's saved values, not just this one.
                    SetValue(transducerMark, examinationMode, examination, key, value);
                    WriteNewFile("customexamination.json", CustomExaminationsParams.ToString());
                }
                else if (ExaminationSaveMode == SaveMode.EXAM_TYPE_VesselMode)
                {
                    // In vessel mode, bd_PRF and harmonic are stored under the current mode's
                    // number, keys in blackarray are dropped, and every other key is stored under
                    // mode "3" instead.
                    var noKeys = new string[] { "bd_PRF", "harmonic" };
                    string[] blackarray = { "ENH_COMPOUND", "COLOR_BC_FOCUS_POS", "COLOR_BC_START_POINT", "COLOR_BC_VOLUME", "COLOR_BC_LINE_START", "COLOR_BC_LINE_END", "COLOR_BC_STEER_INDEX", "COLOR_BD_STEER_INDEX", "COLOR_BD_FOCUS_POS", "COLOR_BD_START_POINT", "COLOR_BD_VOLUME_INDEX", "COLOR_BD_LINE_POS", "COLOR_BD_ANGLE" };
                    if (!noKeys.Contains(key) && blackarray.Contains(key))
                    {
                        //血管模式下 这些参数不允许记忆
                        return;
                    }
                    if (noKeys.Contains(key))
                    {
                        //正常修改化成参数 专门修改一个key
                        SetValue(transducerMark, examinationMode, examination, key, value);
                        WriteNewFile("customexamination.json", CustomExaminationsParams.ToString());
                    }
                    else
                    {
                        // For example, any key outside both arrays ends up at probe → "3" → preset
                        // → key, the branch MakeExaminationSettings builds when the save mode's
                        // number is 3.
                        examinationMode = 3.ToString();
                        SetValue(transducerMark, examinationMode, examination, key, value);
                        WriteNewFile("customexamination.json", CustomExaminationsParams.ToString());
                    }

                }

            }
            catch (InvalidOperationException i)
            {

            }
            catch (Exception e)
            {
                // Any other exception, such as an index beyond the end of examinations, is logged.
                // InvalidOperationException is caught without a log entry.
                USLog.LogInfo(e.ToString());
            }
        }

        /// <summary>
        /// Walks probe → mode → preset → key, creating any missing level from the mode down and
        /// then updating or adding the key. If the probe branch is absent, the value is dropped, so
        /// values are kept only for probes that MakeExaminationSettings has already added to the
        /// custom tree.
        /// </summary>
        private void SetValue(string transducerMark, string mode, string examination, string key, string value)
        {
            // Normalizing here makes the lookup use the same key that MakeExaminationSettings
            // stored the branch under.
            transducerMark = ConvertExaminationProbeType(transducerMark);
            try
            {
                // Holding mylock keeps this edit from interleaving with MakeExaminationSettings
                // rebuilding the same tree.
                lock (mylock)
                {
                    if (CustomExaminationsParams.ContainsKey(transducerMark))
                    {
                        if (((JObject)(CustomExaminationsParams).SelectToken(transducerMark)).ContainsKey(mode))
                        {
                            if (((JObject)((JObject)(CustomExaminationsParams).SelectToken(transducerMark)).SelectToken(mode)).ContainsKey(examination))
                            {
                                if (((JObject)((JObject)((JObject)(CustomExaminationsParams).SelectToken(transducerMark)).SelectToken(mode)).SelectToken(examination)).ContainsKey(key))
                                {
                                    ((JObject)((JObject)((JObject)(CustomExaminationsParams).SelectToken(transducerMark)).SelectToken(mode)).SelectToken(examination))[key] = value;
                                }
                                else
                                {
                                    ((JObject)((JObject)(CustomExaminationsParams).SelectToken(transducerMark)).SelectToken(mode).SelectToken(examination)).Add(new JProperty(key, value));
                                }
                            }
                            else
                            {
                                ((JObject)((JObject)(CustomExaminationsParams).SelectToken(transducerMark)).SelectToken(mode)).Add(new JProperty(examination, new JObject(new JProperty(key, value))));
                            }
                        }
                        else
                        {
                            ((JObject)((JObject)(CustomExaminationsParams).SelectToken(transducerMark))).Add(new JProperty(mode, new JObject(new JProperty(examination, new JObject(new JProperty(key, value))))));
                        }
                    }
                    else
                    {
                        return;
                    }

                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// The delete and create run under SaveFilelock, so two saves cannot write the file at the
        /// same time.
        /// </summary>
        private void WriteNewFile(string FileName, string Message)
        {
            lock (SaveFilelock)
            {
                if (System.IO.File.Exists(FileName))
                    System.IO.File.Delete(FileName);
                using (System.IO.FileStream stream = System.IO.File.Create(FileName))
                {
                    // Only the bytes from GetBytes are written. The encoding's byte-order-mark
                    // flag affects only GetPreamble, so no byte-order mark is written.
                    byte[] buffer = new System.Text.UTF8Encoding(true).GetBytes(Message);
                    stream.Write(buffer, 0, buffer.Length);
                }
            }
        }
        //加载的时候老方法读取
        public List<USExamination> MakeExaminationSettings(USProbe probe, string transducerMark)
        {
            // A USDTColorExProbe is replaced by its current inner probe, and that probe's own mark
            // replaces the one passed in.
            if (probe is USDTColorExProbe dtColorExProbe)
            {
                probe = dtColorExProbe.GetCurrentProbe();
                transducerMark = probe.TransducerMark();
            }
            transducerMark = ConvertExaminationProbeType(transducerMark);

            // For a probe that is not an enhance probe, this returns null before examinations is
            // cleared, so the previous list stays in place.
            if (!probe.IsEnhanceProbe())
            {
                return null;
            }
            var examinationMode = ((int)this.ExaminationSaveMode).ToString();
            // The list is cleared before rebuilding. If an exception is caught below, callers get
            // an empty or partly filled list.
            examinations.Clear();
            lock (mylock)
            {
                try
                {
                    // transducerMarks collects the probe's own mark, then each super parent in
                    // turn. If a mark is missing from the defaults, the LinearProbe or
                    // NotLinearProbe fallback is added and the walk ends. Example: if the defaults
                    // map A to super B and B has no super, the list is [A, B]. If A is absent from
                    // the defaults, a non-linear probe gets [A, NotLinearProbe].
                    var transducerMarks = new List<string>();
                    transducerMarks.Add(transducerMark);

                    var isRecursion = true;
                    string superTransducerMark = transducerMark;

                    while (isRecursion)
                    {
                        try
                        {
                            if (DefaultExaminationsParams.ContainsKey(superTransducerMark))
                            {
                                isRecursion = ((JObject)(DefaultExaminationsParams).SelectToken(superTransducerMark)).ContainsKey("super");
                                if (isRecursion)
                                {
                                    var super = ((JObject)(DefaultExaminationsParams).SelectToken(superTransducerMark))["super"].ToString();
                                    superTransducerMark = super;
                                    transducerMarks.Add(super);
                                }
                            }
                            else
                            {
                                if (probe.imagingParameter.isLinear)
                                {
                                    transducerMarks.Add("LinearProbe");
                                    isRecursion = false;
                                }
                                else
                                {
                                    transducerMarks.Add("NotLinearProbe");
                                    isRecursion = false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A malformed entry ends the walk with the same linear or non-linear
                            // fallback.
                            if (probe.imagingParameter.isLinear)
                            {
                                transducerMarks.Add("LinearProbe");
                                isRecursion = false;
                            }
                            else
                            {
                                transducerMarks.Add("NotLinearProbe");
                                isRecursion = false;
                            }
                        }

                    }
                    // When the probe has no custom branch yet, one is seeded under the current
                    // mode from the last entry in the chain. Every chain entry is then overlaid on
                    // it, so the probe's own defaults take precedence.
                    if (((JObject)(CustomExaminationsParams).SelectToken(transducerMark)) == null)
                    {
                        //自定义文件中不存在该机型的所有考试模式保存数据  新增当前模式
                        if ((transducerMarks.Count > 0) && DefaultExaminationsParams.ContainsKey(transducerMarks.Last()))
                        {
                            var s = ((JObject)((DefaultExaminationsParams).SelectToken(transducerMarks.Last()))).ToString();
                            ((JObject)CustomExaminationsParams).Add(new JProperty(transducerMark, new JObject(new JProperty(((int)ExaminationSaveMode).ToString(), JObject.Parse(s)))));

                            // The loop runs from the most general entry back to the probe's own
                            // entry, so later writes win. Example: if B sets a key to 5 and A sets
                            // it to 7, the stored value ends as 7.
                            for (int i = transducerMarks.Count - 1; i >= 0; i--)
                            {
                                var tt = transducerMarks[i];
                                if (DefaultExaminationsParams.ContainsKey(tt))
                                {
                                    foreach (var ddss in (JObject)DefaultExaminationsParams.SelectToken(tt))
                                    {
                                        // "super" names a parent entry, not a preset, so it is
                                        // never copied.
                                        if (ddss.Key == "super")
                                        {
                                            continue;
                                        }
                                        var ckey = ddss.Key;
                                        foreach (JToken transducerMarkPropertys in ddss.Value)
                                        {
                                            JProperty convertproperty = (JProperty)transducerMarkPropertys;
                                            string key = convertproperty.Name;
                                            string value = convertproperty.Value.ToString();
                                            if (((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString())).ContainsKey(ckey))
                                            {
                                                if (((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString()).SelectToken(ckey)).ContainsKey(key))
                                                {
                                                    ((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString()).SelectToken(ckey))[key] = value;
                                                }
                                                else
                                                {
                                                    ((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString()).SelectToken(ckey)).Add(new JProperty(key, value));
                                                }
                                            }
                                            else
                                            {
                                                ((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString())).Add(new JProperty(ckey, new JObject(new JProperty(key, value))));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }


                    // Adds an empty branch for the current mode when the probe was saved before
                    // under a different mode. If the probe still has no branch at this point, the
                    // resulting null access is caught below and an empty list is returned.
                    if (((JObject)CustomExaminationsParams.SelectToken(transducerMark)).ContainsKey(examinationMode) == false)
                    {
                        ((JObject)CustomExaminationsParams.SelectToken(transducerMark)).Add(new JProperty(examinationMode, new JObject()));
                    }
                    // This pass adds default keys only where they are missing, so values the user
                    // saved are kept. It also collects preset names from the most general entry to
                    // the most specific, and that order becomes the order of the returned list.
                    var defaultKeys = new List<string>();
                    var sr = ((JObject)(DefaultExaminationsParams).SelectToken(transducerMarks.Last())).ToString();
                    for (int i = transducerMarks.Count - 1; i >= 0; i--)
                    {
                        var tt = transducerMarks[i];
                        if (DefaultExaminationsParams.ContainsKey(tt))
                        {
                            var rules = (JObject)DefaultExaminationsParams.SelectToken(tt);

                            foreach (var dds in rules)
                            {
                                if (dds.Key == "super")
                                {
                                    continue;
                                }
                                var ckey = dds.Key;
                                if (!defaultKeys.Contains(ckey))
                                {
                                    defaultKeys.Add(ckey);
                                }
                                //需求原因没有则新建

                                if (((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(examinationMode)).ContainsKey(ckey) == false)
                                {
                                    ((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(examinationMode)).Add(new JProperty(ckey, rules.SelectToken(ckey)));
                                }

                                foreach (JToken transducerMarkPropertys in dds.Value)
                                {
                                    JProperty convertproperty = (JProperty)transducerMarkPropertys;
                                    string key = convertproperty.Name;
                                    string value = convertproperty.Value.ToString();
                                    if (((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(examinationMode)).ContainsKey(ckey))
                                    {
                                        if (((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(examinationMode).SelectToken(ckey)).ContainsKey(key) == false)
                                        {
                                            ((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(examinationMode).SelectToken(ckey)).Add(new JProperty(key, value));
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // The mode branch is reparsed from its string form, so each USExamination gets
                    // its own copy detached from the custom tree. Presets that exist only in the
                    // custom tree, with no default, are left out of the list.
                    var datas = ((JObject)JsonConvert.DeserializeObject(((JObject)((JObject)CustomExaminationsParams).SelectToken(transducerMark).SelectToken(examinationMode)).ToString()));
                    foreach (var defaultKey in defaultKeys)
                    {
                        if (datas.ContainsKey(defaultKey))
                        {
                            JObject examinationValucs = ((JObject)JsonConvert.DeserializeObject(((datas[defaultKey]).ToString())));
                            var examinationItem = new USExamination(defaultKey, examinationValucs);
                            examinations.Add(examinationItem);
                        }
                    }

                }
                catch (Exception e)
                {

                }

            }
            // The returned list is the examinations field itself, so the next call clears and
            // refills the same instance that callers hold.
            return examinations;

        }

        /// <summary>
        /// Returns the probe's live custom branch, not a copy, after adding to each saved preset,
        /// in every mode, the default keys it lacks. Only the probe's own default entry is
        /// consulted, not its super chain. If the probe has no custom branch, null is returned.
        /// </summary>
        public JObject GetJsonOfCustomExaminationsParamsByProbetype(string transducerMark)
        {

            transducerMark = ConvertExaminationProbeType(transducerMark);
            JObject jjObj = (JObject)CustomExaminationsParams.SelectToken(transducerMark);

            try
            {
                var rule = (JObject)DefaultExaminationsParams.SelectToken(transducerMark);
                if (rule != null)
                {
                    foreach (var c in jjObj)
                    {
                        if (c.Value != null)
                        {
                            foreach (JToken transducerMarkPropertyArray in c.Value)
                            {
                                // First of a preset's property is its value, the preset's settings
                                // object, which receives the missing defaults.
                                var arraypropertyJob = (JObject)transducerMarkPropertyArray.First;

                                var key = ((JProperty)transducerMarkPropertyArray).Name.ToString();
                                foreach (var defaultRules in rule)
                                {
                                    if (defaultRules.Key.ToString() == key)
                                    {
                                        foreach (JToken transducerMarkPropertys in defaultRules.Value)
                                        {
                                            var ttte = transducerMarkPropertys.First.ToString();
                                            var t = (JProperty)transducerMarkPropertys;
                                            try
                                            {
                                                lock (arraypropertyJob)
                                                {
                                                    // Keys already present are left alone, so saved
                                                    // values take precedence over defaults.
                                                    if (arraypropertyJob.ContainsKey(t.Name) == false)
                                                    {
                                                        arraypropertyJob.Add(transducerMarkPropertys);
                                                    }
                                                }
                                            }
                                            catch (Exception ie)
                                            {

                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            return jjObj;
        }

        /// <summary>
        /// Normalizes a mark to the key used in both trees. Example: "UX-1CA_2" is split to
        /// "UX-1CA", which becomes "UX-1C". "KX-1CT9" becomes "KX-1CT". Other marks keep only their
        /// text before the first underscore.
        /// </summary>
        public string ConvertExaminationProbeType(string transducerMark)
        {
            //找到“_”并删去之后的部分
            if (transducerMark.Contains("_"))
            {
                transducerMark = transducerMark.Split('_').First();
            }
            if (transducerMark.Contains("_PA"))
            {
                transducerMark = transducerMark.Substring(0, transducerMark.IndexOf("_PA"));
            }
            if (transducerMark == "UX-1CA")
            {
                transducerMark = "UX-1C";
            }
            if (transducerMark.StartsWith("UX-1C"))
            {
                transducerMark = "UX-1C";
            }
            if (transducerMark.StartsWith("KX-1CT"))
            {
                transducerMark = "KX-1CT";
            }
            return transducerMark;
        }


        /// <summary>
        /// Maps a known preset name to its localized string from the resources. Any other name is
        /// returned unchanged.
        /// </summary>
        public string GenerateDisplayNameByExaminationName(string examinationName)
        {
            var cn = examinationName;
            switch (examinationName)
            {
                case "thyroid":
                    cn = Properties.Resources.Thyroid;
                    break;
                case "smallParts":
                    cn = Properties.Resources.Smallparts;
                    break;
                case "pediatrics":
                    cn = Properties.Resources.Pediatrics;
                    break;
                case "vascular":
                    cn = Properties.Resources.Vascular;
                    break;
                case "carotid":
                    cn = Properties.Resources.Carotid;
                    break;
                case "breast":
                    cn = Properties.Resources.Breast;
                    break;
                case "msk":
                    cn = Properties.Resources.Msk;
                    break;
                case "abdomen":
                    cn = Properties.Resources.Abdomen;
                    break;
                case "gynecology":
                    cn = Properties.Resources.Gynecology;
                    break;
                case "obstetric":
                    cn = Properties.Resources.Obstertric;
                    break;
                case "cardiac":
                    cn = Properties.Resources.Cardiac;
                    break;
                case "urology":
                    cn = Properties.Resources.Urology;
                    break;
                case "kidney":
                    cn = Properties.Resources.Kidney;
                    break;
                default:
                    break;
            }
            return cn;

        }
    }
}
