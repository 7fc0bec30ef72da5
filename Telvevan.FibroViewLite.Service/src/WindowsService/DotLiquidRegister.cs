using System.Linq;
using DotLiquid;
using Telvevan.Core.Data;

namespace Telvevan.FibroViewLite.WindowsService
{
    /// <summary>
    /// Readies DotLiquid for the templates the service renders with its data.
    /// </summary>
    public static class DotLiquidRegister
    {
        /// <summary>
        /// Lets templates read every property of the exams, patients and worklist items.
        /// </summary>
        public static void RegisterSafeTypes()
        {
            foreach (var type in new[] { typeof(Exam), typeof(Patient), typeof(Worklist) })
                Template.RegisterSafeType(type, type.GetProperties().Select(p => p.Name).ToArray());
        }

        /// <summary>
        /// The templates use DotLiquid's own filters; the service adds none.
        /// </summary>
        public static void RegisterFitlers()
        {
        }
    }
}
