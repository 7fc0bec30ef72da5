/*
 * Keeps a table of FibroScan devices that grows from incoming exams. At startup a handler is
 * attached to the notification service. On each exam change it passes the exam to TakeIn, which
 * inserts an active device row for a serial number not seen before. The controller lists the
 * stored devices through the registered IDeviceService. TakeIn opens a DataManagementDBContext of
 * its own from the provider resolved at startup, so it does not depend on the context injected
 * into a DeviceService instance.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Dapper.Contrib.Extensions;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Modularity;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.DataManagement;

namespace Telvevan.FibroViewLite.DS
{
    /// <summary>
    /// The FibroScan devices that the service knows (table fsconnect_device): a device is taken in, active,
    /// when its first exam arrives.
    /// </summary>
    public class DSModule : ModuleBase
    {
        public override void Load(IServiceRegister register, StartupEnvironment environment)
        {
            register.Register<IDeviceService, DeviceService>();
        }

        public override ApiRegistration ApiRegistration => new ApiRegistration
        {
            Assembly = typeof(DSModule).Assembly,
            Routes = new[]
            {
                new Route
                {
                    // With controller Device and the action taken from the path, a GET on
                    // api/device/GetAll reaches DeviceController.GetAll.
                    Name = "DS_Device",
                    RouteTemplate = "api/device/{action}",
                    Defaults = new { controller = "Device" }
                }
            }
        };

        public override void Startup(IServiceContainer container)
        {
            var provider = container.Resolve<IDBProvider>();
            var log = container.Resolve<ILogger>();
            // The handler does not await TakeIn; it hands the task to Forget with the logger. A
            // change that carries no exam reaches TakeIn as null, which returns at once.
            container.Resolve<INotificationService>().OnExamChanged +=
                (sender, e) => DeviceService.TakeIn(provider, e.ExamChange?.Exam).Forget(log);
        }
    }

    public class DeviceService : IDeviceService
    {
        private readonly IDataManagementDBContext _db;

        public DeviceService(IDataManagementDBContext db)
        {
            _db = db;
        }

        public Task<IEnumerable<Device>> GetAll() => _db.DeviceRepo.FindAllAsync();

        /// <summary>
        /// Adds the device of the exam when it is not known yet.
        /// </summary>
        public static async Task TakeIn(IDBProvider provider, Exam exam)
        {
            var serialNumber = exam?.DeviceSerialNumber;
            // An exam without a serial number (null or empty) adds no device.
            if (string.IsNullOrEmpty(serialNumber))
                return;
            using (var db = new DataManagementDBContext(provider))
            {
                // A device whose serial number is already stored is left unchanged; its model and
                // name are not updated.
                if (db.DeviceRepo.Find(d => d.SerialNumber == serialNumber) != null)
                    return;
                // The display name puts the model before the serial: model "Pro" with serial "123"
                // gives "Pro 123", and a null model gives " 123", which Trim turns into "123".
                await db.DeviceRepo.Connection.InsertAsync(new Device
                {
                    SerialNumber = serialNumber,
                    Model = exam.DeviceModel,
                    DisplayName = $"{exam.DeviceModel} {serialNumber}".Trim(),
                    Active = true
                });
            }
        }
    }

    public class DeviceController : ApiController
    {
        private readonly IDeviceService _devices;

        public DeviceController(IDeviceService devices)
        {
            _devices = devices;
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetAll() => Json(await _devices.GetAll());
    }
}
