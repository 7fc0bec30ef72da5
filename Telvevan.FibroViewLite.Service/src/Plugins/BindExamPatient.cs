/*
 * A plugin run after an exam is added to the database. When it is enabled, it looks up a patient
 * whose Code equals the exam's Code and, if one exists, assigns the exam to that patient before
 * calling back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Plugin;

namespace BindExamPatientPlugin
{
    /// <summary>
    /// Binds a newly added exam to the patient whose code it carries (setting "Plugin.BindExamPatient.Enabled").
    /// </summary>
    public class BindExamPatient : IPlugin, IPluginMetaDataProvider
    {
        public static PluginMetaData Meta => new PluginMetaData
        {
            ID = "BindExamPatient",
            Description = "Bind exams to the patient of their code",
            Enabled = true,
            EventType = PluginEventType.Db_Added
        };

        public PluginMetaData Get() => Meta;

        public async Task OnExecute(PluginContext context, Action<object> callback)
        {
            var exam = context.Exam;
            // A disabled setting, a missing exam or an exam with no code ends the run without
            // calling back.
            if (!context.Configuration.GetValue<bool>("Plugin.BindExamPatient.Enabled") || string.IsNullOrEmpty(exam?.Code))
                return;

            var code = exam.Code;
            // If several patients share the code, only the first one returned is used.
            var patient = (await context.Container.Resolve<IPatientService>().Query(p => p.Code == code)).FirstOrDefault();
            if (patient != null)
            {
                await context.Container.Resolve<IExamService>().AssignToPatient(exam.ExamUID, patient.ID);
                context.Log.Info($"BindExamPatient: exam {exam.ExamUID} bound to patient {patient.ID}.");
            }
            // The callback gets the bound patient, or null when no patient matched and nothing was
            // bound.
            callback?.Invoke(patient);
        }
    }
}
