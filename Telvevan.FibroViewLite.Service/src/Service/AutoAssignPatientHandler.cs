/*
 * Load-stage handler that, when the "Plugin.ESCloud.Enabled" setting is true, asks the plugin
 * manager to look up a patient by the loaded exam's code and binds the exam to the returned
 * patient. The code goes in a parameter dictionary under "ESCloudID", and the result comes back
 * through a callback. Every failure is added to context.Errors rather than thrown, so loading
 * carries on.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Logging;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Plugin;

namespace Telvevan.FibroViewLite.Service
{
    public class AutoAssignPatientHandler : ZipExamHandler
    {
        private ILifetimeScope _scope;
        private IExamService _examSvc;
        private IPluginManager _pluginManager;
        private IPatientService _patientService;

        public AutoAssignPatientHandler(ILifetimeScope scope)
        {
            _scope = scope;
            // Services are resolved once, when the handler is built, and reused for every exam it
            // handles.
            _examSvc = _scope.Resolve<IExamService>();
            _patientService = _scope.Resolve<IPatientService>();
            _pluginManager = _scope.Resolve<IPluginManager>();
        }

        public override HandlerType Type => HandlerType.Load;

        public override async Task Handle(LoadContext context)
        {
            try
            {
                if (context.Config.GetValue<bool>(@"Plugin.ESCloud.Enabled"))
                {
                    // Exams without a code are skipped, since the code is the only lookup value
                    // sent.
                    if (context.Exam != null && !string.IsNullOrEmpty(context.Exam.Code))
                    {
                        var examCode = context.Exam.Code;
                        // ExpandoObject implements IDictionary<string, object>, so the dynamic
                        // member set below becomes the dictionary entry passed as the last
                        // argument.
                        dynamic paramsDic = new System.Dynamic.ExpandoObject();
                        paramsDic.ESCloudID = examCode;

                        await _pluginManager.ExecuteFirstEventType(PluginEventType.Exam_QueryDataSerivce, context.Exam,
                            new Action<object>((r) =>
                            {
                                try
                                {
                                    // A string result is taken as an error message, a Patient is
                                    // assigned, and any other result is ignored.
                                    switch (r)
                                    {
                                        case string s:
                                            context.Errors.Add(new Exception(s));
                                            break;
                                        case Patient patient:
                                            // The callback is a synchronous Action, so the
                                            // assignment is waited on by blocking; PatientId is
                                            // set only after it succeeds, so a failed assignment
                                            // leaves the exam unchanged and records the error.
                                            Assign(context.Exam, patient).GetAwaiter().GetResult();
                                            context.Exam.PatientId = patient.ID.ToString();
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    context.Errors.Add(ex);
                                }
                            }), paramsDic as IDictionary<string, object>);
                    }
                }
            }
            catch (Exception ex)
            {
                context.Errors.Add(ex);
            }
        }

        private async Task Assign(Exam exam, Patient patient)
        {
            await _examSvc.AssignToPatient(exam.ExamUID, patient.ID);
        }
    }
}
