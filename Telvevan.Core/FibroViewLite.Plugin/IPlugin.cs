using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Acl;
using Telvevan.Core.Data;

namespace Telvevan.FibroViewLite.Plugin
{
    /// <summary>
    /// Moments at which the service runs plugins; a plugin subscribes to several with |. Where the service raises
    /// a moment under another name than the plugins listen to, the two names share a value.
    /// </summary>
    [Flags]
    public enum PluginEventType
    {
        None = 0,
        ExamCreated = 1,
        ExamUpdated = 2,
        ExamAssigned = 4,
        ReportPublished = 8,
        PatientSearch = 16,
        ExamSync = 32,
        Exam_QueryDataSerivce = PatientSearch,
        Exam_FileMonitor = 128,
        Db_Added = ExamCreated,
        Service_Started = 512,
        ConfigurationChanged = 1024,
        WebLicense = 2048
    }

    public class PluginMetaData
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public PluginEventType EventType { get; set; }
        public int Order { get; set; }
        public AclEnum Acl { get; set; }
    }

    public interface IPluginMetaDataProvider
    {
        PluginMetaData Get();
    }

    /// <summary>
    /// A plugin; it hands its result to the callback: null when done or nothing found, a string for an
    /// error, or the object it made.
    /// </summary>
    public interface IPlugin
    {
        Task OnExecute(PluginContext context, Action<object> callback);
    }

    /// <summary>
    /// What one run of a plugin is given.
    /// </summary>
    public class PluginContext
    {
        public ILogger Log { get; set; }
        public IServiceContainer Container { get; set; }
        public IConfiguration Configuration { get; set; }
        public IWebClient WebClient { get; set; }
        public PluginEventType EventType { get; set; }
        public Exam Exam { get; set; }
        public IDictionary<string, object> Parameters { get; set; }
    }
}
