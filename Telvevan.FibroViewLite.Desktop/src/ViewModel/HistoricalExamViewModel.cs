/*
 * Holds one row of a patient's exam history: its identifiers, date and median measurements, with
 * "-" text for values that are zero, and a flag telling whether this row is the exam selected in
 * the owning ExamReportDetailViewModel.
 */
using System;
using Telvevan.Core;
using Telvevan.Core.Presentation;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class HistoricalExamViewModel : ViewModelBase
    {
        ExamReportDetailViewModel _examReportDetailViewModel;

        public HistoricalExamViewModel Self => this;

        public string ExamUID { get; set; }

        public string PatientID { get; set; }

        public DateTimeOffset? Date { get; set; }

        public int CAPMedian { get; set; }

        public double StiffnessMedian { get; set; }

        public double SpleenStiffnessMedian { get; set; }

        /// <summary>
        /// Zero counts as not measured, for example CAPMedian 0 gives "-" and 250 gives "250".
        /// </summary>
        public string CAPMedianText => CAPMedian != 0 ? CAPMedian.ToString() : "-";

        public string StiffnessMedianText => StiffnessMedian != 0 ? StiffnessMedian.ToString() : "-";

        public string SpleenStiffnessMedianText => SpleenStiffnessMedian != 0 ? SpleenStiffnessMedian.ToString() : "-";

        /// <summary>
        /// Computed on each read; when nothing is selected it is true only if ExamUID is also null.
        /// </summary>
        public bool IsCurrent => _examReportDetailViewModel.SelectedExam?.UID == ExamUID;

        /// <summary>
        /// A row counts as a spleen exam only when it has a nonzero spleen stiffness median.
        /// </summary>
        public bool IsSpleenExam => SpleenStiffnessMedian != 0;

        public HistoricalExamViewModel(IServiceContainer container, ExamReportDetailViewModel examReportDetailViewModel) : base(container)
        {
            _examReportDetailViewModel = examReportDetailViewModel;
        }
    }
}
