/*
 * Pairs a setting name with a value, and ToString shows it as a label chosen by that name, most of
 * them localized.
 */
using Telvevan.FSConnect.Localization;
using Telvevan.FSConnect.DictionaryManagement;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class ItemViewModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
        
        public override string ToString(){
            // Only these exact names have labels; any other Name, or null, gives an empty string.
            // The AST and check-up entries are fixed literals, so they read the same under every
            // culture.
            switch(Name){
                case "OutPatientCodeVisibility":
                    return Resources.Watermark_OutPatientCode;
                case "InPatientCodeVisibility":
                    return Resources.Watermark_InPatientCode;
                case "BedCodeVisibility":
                    return Resources.Watermark_BedCode;
                case "IndicationVisibility":
                    return Resources.Label_Indication;
                case "ApplyDeptVisibility":
                    return Resources.Watermark_ApplyDept;
                case "ExamDeptVisibility":
                    return Resources.Watermark_ExamDept;
                case "ReferringPhysicianVisibility":
                    // This name maps to the apply-physician watermark resource.
                    return Resources.Watermark_ApplyPhysician;
                case "OperatorVisibility":
                    return Resources.Watermark_Operator;
                case "ASTVisibility":
                    return "AST(U/L)";
                case "CheckUpNoVisibility":
                    return "检查单号";
                default:
                    return "";
            }
        }
    }
}
