/*
 * Works out how many historical exams fit across the chart and which horizontal slice of them is
 * shown. A positive AvailableWidth sets MaxSize. CalcuateSelection then reads Width to clamp the
 * exam count into Size. From Size and the selected exam's position, it sets the pan mode, the zoom
 * factor and the normalized SelectionStart and SelectionEnd window. Changing SelectedExam reruns
 * the same calculation, and the width and MaxSize are kept in static fields that every instance
 * shares.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls.ChartView;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    /// <summary>
    /// Historical exam data viewmodel.
    /// </summary>
    public class HistoricalExamChartViewModel : ViewModelBase
    {
        /// <summary>
        /// Each exam label is budgeted 80 units of width and the Y axis 60; CalcuateMaxSize uses
        /// both to count how many exams fit.
        /// </summary>
        private const double LabelCalcuateWidth = 80;
        private const double YAxisCalcuateWidth = 60;
        /// <summary>
        /// Lower bound for both MaxSize and Size, so the visible window never has fewer than three
        /// exam slots.
        /// </summary>
        private const int MinSize = 3;

        /// <summary>
        /// Static, so a width set through one instance also changes the AvailableWidth, MaxSize and
        /// Width seen by every other instance.
        /// </summary>
        private static double _availableWidth;
        private static int _maxSize;
        private Collection<HistoricalExamViewModel> _historicalExams;
        private Collection<HistoricalExamViewModel> _y1AxisData;
        private Collection<HistoricalExamViewModel> _y2AxisData;
        private Collection<HistoricalExamViewModel> _y3AxisData;
        private ExamViewModel _selectedExam;
        private bool _showHistoricalExamChart;
        private ChartPanZoomMode _chartPanZoomMode;
        private Size _historicalExamsChartZoom;
        private double _selectionStart;
        private double _selectionEnd;

        public double AvailableWidth
        {
            get { return _availableWidth; }
            set
            {
                // Zero or negative widths are ignored and MaxSize keeps its last value, but the
                // change notification is still raised.
                if (value > 0)
                {
                    _availableWidth = value;
                    CalcuateMaxSize();
                }

                OnPropertyChanged(nameof(AvailableWidth));
            }
        }

        public int MaxSize
        {
            get { return _maxSize; }
            set { _maxSize = value; }
        }

        /// <summary>
        /// Number of exam slots in the visible window; it is set only as a side effect of reading
        /// Width, and is at least MinSize afterwards.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Historical exam chart visable.
        /// </summary>
        public bool IsHistoricalExamChartVisable
        {
            get { return _showHistoricalExamChart; }
            set
            {
                _showHistoricalExamChart = value;

                OnPropertyChanged(nameof(IsHistoricalExamChartVisable));
            }
        }

        public ChartPanZoomMode ChartPanZoomMode
        {
            get => _chartPanZoomMode;
            set
            {
                _chartPanZoomMode = value;
                OnPropertyChanged(nameof(ChartPanZoomMode));
            }
        }

        public Size HistoricalExamsChartZoom
        {
            get => _historicalExamsChartZoom;
            set
            {
                _historicalExamsChartZoom = value;
                OnPropertyChanged(nameof(HistoricalExamsChartZoom));
            }
        }

        /// <summary>
        /// List of historicalExam models
        /// </summary>
        public Collection<HistoricalExamViewModel> HistoricalExams
        {
            get { return _historicalExams; }
            set
            {
                // Replacing the list does not recompute Size or the selection window; in this
                // class that happens only through SelectedExam or a positive AvailableWidth.
                _historicalExams = value;
                OnPropertyChanged(nameof(HistoricalExams));
            }
        }

        public Collection<HistoricalExamViewModel> Y1AxisData
        {
            get { return _y1AxisData; }
            set
            {
                _y1AxisData = value;
                OnPropertyChanged(nameof(Y1AxisData));
            }
        }

        public Collection<HistoricalExamViewModel> Y2AxisData
        {
            get { return _y2AxisData; }
            set
            {
                _y2AxisData = value;
                OnPropertyChanged(nameof(Y2AxisData));
            }
        }

        public Collection<HistoricalExamViewModel> Y3AxisData
        {
            get { return _y3AxisData; }
            set
            {
                _y3AxisData = value;
                OnPropertyChanged(nameof(Y3AxisData));
            }
        }
        public double SelectionStart
        {
            get { return _selectionStart; }
            set
            {
                // Notifying only on a real change avoids repeat notifications when
                // CalcuateSelection writes the same normalized value again.
                if (_selectionStart != value)
                {
                    _selectionStart = value;
                    OnPropertyChanged(nameof(SelectionStart));
                }
            }
        }

        public double SelectionEnd
        {
            get { return _selectionEnd; }
            set
            {
                if (_selectionEnd != value)
                {
                    _selectionEnd = value;
                    OnPropertyChanged(nameof(SelectionEnd));
                }
            }
        }

        /// <summary>
        /// Reading this clamps the exam count into the range MinSize to MaxSize and stores it in
        /// Size, then returns AvailableWidth; for example 12 exams with MaxSize 5 give Size 5, and
        /// 1 exam gives Size 3.
        /// </summary>
        public double Width
        {
            get
            {
                var size = HistoricalExams.Count;
                if (size >= MaxSize)
                {
                    size = MaxSize;
                }

                if (size < MinSize)
                {
                    size = MinSize;
                }
                
                Size = size;

                return AvailableWidth;
            }
        }

        public ExamViewModel SelectedExam
        {
            get => _selectedExam;
            set
            {
                // The window is recomputed before SelectedExam is announced, so the selection
                // values already match the new exam when bindings react.
                if (_selectedExam != value)
                {
                    _selectedExam = value;
                    CalcuateSelection();

                    OnPropertyChanged(nameof(SelectedExam));
                }
            }
        }

        public HistoricalExamChartViewModel(IServiceContainer container)
            : base(container)
        {
            // The collections start empty rather than null because Width and CalcuateSelection
            // read HistoricalExams.Count without a null check.
            ChartPanZoomMode = ChartPanZoomMode.None;

            HistoricalExams = new Collection<HistoricalExamViewModel>();
            Y1AxisData = new Collection<HistoricalExamViewModel>();
            Y2AxisData = new Collection<HistoricalExamViewModel>();
            Y3AxisData = new Collection<HistoricalExamViewModel>();
        }

        private void CalcuateMaxSize()
        {
            // Example: a width of 500 gives Floor((500 - 60) / 80) = Floor(5.5) = 5 exams; 200
            // gives 1, which the next check raises to 3.
            var historicalExamsMaxSize = Convert.ToInt32(Math.Floor((AvailableWidth - YAxisCalcuateWidth) / LabelCalcuateWidth));

            if (historicalExamsMaxSize < 3)
                MaxSize = 3;
            else
                MaxSize = historicalExamsMaxSize;

            // A new MaxSize can change Size, so the selection window is recomputed and Width is
            // announced again.
            CalcuateSelection();

            OnPropertyChanged("Width");
        }

        /// <summary>
        /// No SelectedExam yet, or an exam that is not in the list, gives index -1, which moves
        /// the window to the left edge.
        /// </summary>
        private void CalcuateSelection()
        {
            // The selected exam is a different type from the list items, so its position is found
            // by matching each item's ExamUID against its UID.
            var selectedValue = HistoricalExams.FirstOrDefault(x => x.ExamUID == SelectedExam?.UID);
            var selectedIndex = HistoricalExams.IndexOf(selectedValue);

            int currentPos = selectedIndex;
            // Reading Width updates Size.
            _ = Width;
            // When every exam fits, panning is switched off and the full range 0 to 1 is shown at
            // zoom 1.
            if (HistoricalExams.Count <= Size)
            {
                ChartPanZoomMode = ChartPanZoomMode.None;
                HistoricalExamsChartZoom = new Size(1, 1);
                SelectionStart = 0;
                SelectionEnd = 1;

                return;
            }

            ChartPanZoomMode = ChartPanZoomMode.Horizontal;
            // Here new Size builds the WPF Size struct, not the int Size property; the zoom factor
            // is how many window widths the whole list spans, so 10 exams with Size 4 give 2.5.
            HistoricalExamsChartZoom = new Size((double)HistoricalExams.Count / Size, 1);

            // The window starts at the selected exam unless that would run past the end, in which
            // case it is pinned to the last Size exams; with 10 exams and Size 4, index 2 gives 2
            // to 6 and index 8 gives 6 to 10.
            var selectionStart = currentPos < HistoricalExams.Count - Size ? currentPos : HistoricalExams.Count - Size;
            var selectionEnd = currentPos < HistoricalExams.Count - Size ? currentPos + Size : HistoricalExams.Count;

            // Dividing by the count maps the window into the 0 to 1 range, so the two examples
            // above become 0.2 to 0.6 and 0.6 to 1.0.
            SelectionStart = (double)selectionStart / HistoricalExams.Count;
            SelectionEnd = (double)selectionEnd / HistoricalExams.Count;
        }
    }
}
