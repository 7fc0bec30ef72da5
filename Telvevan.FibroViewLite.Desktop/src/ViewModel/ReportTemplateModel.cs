/*
 * Describes a report template whose identity is its File value alone: models with equal File
 * compare equal and hash alike, whatever their names or language.
 */
using System;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
	public class ReportTemplateModel : IEquatable<ReportTemplateModel>
	{
		public string DisplayName { get; set; }
		public string SelectionName { get; set; }
		public string File { get; set; }
		public string Language { get; set; }

		public override bool Equals(object obj)
		{
			if (obj is ReportTemplateModel)
			{
				return Equals((ReportTemplateModel)obj);
			}
			return base.Equals(obj);
		}

		public bool Equals(ReportTemplateModel other)
        {
			return other != null && File == other.File;
        }
		public override int GetHashCode()
		{
			return File?.GetHashCode() ?? 0;
		}
	}
}
