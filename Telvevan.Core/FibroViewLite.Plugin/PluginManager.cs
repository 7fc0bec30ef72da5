/*
 * Keeps the registered plugins and runs those subscribed to an event. A plugin counts as
 * subscribed only if it implements IPluginMetaDataProvider with non-null metadata, is enabled, and
 * its EventType flags share a bit with the event. Subscribed plugins run one after another in
 * ascending Order, and each is awaited before the next starts. Each run gets a new PluginContext.
 * Exceptions are logged and swallowed, so one failing plugin does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;

namespace Telvevan.FibroViewLite.Plugin
{
    public interface IPluginManager
    {
        void RegisterPlugin(IPlugin plugin);

        /// <summary>
        /// Runs every enabled plugin subscribed to the event, by their order.
        /// </summary>
        Task ExecuteEventType(PluginEventType eventType, Exam exam = null, Action<object> callback = null, IDictionary<string, object> parameters = null);

        /// <summary>
        /// Runs the subscribed plugins by their order until one hands on a result.
        /// </summary>
        Task ExecuteFirstEventType(PluginEventType eventType, Exam exam, Action<object> callback, IDictionary<string, object> parameters);
    }

    public class PluginManager : IPluginManager
    {
        /// <summary>
        /// Guarded by locking the list itself, so plugins can be registered while an event is being
        /// run.
        /// </summary>
        private readonly List<IPlugin> _plugins = new List<IPlugin>();
        private readonly IServiceContainer _container;
        private readonly ILogger _log;

        public PluginManager(IServiceContainer container)
        {
            _container = container;
            _log = container.Resolve<ILogger>();
        }

        public void RegisterPlugin(IPlugin plugin)
        {
            lock (_plugins)
                _plugins.Add(plugin);
        }

        public async Task ExecuteEventType(PluginEventType eventType, Exam exam = null, Action<object> callback = null, IDictionary<string, object> parameters = null)
        {
            // Subscribed returns a copy, so a plugin registered during this loop does not run for
            // this event.
            foreach (var plugin in Subscribed(eventType))
                await Execute(plugin, eventType, exam, callback, parameters);
        }

        public async Task ExecuteFirstEventType(PluginEventType eventType, Exam exam, Action<object> callback, IDictionary<string, object> parameters)
        {
            foreach (var plugin in Subscribed(eventType))
            {
                // Any call of the callback counts, null included, but only if it happens before
                // OnExecute's task completes. A plugin that calls back and then throws still ends
                // the loop.
                var called = false;
                await Execute(plugin, eventType, exam, r => { called = true; callback?.Invoke(r); }, parameters);
                if (called)
                    return;
            }
        }

        private IEnumerable<IPlugin> Subscribed(PluginEventType eventType)
        {
            lock (_plugins)
            {
                // Example: metadata flags ExamCreated|ReportPublished (1|8 = 9) match
                // ReportPublished (9 & 8 = 8) but not ExamUpdated (9 & 2 = 0). The event None
                // matches no plugin. OrderBy is stable, so plugins with equal Order keep their
                // registration order. Get() is called anew on every lookup.
                return _plugins
                    .Select(p => new { Plugin = p, Meta = (p as IPluginMetaDataProvider)?.Get() })
                    .Where(p => p.Meta != null && p.Meta.Enabled && (p.Meta.EventType & eventType) != 0)
                    .OrderBy(p => p.Meta.Order)
                    .Select(p => p.Plugin)
                    .ToList();
            }
        }

        private async Task Execute(IPlugin plugin, PluginEventType eventType, Exam exam, Action<object> callback, IDictionary<string, object> parameters)
        {
            // Configuration and WebClient are resolved for each run. A caller's parameters
            // dictionary is shared by every plugin of one call. When none is given, each plugin
            // gets its own empty dictionary, so plugins never see null.
            var context = new PluginContext
            {
                Log = _log,
                Container = _container,
                Configuration = _container.Resolve<IConfiguration>(),
                WebClient = _container.Resolve<IWebClient>(),
                EventType = eventType,
                Exam = exam,
                Parameters = parameters ?? new Dictionary<string, object>()
            };
            try
            {
                await plugin.OnExecute(context, callback);
            }
            catch (Exception e)
            {
                // The error is logged with the plugin's type name and the event, and is not
                // rethrown.
                _log.Error($"Plugin {plugin.GetType().Name} failed on {eventType}.", e);
            }
        }
    }
}
