using Telvevan.Core;
using Telvevan.FibroViewLite.Plugin;
using System;
using System.Threading.Tasks;

namespace ESCloudPlugin
{
    /// <summary>
    /// Plugin to Syncrionize exam results to ESCloud
    /// </summary>
    public class ESCloudSyncExam : IPlugin, IPluginMetaDataProvider
    {
        /// <summary>
        /// Returns meta data of this plugin
        /// </summary>
        public static PluginMetaData Meta
        {
            get
            {
                return new PluginMetaData
                {
                    ID = "ESCloudSyncExam",
                    Description = "Syncronize exam with ES Cloud",
                    Enabled = true,
                    EventType = PluginEventType.ExamSync
                };
            }
        }

        /// <summary>
        /// Returns meta data of this plugin
        /// </summary>
        public PluginMetaData Get()
        {
            return Meta;
        }

        /// <summary>
        /// Start function when the plugin executes
        /// Calls the upload url given in the parameters
        /// </summary>
        /// <param name="context">Interface that hold data and services for a specific execution of the plugin</param>
        /// <param name="callback">Action listener called when the plugin's execution is done</param>        
        public async Task OnExecute(PluginContext context, Action<object> callback)
        {
            // When the plugin is disabled it returns without invoking the callback.
            if (!context.Configuration.GetValue<bool>("Plugin.ESCloud.Enabled"))
            {
                return;
            }

            //check upload url
            if (context.Parameters.TryGetValue("uploadUrl", out object url))
            {
                // The parameter must be a string or the cast throws, and the whole response,
                // errors included, goes to the callback unchecked.
                var response = await context.WebClient.Get<object>((string) url);
                callback?.Invoke(response);
            }
        }
    }
}
