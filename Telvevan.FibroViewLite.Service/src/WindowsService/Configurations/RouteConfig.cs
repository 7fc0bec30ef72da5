/*
 * Registers the service's HTTP routes on a Web API HttpConfiguration, then replaces all media
 * formatters with one JSON formatter. Each route ties a fixed URL template to one controller and
 * action through its defaults, so the URL shape decides which method runs. Routes are tried in the
 * order added and the first matching template wins, so order matters where templates overlap.
 * Route names must be unique, so calling RegisterRoutes twice on the same configuration makes the
 * route collection reject the repeated names.
 */
using Newtonsoft.Json;
using System.Web.Http;
using System.Net.Http.Formatting;

namespace Telvevan.FibroViewLite.WindowsService.Configurations
{
    /// <summary>
    /// Holds only the static RegisterRoutes and keeps no state.
    /// </summary>
    class RouteConfig
    {
        /// <summary>
        /// Changes the given configuration in place; config is dereferenced at once, so it must not
        /// be null.
        /// </summary>
        public static void RegisterRoutes(HttpConfiguration config)
        {// Routes in prefix, for UI client
            // By Web API convention the controller value drops the Controller suffix, so "AppApi"
            // selects AppApiController and the action value picks the method by name. A request to
            // /ping therefore runs Ping.
            config.Routes.MapHttpRoute(
                name: "ping",
                routeTemplate: "ping",
                defaults: new { controller = "AppApi", action = "Ping" }
            );
            config.Routes.MapHttpRoute(
                name: "appinfo",
                routeTemplate: "appinfo",
                defaults: new { controller = "AppApi", action = "GetAppInfo" }
            );
            config.Routes.MapHttpRoute(
                name: "licenseraw",
                routeTemplate: "licenseraw",
                defaults: new { controller = "AppApi", action = "GetLicenseRaw" }
            );
            // GetLicenseInfo is marked HttpGet, so only GET requests to /licenseinfo reach it.
            config.Routes.MapHttpRoute(
                name: "licenseinfo",
                routeTemplate: "licenseinfo",
                defaults: new { controller = "AppApi", action = "GetLicenseInfo" }
            );
            // Verb attributes still apply after routing. SetLicense is marked HttpPost only, so a
            // GET to /setlicense matches this route but finds no action to run.
            config.Routes.MapHttpRoute(
                name: "setlicense",
                routeTemplate: "setlicense",
                defaults: new { controller = "AppApi", action = "SetLicense" }
            );

            #region Exam
            // {id} is optional, so both exambyid/5 and a bare exambyid match. With no segment,
            // route data carries no id for GetById.
            config.Routes.MapHttpRoute(
                name: "exambyid",
                routeTemplate: "exambyid/{id}",
                defaults: new { controller = "ExamApi", action = "GetById", id = RouteParameter.Optional }
            );
            // Shares the GetById action with exambyid but has no id segment, so route data never
            // supplies an id here.
            config.Routes.MapHttpRoute(
                name: "exambyids",
                routeTemplate: "exambyids",
                defaults: new { controller = "ExamApi", action = "GetById" }
            );
            // Route values bind to action parameters by name, so GetByPatientCode needs a
            // parameter named code. Renaming either side breaks the binding.
            config.Routes.MapHttpRoute(
                name: "exambypatientcode",
                routeTemplate: "exambypatientcode/{code}",
                defaults: new { controller = "ExamApi", action = "GetByPatientCode", code = RouteParameter.Optional }
            );
            // historicalexamsbypatient/12 runs GetHistoricalExamsByPatient with id "12", which the
            // binder converts to the parameter's type.
            config.Routes.MapHttpRoute(
                name: "historicalexamsbypatient",
                routeTemplate: "historicalexamsbypatient/{id}",
                defaults: new { controller = "ExamApi", action = "GetHistoricalExamsByPatient", id = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "exambypatient",
                routeTemplate: "exambypatient/{id}",
                defaults: new { controller = "ExamApi", action = "GetByPatient", id = RouteParameter.Optional }
            );
            // exambystudy/7 gives GetByStudy the id "7"; a bare exambystudy reaches it with no id.
            config.Routes.MapHttpRoute(
                name: "exambystudy",
                routeTemplate: "exambystudy/{id}",
                defaults: new { controller = "ExamApi", action = "GetByStudy", id = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "examquery",
                routeTemplate: "examquery",
                defaults: new { controller = "ExamApi", action = "Query" }
            );
            config.Routes.MapHttpRoute(
                name: "searchexam",
                routeTemplate: "searchexam",
                defaults: new { controller = "ExamApi", action = "Search" }
            );
            // filename has no default, so uploadexamfile without a last segment matches no route,
            // and the filename value is that whole segment.
            config.Routes.MapHttpRoute(
                name: "uploadexamfile",
                routeTemplate: "uploadexamfile/{filename}",
                defaults: new { controller = "ExamApi", action = "UploadExamFile" }
            );
            config.Routes.MapHttpRoute(
                name: "fussyquery",
                routeTemplate: "fussyquery",
                defaults: new { controller = "ExamApi", action = "FussyQuery" }
            );

            // The template is spelled exambydevicce, so clients must use that exact path. sn is
            // required and binds to a parameter named sn.
            config.Routes.MapHttpRoute(
                name: "exambydevicce",
                routeTemplate: "exambydevicce/{sn}",
                defaults: new { controller = "ExamApi", action = "GetByDevice" }
            );

			config.Routes.MapHttpRoute(
                name: "allexams",
                routeTemplate: "allexams",
                defaults: new { controller = "ExamApi", action = "GetAll" }
            );
            // Both segments are required: assign/abc/42 gives AssignPatient examuid "abc" and
            // patientid "42", while assign/abc matches nothing.
            config.Routes.MapHttpRoute(
                name: "assign",
                routeTemplate: "assign/{examuid}/{patientid}",
                defaults: new { controller = "ExamApi", action = "AssignPatient" }
            );
            config.Routes.MapHttpRoute(
                name: "createexam",
                routeTemplate: "createexam",
                defaults: new { controller = "ExamApi", action = "Create" }
            );
            // Unlike exambyid, the id here has no default, so a bare deleteexam matches no route.
            config.Routes.MapHttpRoute(
                name: "deleteexam",
                routeTemplate: "deleteexam/{id}",
                defaults: new { controller = "ExamApi", action = "Delete" }
            );
            // updateexam and updatecomment take no route values, so their input comes only from
            // the request, which the JSON-only formatter set below must be able to read.
            config.Routes.MapHttpRoute(
                name: "updateexam",
                routeTemplate: "updateexam",
                defaults: new { controller = "ExamApi", action = "Update" }
            );
            config.Routes.MapHttpRoute(
                name: "updatecomment",
                routeTemplate: "updatecomment",
                defaults: new { controller = "ExamApi", action = "UpdateComment" }
            );
            #endregion

            #region Patient
            // Patient routes mirror the exam routes: optional id or code on the lookups, literal
            // paths for queries and writes.
            config.Routes.MapHttpRoute(
                name: "patientbyid",
                routeTemplate: "patientbyid/{id}",
                defaults: new { controller = "PatientApi", action = "GetById", id = RouteParameter.Optional }
            );
            // GetByIds gets a literal path with no segments, so any ids it uses come from the
            // request rather than the route.
            config.Routes.MapHttpRoute(
                name: "patientbyids",
                routeTemplate: "patientbyids",
                defaults: new { controller = "PatientApi", action = "GetByIds" }
            );
            config.Routes.MapHttpRoute(
                name: "patientbycode",
                routeTemplate: "patientbycode/{code}",
                defaults: new { controller = "PatientApi", action = "GetByCode", code = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "patientquery",
                routeTemplate: "patientquery",
                defaults: new { controller = "PatientApi", action = "Query" }
            );

            // querypatientswithpagination/20/0 gives pageSize 20 and pageIndex 0. Neither has a
            // default, so omitting either segment matches no route.
            config.Routes.MapHttpRoute(
                name: "querypatientswithpagination",
                routeTemplate: "querypatientswithpagination/{pageSize}/{pageIndex}",
                defaults: new { controller = "PatientApi", action = "QueryPatientsWithPagination", }
            );

            // deletepatientbyid and deletepatient below run different actions, DeleteById and
            // Delete, though both take a required id.
            config.Routes.MapHttpRoute(
                name: "deletepatientbyid",
                routeTemplate: "deletepatientbyid/{id}",
                defaults: new { controller = "PatientApi", action = "DeleteById" }
            );

            config.Routes.MapHttpRoute(
                name: "allpatients",
                routeTemplate: "allpatients",
                defaults: new { controller = "PatientApi", action = "GetAll" }
            );
            config.Routes.MapHttpRoute(
                name: "updatepatient",
                routeTemplate: "updatepatient",
                defaults: new { controller = "PatientApi", action = "Update" }
            );
            config.Routes.MapHttpRoute(
                name: "deletepatient",
                routeTemplate: "deletepatient/{id}",
                defaults: new { controller = "PatientApi", action = "Delete" }
            );
            config.Routes.MapHttpRoute(
                name: "createpatient",
                routeTemplate: "createpatient",
                defaults: new { controller = "PatientApi", action = "Create" }
            );
            #endregion

            #region Configuration
            // The configuration routes, like the QR, echo and account routes after them, carry an
            // api/ prefix that the exam and patient routes lack.
            config.Routes.MapHttpRoute(
                name: "configall",
                routeTemplate: "api/configall",
                defaults: new { controller = "ConfigurationApi", action = "GetAll" }
            );
            // api/config/{key} has three segments, so it never matches the four-segment setter
            // routes below. A bare api/config/set does match here with key "set", because each
            // setter requires its last segment.
            config.Routes.MapHttpRoute(
                name: "configget",
                routeTemplate: "api/config/{key}",
                defaults: new { controller = "ConfigurationApi", action = "Get" }
            );
            // The action name keeps its own spelling, GetShareFolderInfomation, and must match the
            // method name exactly.
            config.Routes.MapHttpRoute(
                name: "configgetshareinfo",
                routeTemplate: "api/info/share",
                defaults: new { controller = "ConfigurationApi", action = "GetShareFolderInfomation" }
            );
            // Set binds {id} while the typed setters bind {key}, so each action's parameter name
            // must match its own template.
            config.Routes.MapHttpRoute(
                name: "configset",
                routeTemplate: "api/config/set/{id}",
                defaults: new { controller = "ConfigurationApi", action = "Set" }
            );
            config.Routes.MapHttpRoute(
                name: "configsetstring",
                routeTemplate: "api/config/setstring/{key}",
                defaults: new { controller = "ConfigurationApi", action = "SetString" }
            );
            // The setter is chosen by path, not by inspecting the value: api/config/setint/X runs
            // SetInt with key "X", and converting the value is left to that action.
            config.Routes.MapHttpRoute(
                name: "configsetint",
                routeTemplate: "api/config/setint/{key}",
                defaults: new { controller = "ConfigurationApi", action = "SetInt" }
            );
            config.Routes.MapHttpRoute(
                name: "configsetbool",
                routeTemplate: "api/config/setbool/{key}",
                defaults: new { controller = "ConfigurationApi", action = "SetBool" }
            );
            // api/config/setdouble/X runs SetDouble with key "X", following the same pattern as
            // the other typed setters.
            config.Routes.MapHttpRoute(
                name: "configsetDouble",
                routeTemplate: "api/config/setdouble/{key}",
                defaults: new { controller = "ConfigurationApi", action = "SetDouble" }
                );
            #endregion

            // id is required, so api/qr alone matches no route.
            config.Routes.MapHttpRoute(
                name: "qr",
                routeTemplate: "api/qr/{id}",
                defaults: new { controller = "QRCodeApi", action = "Post" }
            );
            // version is marked optional but sits before the required content and iv, so a match
            // still needs all three segments. For example, api/echo/1/a/b gives version "1",
            // content "a" and iv "b".
            config.Routes.MapHttpRoute(
                name: "echoParameter",
                routeTemplate: "api/echo/{version}/{content}/{iv}",
                defaults: new { controller = "EchoParameter", action = "Get", version = RouteParameter.Optional }
            );
            // Check runs on the same EchoParameter controller as the echo route but takes no route
            // values.
            config.Routes.MapHttpRoute(
                name: "check",
                routeTemplate: "check",
                defaults: new { controller = "EchoParameter", action = "Check" }
            );

            #region Statistics report
            // The statistics report routes have no api/ prefix and differ only in their last
            // literal segment, each choosing one ReportingApi action.
            config.Routes.MapHttpRoute(
                name: "examstatistics",
                routeTemplate: "report/statistics/exam",
                defaults: new { controller = "ReportingApi", action = "GetExamStatisticsReport" }
            );
            config.Routes.MapHttpRoute(
                name: "stiffnessstatistics",
                routeTemplate: "report/statistics/stiffness",
                defaults: new { controller = "ReportingApi", action = "GetStiffnessStatisticsReport" }
            );
            config.Routes.MapHttpRoute(
                name: "capstatistics",
                routeTemplate: "report/statistics/cap",
                defaults: new { controller = "ReportingApi", action = "GetCapStatisticsReport" }
            );
            #endregion

            // Account routes
            config.Routes.MapHttpRoute(
                name: "Login_SignInDesktop",
                routeTemplate: "api/Login/SignInDesktop",
                defaults: new { controller = "Login", action = "SignInDesktop" }
            );
            // The Login, RoleManager and UserManager routes give each action its own literal path
            // of the form api/Controller/Action. Any new action on those controllers needs a route
            // added here before it can be reached.
            config.Routes.MapHttpRoute(
                name: "Login_SignIn",
                routeTemplate: "api/Login/SignIn",
                defaults: new { controller = "Login", action = "SignIn" }
            );
            config.Routes.MapHttpRoute(
                name: "Login_GetLoginUser",
                routeTemplate: "api/Login/GetLoginUser",
                defaults: new { controller = "Login", action = "GetLoginUser" }
            );
            config.Routes.MapHttpRoute(
                name: "Login_ResetPassword",
                routeTemplate: "api/Login/ResetPassword",
                defaults: new { controller = "Login", action = "ResetPassword" }
            );
            // ResetPasswordDesktop has its own path beside ResetPassword, as SignInDesktop does
            // beside SignIn.
            config.Routes.MapHttpRoute(
                name: "Login_ResetPasswordDesktop",
                routeTemplate: "api/Login/ResetPasswordDesktop",
                defaults: new { controller = "Login", action = "ResetPasswordDesktop" }
            );
            config.Routes.MapHttpRoute(
                name: "Login_SignOut",
                routeTemplate: "api/Login/SignOut",
                defaults: new { controller = "Login", action = "SignOut" }
            );

            // Role routes
            config.Routes.MapHttpRoute(
                name: "RoleManager_GetPage",
                routeTemplate: "api/RoleManager/GetPage",
                defaults: new { controller = "RoleManager", action = "GetPage" }
            );
            // RoleManager exposes both GetPage and GetAll, while the UserManager routes below
            // expose only GetPage for listing.
            config.Routes.MapHttpRoute(
                name: "RoleManager_GetAll",
                routeTemplate: "api/RoleManager/GetAll",
                defaults: new { controller = "RoleManager", action = "GetAll" }
            );
            config.Routes.MapHttpRoute(
                name: "RoleManager_Add",
                routeTemplate: "api/RoleManager/Add",
                defaults: new { controller = "RoleManager", action = "Add" }
            );
            config.Routes.MapHttpRoute(
                name: "RoleManager_Edit",
                routeTemplate: "api/RoleManager/Edit",
                defaults: new { controller = "RoleManager", action = "Edit" }
            );
            config.Routes.MapHttpRoute(
                name: "RoleManager_Remove",
                routeTemplate: "api/RoleManager/Remove",
                defaults: new { controller = "RoleManager", action = "Remove" }
            );

            // User routes
            config.Routes.MapHttpRoute(
                name: "UserManager_GetPage",
                routeTemplate: "api/UserManager/GetPage",
                defaults: new { controller = "UserManager", action = "GetPage" }
            );
            config.Routes.MapHttpRoute(
                name: "UserManager_Add",
                routeTemplate: "api/UserManager/Add",
                defaults: new { controller = "UserManager", action = "Add" }
            );
            config.Routes.MapHttpRoute(
                name: "UserManager_Edit",
                routeTemplate: "api/UserManager/Edit",
                defaults: new { controller = "UserManager", action = "Edit" }
            );
            config.Routes.MapHttpRoute(
                name: "UserManager_Remove",
                routeTemplate: "api/UserManager/Remove",
                defaults: new { controller = "UserManager", action = "Remove" }
            );
            // UserManager_ResetPassword is a separate route name and path from
            // Login_ResetPassword, so the two run different controllers.
            config.Routes.MapHttpRoute(
                name: "UserManager_ResetPassword",
                routeTemplate: "api/UserManager/ResetPassword",
                defaults: new { controller = "UserManager", action = "ResetPassword" }
            );

            // Report routes
            config.Routes.MapHttpRoute(
                name: "Report_PublishReport",
                routeTemplate: "api/report/publish",
                defaults: new { controller = "ReportApi", action = "PublishReport" }
            );

            // examid is required, so api/report/recall alone matches no route.
            config.Routes.MapHttpRoute(
                name: "Report_RecallReport",
                routeTemplate: "api/report/recall/{examid}",
                defaults: new { controller = "ReportApi", action = "RecallReport" }
            );
            // The bare api/report template cannot collide with api/report/publish or
            // api/report/recall/{examid}, since literal segments must match in full.
            config.Routes.MapHttpRoute(
              name: "Report_GetReport",
              routeTemplate: "api/report",
              defaults: new { controller = "ReportApi", action = "GetReport" }
          );


            // Removing the default formatters drops XML and form-url-encoded handling, so after
            // this only JSON request bodies can be bound.
            config.Formatters.Clear();
            // RoundtripKind keeps each DateTime's Kind, so UTC values are written with Z and local
            // values with their offset. IsoDateFormat writes ISO 8601, and
            // DateParseHandling.DateTime reads date-like strings as DateTime rather than
            // DateTimeOffset. TypeNameHandling.None neither writes nor honours $type metadata.
            var settings = new JsonSerializerSettings()
            {
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateParseHandling = DateParseHandling.DateTime,
                TypeNameHandling = TypeNameHandling.None
            };
            // As the only formatter, it also serves every response, so results go out as JSON
            // whatever the Accept header asks for.
            config.Formatters.Add(new JsonMediaTypeFormatter() { SerializerSettings = settings });
        }
    }
}
