// Stand-in for Telerik UI for WPF: RadScheduleView as a list of the appointments in its visible range, with the
// appointment, resource and dialog types the desktop (Telvevan.FibroViewLite.Desktop) uses. The day/week grid of the real control is not drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.ScheduleView;

namespace Telerik.Windows.Controls.ScheduleView
{
    public class DateSpan
    {
        public DateSpan(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; }
        public DateTime End { get; }
    }

    public class Resource
    {
        public Resource(string resourceName, string resourceType)
        {
            ResourceName = resourceName;
            ResourceType = resourceType;
        }

        public string ResourceName { get; set; }
        public string ResourceType { get; set; }
        public string DisplayName { get; set; }

        public override string ToString() => DisplayName ?? ResourceName;
    }

    public class ResourceType
    {
        public ResourceType(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public ObservableCollection<Resource> Resources { get; } = new ObservableCollection<Resource>();
    }

    public class ResourceTypeCollection : ObservableCollection<ResourceType>
    {
        public ResourceTypeCollection(params ResourceType[] resourceTypes) : base(resourceTypes) { }
    }

    public class Appointment
    {
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public ObservableCollection<Resource> Resources { get; } = new ObservableCollection<Resource>();

        /// <summary>A plain appointment with this one's subject, times and resources.</summary>
        public Appointment Copy()
        {
            var copy = new Appointment();
            copy.CopyFrom(this);
            return copy;
        }

        public void CopyFrom(Appointment other)
        {
            Subject = other.Subject;
            Start = other.Start;
            End = other.End;
            Resources.Clear();
            foreach (var r in other.Resources) Resources.Add(r);
        }

        public override string ToString() =>
            $"{Start:HH:mm}-{End:HH:mm}  {Subject}  {string.Join(", ", Resources.Select(r => r.ToString()))}";
    }

    public class Occurrence
    {
        public Occurrence(Appointment appointment)
        {
            Appointment = appointment;
        }

        public Appointment Appointment { get; }
    }
}

namespace Telerik.Windows.Controls
{
    public class AppointmentDialogViewModel
    {
        public AppointmentDialogViewModel(Occurrence occurrence)
        {
            Occurrence = occurrence;
        }

        public Occurrence Occurrence { get; }
    }

    public class ShowDialogEventArgs : EventArgs
    {
        public ShowDialogEventArgs(object dialogViewModel)
        {
            DialogViewModel = dialogViewModel;
        }

        public object DialogViewModel { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>Lists the appointments of AppointmentsSource that fall in VisibleRange (one day from today by
    /// default). Whenever VisibleRange changes, VisibleRangeChangedCommand runs with it. A double click opens the
    /// appointment dialog through ShowDialog: for the clicked appointment, or for a new 15-minute appointment of
    /// the source's item type at the next quarter hour of the visible range's first day.</summary>
    public class RadScheduleView : ListBox
    {
        public static readonly DependencyProperty AppointmentsSourceProperty = DependencyProperty.Register(nameof(AppointmentsSource),
            typeof(IEnumerable), typeof(RadScheduleView), new PropertyMetadata(null, OnAppointmentsSourceChanged));
        /// <summary>
        /// Only stored here; Telerik's control offers these resources in its appointment dialog.
        /// </summary>
        public static readonly DependencyProperty ResourceTypesSourceProperty = DependencyProperty.Register(nameof(ResourceTypesSource),
            typeof(IEnumerable), typeof(RadScheduleView));
        public static readonly DependencyProperty SelectedAppointmentProperty = DependencyProperty.Register(nameof(SelectedAppointment),
            typeof(object), typeof(RadScheduleView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadScheduleView)d).SelectedItem = e.NewValue));
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(nameof(VisibleRange),
            typeof(DateSpan), typeof(RadScheduleView), new PropertyMetadata(null, (d, e) => ((RadScheduleView)d).OnVisibleRangeChanged()));
        public static readonly DependencyProperty VisibleRangeChangedCommandProperty = DependencyProperty.Register(nameof(VisibleRangeChangedCommand),
            typeof(ICommand), typeof(RadScheduleView), new PropertyMetadata(null, (d, e) => ((RadScheduleView)d).OnVisibleRangeChanged()));

        public RadScheduleView()
        {
            VisibleRange = new DateSpan(DateTime.Today, DateTime.Today.AddDays(1));
            SelectionChanged += (s, e) => SelectedAppointment = SelectedItem;
        }

        public event EventHandler<ShowDialogEventArgs> ShowDialog;

        public IEnumerable AppointmentsSource { get => (IEnumerable)GetValue(AppointmentsSourceProperty); set => SetValue(AppointmentsSourceProperty, value); }
        public IEnumerable ResourceTypesSource { get => (IEnumerable)GetValue(ResourceTypesSourceProperty); set => SetValue(ResourceTypesSourceProperty, value); }
        public object SelectedAppointment { get => GetValue(SelectedAppointmentProperty); set => SetValue(SelectedAppointmentProperty, value); }
        public DateSpan VisibleRange { get => (DateSpan)GetValue(VisibleRangeProperty); set => SetValue(VisibleRangeProperty, value); }
        public ICommand VisibleRangeChangedCommand { get => (ICommand)GetValue(VisibleRangeChangedCommandProperty); set => SetValue(VisibleRangeChangedCommandProperty, value); }

        private static void OnAppointmentsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (RadScheduleView)d;
            if (e.OldValue is INotifyCollectionChanged oldSource) oldSource.CollectionChanged -= view.OnAppointmentsChanged;
            if (e.NewValue is INotifyCollectionChanged newSource) newSource.CollectionChanged += view.OnAppointmentsChanged;
            view.ShowRange();
        }

        private void OnAppointmentsChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowRange();

        private void OnVisibleRangeChanged()
        {
            ShowRange();
            var range = VisibleRange;
            if (range != null && VisibleRangeChangedCommand?.CanExecute(range) == true) VisibleRangeChangedCommand.Execute(range);
        }

        private void ShowRange()
        {
            var range = VisibleRange;
            ItemsSource = AppointmentsSource?.OfType<Appointment>()
                .Where(a => range == null || (a.Start < range.End && a.End > range.Start))
                .OrderBy(a => a.Start).ToList();
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var item = ItemsControl.ContainerFromElement(this, e.OriginalSource as DependencyObject) as ListBoxItem;
            var appointment = item?.Content as Appointment ?? NewAppointment();
            var args = new ShowDialogEventArgs(new AppointmentDialogViewModel(new Occurrence(appointment)));
            // No dialog of its own follows and Cancel is never read, unlike Telerik's control,
            // which opens its edit dialog unless a handler sets Cancel.
            ShowDialog?.Invoke(this, args);
        }

        private Appointment NewAppointment()
        {
            var itemType = AppointmentsSource?.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0]).FirstOrDefault(t => typeof(Appointment).IsAssignableFrom(t));
            var appointment = (Appointment)Activator.CreateInstance(itemType ?? typeof(Appointment));
            var day = VisibleRange?.Start.Date ?? DateTime.Today;
            var now = DateTime.Now.TimeOfDay;
            // Telerik's control starts a new appointment at the double-clicked slot; with no grid
            // here, the time rounds up to the quarter hour, e.g. 10:07 gives 10:15, while 10:00
            // stays 10:00.
            appointment.Start = day.AddMinutes(Math.Ceiling(now.TotalMinutes / 15) * 15);
            appointment.End = appointment.Start.AddMinutes(15);
            return appointment;
        }
    }
}
