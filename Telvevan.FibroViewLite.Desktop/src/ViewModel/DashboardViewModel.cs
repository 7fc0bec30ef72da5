/*
 * Dashboard container that resolves the exam-info and statistics view models from its own service
 * container and exposes them as properties. Each child loads its own data, and OnViewLoaded here
 * adds nothing beyond the base.
 */
using Telvevan.Core;
using Telvevan.Core.Presentation;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class DashboardViewModel : ViewModelBase
    {
        private IChildWindowService _childWindowService;

        public DashboardExamInfoViewModel DashboardExamInfoViewModel { get; set; }

        public DashboardStatisticViewModel DashboardStatisticViewModel { get; set; }

        public DashboardViewModel(IServiceContainer scope):base(scope)
        {
            _childWindowService = scope.Resolve<IChildWindowService>();

            // By the time Resolve returns, each child's constructor has run and subscribed it to
            // connection and exam-change events.
            this.DashboardExamInfoViewModel = scope.Resolve<DashboardExamInfoViewModel>();
            this.DashboardStatisticViewModel = scope.Resolve<DashboardStatisticViewModel>();
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
        }
    }
}
