/*
 * Prints an exam's report automatically when the host raises an exam or report event. The host
 * reads the plugin's identity and subscribed events from Meta through Get, then calls OnExecute
 * with a context holding the exam. OnExecute checks the global enabled setting and, through
 * CanPrint, the per-event options, builds a report source from the configured template, and awaits
 * PrintReport, which prints on a pool thread.
 */
namespace AutoPrintReportPlugin
{
    using System;
    using System.Threading.Tasks;
    using Telvevan.FibroViewLite.Plugin;
    using Telvevan.Core;
    using Telvevan.Core.Data;
    using Telvevan.Core.Acl;
    using Microsoft.Win32;
    using SysIO = System.IO;
    using Telerik.Reporting;
    using System.Diagnostics;
    using System.Drawing.Printing;
    using Telerik.Reporting.Processing;

    /// <summary>
    /// Plugin to implement the auto print reporting
    /// </summary>
    /// <remarks>
    /// <example>
    /// {
    ///   "Enabled": true,
    ///   "Description": "description"
    /// }
    /// </example>
    /// </remarks>
    public class AutoPrintReport : IPlugin, IPluginMetaDataProvider
    {
        /// <summary>
        /// Static meta of the <see cref="AutoPrintReport"/>
        /// </summary>
        public static PluginMetaData Meta
        {
            get
            {
                // A new metadata object is built on each read, so callers never share one
                // instance; EventType combines the four events this plugin handles.
                return new PluginMetaData
                {
                    ID = "AutoPrintReport",
                    Description = "auto print exam report on exam arrival",
                    Enabled = true,
                    EventType = PluginEventType.ExamCreated | PluginEventType.ExamUpdated | PluginEventType.ExamAssigned | PluginEventType.ReportPublished,
                    Order = 200,
                    Acl = AclEnum.Admin
                };
            }
        }

        /// <summary>
        /// Returns a fresh copy of the static Meta.
        /// </summary>
        public PluginMetaData Get()
        {
            return Meta;
        }

        /// <summary>
        /// Execute the plugin routine: print the report of the received exam
        /// </summary>
        public async Task OnExecute(PluginContext context, Action<object> callback)
        {
            context.Log.Info($"Start execute AutoPrintReportOnArrival");
            var container = context.Container;
            if(context?.Exam != null)
            {
                var config = container.Resolve<IConfiguration>();
                // This setting gates all printing, apart from the per-event options checked by
                // CanPrint.
                bool pluginEnabled = config.GetValue<bool>("Plugin.AutoPrint.Enabled");
                context.Log.Debug($"AutoPrintReport plugin is configurated as Enabled={pluginEnabled}, EventType: {context.EventType}, ");

                // Both checks must pass; the else branch runs when either fails, including when
                // the plugin is enabled but the event's option is off.
                if(pluginEnabled && CanPrint(config, context.EventType))
                {
                    context.Log.Debug($"AutoPrintReport, start to build exam report resource.");
                    Exam exam = context.Exam;
                    // The template URI comes from the "ReportTemplate" setting, and the exam's UID
                    // is bound to the template's "ExamUid" parameter.
                    UriReportSource reportSource = new UriReportSource
                    {
                        Uri = config.GetStringValue("ReportTemplate"),
                    };
                    reportSource.Parameters.Add(new Parameter("ExamUid", exam.ExamUID));
                    context.Log.Debug($"AutoPrintReport, report resource built, start to print the resource.");

                    // If printing throws, the exception leaves OnExecute before the callback below
                    // runs.
                    await PrintReport(reportSource);
                    context.Log.Info($"AutoPrintReport, successfully printed exam report.");

                } else {
                    context.Log.Info($"AutoPrintReport plugin is configurated as Disabled, skip AutoPrint.");
                }
                // Notify the end of the execution
                callback?.Invoke(null);
            } else {
                // On this path the callback is not invoked.
                context.Log.Info($"AutoPrintReport, context.Exam is null, skip AutoPrint.");

            }
        }

        /// <summary>
        /// Returns true if any flag set in eventType has its option enabled. For example,
        /// ExamUpdated|ReportPublished with only OptionsReportPublished true yields true.
        /// </summary>
        bool CanPrint(IConfiguration config, PluginEventType eventType)
        {
            var onNew = config.GetValue<bool>("Plugin.AutoExport.OptionsNewExam");
            var onUpdated = config.GetValue<bool>("Plugin.AutoExport.OptionsExamUpdated");
            var onAssigned = config.GetValue<bool>("Plugin.AutoExport.OptionsExamAssigned");
            var onReportPublished = config.GetValue<bool>("Plugin.AutoExport.OptionsReportPublished");
            bool canPrint = false;

            if (eventType.HasFlag(PluginEventType.ExamCreated) && onNew)
            {
                canPrint = true;
            }

            if (eventType.HasFlag(PluginEventType.ExamUpdated) && onUpdated)
            {
                canPrint = true;
            }

            if (eventType.HasFlag(PluginEventType.ExamAssigned) && onAssigned)
            {
                canPrint = true;
            }
            if (eventType.HasFlag(PluginEventType.ReportPublished) && onReportPublished)
            {
                canPrint = true;
            }

            return canPrint;
        }

        /// <summary>
        /// Runs on a thread-pool thread. A new PrinterSettings targets the system default printer,
        /// and StandardPrintController prints without showing a progress dialog.
        /// </summary>
        Task PrintReport(ReportSource reportSource)
        {
            return Task.Run(() =>
            {
                var printerSettings = new PrinterSettings();
                ReportProcessor reportProcessor = new ReportProcessor();
                reportProcessor.PrintController = new StandardPrintController();
                reportProcessor.PrintReport(reportSource, printerSettings);
            });
        }



    }
}
