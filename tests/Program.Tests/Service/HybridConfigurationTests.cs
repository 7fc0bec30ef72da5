using System.IO;
using Newtonsoft.Json.Linq;
using Telvevan.Core;
using Xunit;

namespace Program.Tests.Service
{
    public class HybridConfigurationTests
    {
        [Fact]
        public void MachineValuesStandOverTheDefaultsAndSaveWritesOnlyTheMachineFile()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var defaults = Path.Combine(folder, "config.json");
            var machine = Path.Combine(folder, "conf", "config.json");
            File.WriteAllText(defaults, "{ \"Server\": { \"Port\": 1, \"Name\": \"default\" } }");
            Directory.CreateDirectory(Path.GetDirectoryName(machine));
            File.WriteAllText(machine, "{ \"Server\": { \"Port\": 2 } }");

            var config = new HybridConfiguration(machine, defaults);
            Assert.Equal(2, config.GetValue<int>("Server.Port"));
            Assert.Equal("default", config.GetStringValue("Server.Name"));

            config.SetValue("Server.Db.Type", "MySql");
            config.Save();
            var saved = JObject.Parse(File.ReadAllText(machine));
            Assert.Equal("MySql", (string)saved.SelectToken("Server.Db.Type"));
            Assert.Null(saved.SelectToken("Server.Name"));
            Assert.Equal("MySql", new HybridConfiguration(machine, defaults).GetStringValue("Server.Db.Type"));
            Assert.DoesNotContain("Db", File.ReadAllText(defaults));
        }
    }
}
