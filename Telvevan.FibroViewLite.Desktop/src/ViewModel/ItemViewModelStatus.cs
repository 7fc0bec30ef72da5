/*
 * Lists patient and exam fields, each tagged with the resource key and resource type from which
 * its localized description is read.
 */
using Telvevan.FSConnect.Localization;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public enum ItemViewModelStatus
    {
        /// <summary>
        /// Resource keys come from nameof, so renaming or removing a property of Resources breaks
        /// the build rather than the lookup.
        /// </summary>
        [LocalizedDescription(nameof(Resources.Watermark_OutPatientCode), typeof(Resources))]
        OutPatientCode,
        [LocalizedDescription(nameof(Resources.Watermark_InPatientCode), typeof(Resources))]
        InPatientCode,
        [LocalizedDescription(nameof(Resources.Watermark_BedCode), typeof(Resources))]
        BedCode,
        [LocalizedDescription(nameof(Resources.Label_Indication), typeof(Resources))]
        Indication,
        [LocalizedDescription(nameof(Resources.Watermark_ApplyDept), typeof(Resources))]
        ApplyDept,
        [LocalizedDescription(nameof(Resources.Watermark_ExamDept), typeof(Resources))]
        ExamDept,
        /// <summary>
        /// These names do not all match ItemViewModel's keys one to one.
        /// </summary>
        [LocalizedDescription(nameof(Resources.Watermark_Patient_ReferenceCode), typeof(Resources))]
        Patient_ReferenceCode,
        [LocalizedDescription(nameof(Resources.Watermark_Operator), typeof(Resources))]
        Operator,
        [LocalizedDescription(nameof(Resources.Label_CheckupPatientNo), typeof(Resources))]
        CheckupPatientNo,
    }
}
