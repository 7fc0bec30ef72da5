/*
 * Keeps an in-memory list of report templates loaded from configuration under one key, and lets
 * callers read, add and remove entries. The list is written back to configuration on every removal
 * and on an add only when asked, and Changed is raised after each change that does not throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvevan.Core;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
	public class ReportTemplateManager : IReportTemplateManager
	{
		#region Attribute
		private const string ConfigKey = "ReportTemplatesSource";
		private ILogger _log;
		private IConfiguration _config;
		private IList<ReportTemplateModel> _templates;
		#endregion


		public event EventHandler Changed;

		#region Constructor
		public ReportTemplateManager(IConfiguration conf, ILogger log)
		{
			_config = conf ?? throw new ArgumentNullException(nameof(conf));
			_log = log ?? throw new ArgumentNullException(nameof(log));
			// Can come back null; the other methods treat a null list as empty.
			_templates = _config.GetValue<IList<ReportTemplateModel>>(ConfigKey);
		}
		#endregion


		#region IReportTemplateManager
		public IEnumerable<ReportTemplateModel> GetReportTemplates()
        {
			return _templates ?? Enumerable.Empty<ReportTemplateModel>();
        }

		public void Add(ReportTemplateModel template, bool save = false)
		{
			try
			{
				var templates = _templates ?? new List<ReportTemplateModel>();
				templates.Add(template);
				if (save)
				{
					// Saving runs before _templates is assigned and Changed fires, so a save that
					// throws is logged and no event is raised.
					SaveTemplates(templates);
				}
				_templates = templates;
				Changed?.Invoke(this, new EventArgs());
			}
			catch (Exception ex)
			{
				_log.Error(ex);
            }
		}
		public void Remove(ReportTemplateModel template)
		{
            try
            {
				// Matching goes through ReportTemplateModel.Equals, which compares only File, so
				// an entry with the same File path is removed even if its names differ.
				if (_templates != null && _templates.Contains(template))
				{
					_templates.Remove(template);
					// Unlike Add, removal always persists.
					SaveTemplates(_templates);
					Changed?.Invoke(this, new EventArgs());
				}
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}
		#endregion


		#region Service
		private void SaveTemplates(IList<ReportTemplateModel> templates)
		{
			_config.SetValue(ConfigKey, templates);
			_config.Save();
		}
		#endregion
	}
}
