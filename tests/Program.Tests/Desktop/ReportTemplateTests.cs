using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Telvevan.Core;
using Telvevan.Core.Logging;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using Xunit;

namespace Program.Tests.Desktop
{
    // The desktop's report templates, through its ReportTemplateManager over the
    // desktop's settings file: a template added without save stays out of the settings, one added with save and a
    // removal are written to them.
    public class ReportTemplateTests
    {
        [Fact]
        public void TemplatesReachTheSettingsOnlyWhenSavedOrRemoved()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var machine = Path.Combine(folder, "machine.json");
            var defaults = Path.Combine(folder, "config.json");
            File.WriteAllText(defaults, "{ \"ReportTemplatesSource\": [] }");
            IList<ReportTemplateModel> Saved() => new HybridConfiguration(machine, defaults).GetValue<IList<ReportTemplateModel>>("ReportTemplatesSource");
            var manager = new ReportTemplateManager(new HybridConfiguration(machine, defaults), new ESLogger(LogManager.GetLogger("test")));
            int changes = 0;
            manager.Changed += (s, e) => changes++;

            manager.Add(new ReportTemplateModel { DisplayName = "Liver", File = "liver.trdp" });
            Assert.Single(manager.GetReportTemplates());
            Assert.Empty(Saved());

            manager.Add(new ReportTemplateModel { DisplayName = "Spleen", File = "spleen.trdp", Language = "en-US" }, save: true);
            Assert.Equal(new[] { "liver.trdp", "spleen.trdp" }, Saved().Select(t => t.File));

            // Templates are the same when their files are.
            manager.Remove(new ReportTemplateModel { File = "liver.trdp" });
            var saved = Assert.Single(Saved());
            Assert.Equal("Spleen", saved.DisplayName);
            Assert.Equal("en-US", saved.Language);
            Assert.Equal(3, changes);
        }

        // A template without a file, or a comparison with null, is no error.
        [Fact]
        public void TemplatesCompareWithNullAndWithoutFile()
        {
            Assert.False(new ReportTemplateModel { File = "liver.trdp" }.Equals((ReportTemplateModel)null));
            Assert.Equal(new ReportTemplateModel().GetHashCode(), new ReportTemplateModel { DisplayName = "Liver" }.GetHashCode());
        }
    }
}
