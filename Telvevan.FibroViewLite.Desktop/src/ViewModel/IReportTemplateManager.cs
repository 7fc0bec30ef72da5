/*
 * Defines how report templates are added, listed and removed, with a Changed event that callers
 * can subscribe to.
 */
using System;
using System.Collections.Generic;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public interface IReportTemplateManager
    {
        void Add(ReportTemplateModel template, bool save = false);

        IEnumerable<ReportTemplateModel> GetReportTemplates();

        void Remove(ReportTemplateModel template);

        event EventHandler Changed;
    }
}
