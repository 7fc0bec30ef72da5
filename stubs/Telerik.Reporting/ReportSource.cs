// Stand-in for Telerik Reporting: a report is named by its template (UriReportSource.Uri) and its parameters.
using System.Collections.ObjectModel;

namespace Telerik.Reporting
{
    public abstract class ReportSource
    {
        public ParameterCollection Parameters { get; } = new ParameterCollection();
    }

    /// <summary>A report whose template is a file (.trdp/.trdx); a relative path is taken from the program's folder.</summary>
    public class UriReportSource : ReportSource
    {
        public string Uri { get; set; }
    }

    public class Parameter
    {
        public Parameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ParameterCollection : Collection<Parameter> { }
}
