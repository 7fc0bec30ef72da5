using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Logging;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using Xunit;

namespace Program.Tests.Desktop
{
    // The exam shown in the desktop's exam list, over the services its view model takes from the container.
    public class ExamViewModelTests
    {
        // An exam's view model updated with another exam names the patient of that exam's worklist.
        [Fact]
        public void UpdateShowsTheNewExamsPatient()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(folder, "config.json"), "{}");
            var services = new Services
            {
                [typeof(IConfiguration)] = new HybridConfiguration(Path.Combine(folder, "machine.json"), Path.Combine(folder, "config.json")),
                [typeof(ILogger)] = new ESLogger(LogManager.GetLogger("test")),
                [typeof(IServiceManager)] = new ServiceManager(null, null),
            };
            Exam Exam(string lastName) => new Exam { Worklist = new Worklist { Patient = new Patient { FirstName = "Li", LastName = lastName } } };
            var exam = new ExamViewModel(services, Exam("Wang"));

            exam.Update(Exam("Zhao"), null);
            Assert.Equal("Li Zhao", exam.PatientName);
        }

        private class Services : Dictionary<Type, object>, IServiceContainer
        {
            public T Resolve<T>(params NamedParameter[] parameters) => TryGetValue(typeof(T), out var service) ? (T)service : default(T);

            public bool TryResolveNamed<T>(string name, out T service) where T : class => (service = null) != null;
        }
    }
}
