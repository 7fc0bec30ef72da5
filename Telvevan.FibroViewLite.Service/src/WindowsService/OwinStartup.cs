/*
 * Sets up the self-hosted OWIN web service by building an Autofac container and plugging it into
 * Web API, SignalR and a set of static file folders. Configuration is the entry point and calls
 * Register, which calls RegisterService. RegisterService applies any pending workspace choice,
 * prepares the database schema, registers services and plugins and loads modules; Register then
 * adds module controllers and routes and builds the container. The pipeline runs session
 * middleware, CORS, Web API, Autofac middleware, SignalR at /signalr and then the file servers, in
 * that order. The Scope property carries the built lifetime scope between calls and decides which
 * branch Register takes.
 */
using Autofac;
using Autofac.Integration.Owin;
using Autofac.Integration.SignalR;
using Autofac.Integration.WebApi;
using Telvevan.Common.QRCoder;
using Telvevan.Core;
using Telvevan.Core.Acl;
using Telvevan.Core.Data;
using Telvevan.Core.Data.MySql;
using Telvevan.Core.Data.MySql.Schema;
using Telvevan.Core.Data.Schema;
using Telvevan.Core.Data.Sqlite;
using Telvevan.Core.Logging;
using Telvevan.Core.Messaging;
using Telvevan.Core.Modularity;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Connectivity;
using Telvevan.FibroViewLite.DS;
using Telvevan.FibroViewLite.Middlewares;
using Telvevan.FibroViewLite.Plugin;
using Telvevan.FibroViewLite.Service;
using Telvevan.FibroViewLite.WindowsService.Configurations;
using Telvevan.FSConnect.DataManagement;
using Telvevan.FSConnect.DictionaryManagement;
using Telvevan.FSConnect.HISCalling;
using Telvevan.FSConnect.ServerManagementModule;
using Telvevan.QRCode;
using FibroScanConnect.Connectivity;
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.StaticFiles.ContentTypes;
using Owin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http.Formatting;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Web.Http;
using System.Web.Http.Dispatcher;

namespace Telvevan.FibroViewLite.WindowsService
{
	public class OwinStartup
	{
		/// <summary>
		/// Null until Configuration first runs, then holds what Register returned; it is passed
		/// back into Register, so a second call takes the non-null branch.
		/// </summary>
		public ILifetimeScope Scope
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns the same instance so the caller can read Scope once the pipeline is built.
		/// </summary>
		public OwinStartup Configuration(IAppBuilder app)
		{
			ContainerBuilder containerBuilder = new ContainerBuilder();
			HttpConfiguration httpConfiguration = new HttpConfiguration();
			RouteConfig.RegisterRoutes(httpConfiguration);
			HubConfiguration hubConfiguration = new HubConfiguration
			{
				EnableDetailedErrors = true
			};
			// On the first call Scope is null, so Register builds the root container and returns a
			// child scope that also holds SignalR's connection manager.
			Scope = Register(containerBuilder, httpConfiguration, hubConfiguration, Scope);
			// Overrides the resolver Register set on the root container, so controllers resolve
			// from the returned scope and can receive IConnectionManager.
			httpConfiguration.DependencyResolver = new AutofacWebApiDependencyResolver(Scope);
			// OWIN runs middleware in the order it is added, so session handling sees every
			// request before CORS, Web API, SignalR and the file servers.
			app.Use(typeof(SessionMiddleware));
			app.UseCors(CorsOptions.AllowAll);
			app.UseWebApi(httpConfiguration);
			// The default formatter list is replaced with JSON first and XML second, so when no
			// Accept header matches, Web API's negotiator falls back to JSON.
			httpConfiguration.Formatters.Clear();
			XmlMediaTypeFormatter xmlMediaTypeFormatter = new XmlMediaTypeFormatter();
			// Switches XML output from DataContractSerializer to XmlSerializer.
			xmlMediaTypeFormatter.UseXmlSerializer = true;
			httpConfiguration.Formatters.Add(new JsonMediaTypeFormatter());
			httpConfiguration.Formatters.Add(xmlMediaTypeFormatter);
			// Lets Autofac add a per-request lifetime scope taken from Scope to the OWIN context.
			app.UseAutofacMiddleware(Scope);
			app.MapSignalR("/signalr", hubConfiguration);
			// The workspace roots decide which disk folders several of the file-server mounts
			// expose.
			IServerWorkspace workspace = Scope.Resolve<IServerWorkspace>();
			IConfiguration configuration = Scope.Resolve<IConfiguration>();
			RegisterFileServer(app, workspace);
			DotLiquidRegister.RegisterSafeTypes();
			DotLiquidRegister.RegisterFitlers();
			return this;
		}

		/// <summary>
		/// Fills the builder, maps module routes and builds the container; on a null scope it
		/// returns a child scope, otherwise the newly built container.
		/// </summary>
		private ILifetimeScope Register(ContainerBuilder b, HttpConfiguration httpConfig, HubConfiguration hc, ILifetimeScope scope)
		{
			// The out parameter hands back the module manager, whose API registrations supply the
			// extra controller assemblies and routes below.
			RegisterService(b, out IModuleManager moduleManager);
			b.RegisterHubs(Assembly.GetExecutingAssembly());//register Hub class
			b.RegisterApiControllers(Assembly.GetExecutingAssembly());
			// Module routes are added after those from RouteConfig, in module order; Web API tries
			// routes in order, so an earlier template wins when two overlap.
			foreach(ApiRegistration apiRegistration in moduleManager.GetApiRegistration())
			{
				b.RegisterApiControllers(apiRegistration.Assembly);
				foreach (Route route in apiRegistration.Routes)
				{
					httpConfig.Routes.MapHttpRoute(route.Name, route.RouteTemplate, route.Defaults);
				}
			}
			// Lets Web API filters take their dependencies from the container.
			b.RegisterWebApiFilterProvider(httpConfig);
			b.RegisterHubs(Assembly.GetExecutingAssembly());
			b.RegisterWebApiModelBinderProvider();
			// A single proxy instance means the connection manager given to it at startup is seen
			// by every component that depends on it.
			b.RegisterType<MessageHubProxy>().As<IMessageHubProxy>().SingleInstance();

			if (scope == null)
			{
				scope = b.Build();
				// Autofac's SignalR resolver falls back to SignalR's own defaults for unregistered
				// types, which is where IConnectionManager comes from next.
				hc.Resolver = new AutofacDependencyResolver(scope);
				httpConfig.DependencyResolver = new AutofacWebApiDependencyResolver(scope);

				//first init , register IConnectionManager
				return scope.BeginLifetimeScope(bb =>
					{
						var cManager = hc.Resolver.Resolve<IConnectionManager>();
						var proxy = hc.Resolver.Resolve<IMessageHubProxy>();
						bb.RegisterInstance<IConnectionManager>(cManager);
						proxy.SetConnectionManager(cManager);
					});
			}
			else
			{
				// SignalR keeps resolving from the existing scope, while the container built here
				// gets its own ConnectionManager singleton and replaces Scope.
				hc.Resolver = new AutofacDependencyResolver(scope);
				b.RegisterType<ConnectionManager>().As<IConnectionManager>().SingleInstance();
				return b.Build();
			}
		}

		/// <summary>
		/// Mounts disk folders under URL prefixes; each UseFileServer adds middleware, and a
		/// request with no matching file passes on to the next one.
		/// </summary>
		private static void RegisterFileServer(IAppBuilder app, IServerWorkspace serverWorkspace)
		{
			// Sets the TLS versions allowed for outgoing connections for the whole process.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

			// Adds to the process-wide callback, so outgoing HTTPS accepts a server certificate
			// only when it has no policy errors.
			ServicePointManager.ServerCertificateValidationCallback += (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
			PhysicalFileSystem fileSystem = new PhysicalFileSystem(serverWorkspace.ContentRoot.FullName);
			FileServerOptions options = new FileServerOptions
			{
				EnableDefaultFiles = false,
				FileSystem = fileSystem,
				EnableDirectoryBrowsing = true,
				RequestPath = new PathString("/content")
			};
			app.UseFileServer(options);

			//MainPage redirect to login page.
			fileSystem = new PhysicalFileSystem(Path.GetFullPath("html"));
			options = new FileServerOptions
			{
				EnableDefaultFiles = true,
				FileSystem = fileSystem,
				EnableDirectoryBrowsing = false,
				RequestPath = new PathString("")
			};
			options.DefaultFilesOptions.DefaultFileNames = new List<string> { "login.html" };
			app.UseFileServer(options);

			//Report viewer
			fileSystem = new PhysicalFileSystem(Path.GetFullPath("html/ReportViewer"));
			options = new FileServerOptions
			{
				EnableDefaultFiles = true,
				FileSystem = fileSystem,
				EnableDirectoryBrowsing = false,
				RequestPath = new PathString("/reportviewer")
			};
			options.DefaultFilesOptions.DefaultFileNames = new List<string> { "index.html" };
			app.UseFileServer(options);

			// Because eula is a subfolder of WebContents, its files are reachable both under
			// /webcontent/eula and under /eula.
			fileSystem = new PhysicalFileSystem(Path.GetFullPath("WebContents"));
			options = new FileServerOptions
			{
				EnableDefaultFiles = false,
				FileSystem = fileSystem,
				EnableDirectoryBrowsing = true,
				RequestPath = new PathString("/webcontent")
			};

			app.UseFileServer(options);

			fileSystem = new PhysicalFileSystem(Path.GetFullPath("WebContents/eula"));
			options = new FileServerOptions
			{
				EnableDefaultFiles = false,
				FileSystem = fileSystem,
				EnableDirectoryBrowsing = true,
				RequestPath = new PathString("/eula")
			};

			app.UseFileServer(options);

			fileSystem = new PhysicalFileSystem(serverWorkspace.BackupRoot.FullName);
			options = new FileServerOptions
			{
				EnableDefaultFiles = false,
				FileSystem = fileSystem,
				EnableDirectoryBrowsing = true,
				RequestPath = new PathString("/raw")
			};
			// Static file middleware skips files whose type is unknown, so this provider is what
			// lets backup files under /raw be served.
			options.StaticFileOptions.ContentTypeProvider = new FibxContentTypeProvider();
			app.UseFileServer(options);

			//File in PublishRoot is mapped to /client.
			fileSystem = new PhysicalFileSystem(serverWorkspace.PublishRoot.FullName);
			options = new FileServerOptions
			{
				EnableDefaultFiles = true,
				FileSystem = fileSystem,
				EnableDirectoryBrowsing = false,
				RequestPath = new PathString("/client")
			};
			options.DefaultFilesOptions.DefaultFileNames = new List<string> { "publish.htm" };
			options.StaticFileOptions.ContentTypeProvider = new ExtendedContentTypeProvider();
			app.UseFileServer(options);

			//OpenEDC directory file config
			fileSystem = new PhysicalFileSystem("OpenEDC");
			options = new FileServerOptions
			{
				EnableDefaultFiles = true,
				FileSystem = fileSystem,
				EnableDirectoryBrowsing = false,
				RequestPath = new PathString("/edc")
			};
			// Requests to /edc alone return index.html from that folder.
			options.DefaultFilesOptions.DefaultFileNames = new List<string> { "index.html" };
			options.StaticFileOptions.ContentTypeProvider = new ExtendedContentTypeProvider();
			app.UseFileServer(options);

			// The URL prefix comes from the folder name: a ReportRoot folder named reports is
			// served under /reports with browsing enabled.
			var reportRoot = serverWorkspace.ReportRoot;
			fileSystem = new PhysicalFileSystem(reportRoot.FullName);
			options = new FileServerOptions
			{
				EnableDefaultFiles = false,
				FileSystem = fileSystem,
				EnableDirectoryBrowsing = true,
				RequestPath = new PathString($"/{reportRoot.Name}")
			};
			app.UseFileServer(options);
		}

		/// <summary>
		/// Registers shared services, configuration, workspace, database provider, handlers and
		/// plugins, then loads modules into the same builder, so everything is in place before
		/// Register builds it.
		/// </summary>
		private void RegisterService(ContainerBuilder builder, out IModuleManager moduleManager)
		{
			// One logger instance and its wrapper are registered, so every component writes
			// through the same named log.
			var log = LogManager.GetLogger("FsConnect.Service");
			var logger = new ESLogger(log);
			builder.RegisterInstance(log).As<ILog>();
			builder.RegisterInstance(logger).As<Telvevan.Core.ILogger>();
			builder.RegisterType<ServiceManager>().As<IServiceManager>().SingleInstance().WithParameter(TypedParameter.From(Controllers.LicensedApiController.GetEmbededPublicCert()));
			builder.RegisterType<AclManager>().As<IAclManager>().SingleInstance();

			//Configs
			var serverConfig = "C:\\telvevan\\fibroscanconnect\\server\\conf\\config.json";
			var hc = new HybridConfiguration(serverConfig, "config.json");
			SetWorkspaceOnce(hc, logger);
			builder.RegisterInstance(hc).As<IConfiguration>();
			var wsPath = hc.GetStringValue("Server.WorkspaceRoot");
			var serverWorkspace = new ServerWorkspace(logger, wsPath);
			builder.RegisterInstance(serverWorkspace).As<IServerWorkspace>().As<IWorkspace>();

			builder.RegisterType<NotificationService>().As<INotificationService>().SingleInstance();
			builder.RegisterType<FibxLoader>();
			builder.RegisterType<Fibx2Loader>();
			builder.RegisterType<CompositeFibxLoader>().As<IExamLoader>();
			builder.RegisterType<ExamMonitor>().As<IExamMonitor>();
			builder.RegisterType<AuthenticationService>().As<IAuthenticationService>().SingleInstance();
			builder.RegisterType<FileMonitorService>().SingleInstance();


			//Register task handlers.
			builder.RegisterType<BaiscInfoHandler>().As<IZipExamHandler>().SingleInstance();
			builder.RegisterType<ReportImageHandler>().As<IZipExamHandler>().SingleInstance();
			builder.RegisterType<ExamPersistHandler>().As<IZipExamHandler>().SingleInstance();
			builder.RegisterType<AutoAssignPatientHandler>().As<IZipExamHandler>().SingleInstance();

			// Without a lifetime setting these are created anew on each resolve.
			builder.RegisterType<DbContext>().As<IDbContext>();
			builder.RegisterType<DataManagementDBContext>().As<IDataManagementDBContext>();
			builder.RegisterType<Telvevan.Core.WebClient>().As<IWebClient>();
			builder.RegisterType<ExamServiceProxy>().As<IExamService>();
			builder.RegisterType<PatientServiceProxy>().As<IPatientService>();
			builder.RegisterType<ReportingServiceProxy>().As<IReportingService>();
			builder.RegisterType<MessageTemplateProxy>().As<IMessageTemplateService>();
			//Registering DB
			var type = hc.GetEnumValue<DbType>("Server.Db.Type");

			var wsRoot = serverWorkspace.DatabaseRoot;
			// The placeholder is swapped for the workspace database folder: with DatabaseRoot
			// D:\ws\db, Data Source=|DataDirectory|\app.db becomes Data Source=D:\ws\db\app.db.
			var connectStr = hc.GetStringValue("Server.Db.ConnectionString")
				.Replace("|DataDirectory|", wsRoot.FullName);
			var initOnStartup = hc.GetValue<bool>("Server.Db.InitOnStartup");

			// Both providers get the same connection string; Create returns the one matching the
			// configured type.
			SqlConnectionProviderFactory.AddProvider(DbType.SQLite, new SQLiteDBProvider(connectStr));
			SqlConnectionProviderFactory.AddProvider(DbType.MySql, new MySqlDBProvider(connectStr));

			var dbProvider = SqlConnectionProviderFactory.Create(type);
			// Runs before the container exists, so the schema is ready before any service uses it;
			// an unsupported type throws here and stops startup.
			InitDBSchema(dbProvider);
			builder.RegisterType<DbBackupManager>().As<IDbBackupManager>().SingleInstance();
			builder.RegisterInstance(dbProvider);

			builder.RegisterType<AutofacServiceContainer>().As<IServiceContainer>();

			//Register plugin manager.
			builder.RegisterType<PluginManager>().As<IPluginManager>().UsingConstructor(typeof(IServiceContainer)).SingleInstance();
			builder.RegisterType<FTPUploadPlugin.FTPUpload>().Named<IPlugin>("FTPUpload").SingleInstance();
			builder.RegisterType<ESCloudPlugin.ESCloudSyncExam>().Named<IPlugin>("ESCloud").SingleInstance();
			builder.RegisterType<ESCloudPlugin.ESCloudGetPatientInfo>().Named<IPlugin>("ESCloudPatientInfo").SingleInstance();
			builder.RegisterType<BindExamPatientPlugin.BindExamPatient>().Named<IPlugin>("BindExamPatient").SingleInstance();
			builder.RegisterType<AutoPrintReportPlugin.AutoPrintReport>().Named<IPlugin>("AutoPrintReport").SingleInstance();


			//load modules & common services
			moduleManager = new ModuleManager(new AutofacServiceRegister(builder), StartupEnvironment.Backend, logger, serverWorkspace);

			moduleManager.LoadInstalled();

			moduleManager.Load(new ConnectivityModule());
			moduleManager.Load(new DSModule());
			moduleManager.Load(new Garvoza.FSConnect.LogManagementModule.LogMgrModule());
			moduleManager.Load(new ServerManagementModule());
			moduleManager.Load(new DataManagementModule());
			moduleManager.Load(new HISCallingModule());
			moduleManager.Load(new DictionaryManagementModule());

			builder.RegisterInstance<IModuleManager>(moduleManager).As<IModuleManager>().SingleInstance();
			builder.RegisterType<AssembliesModuleResolver>().As<IAssembliesResolver>();

			builder.RegisterType<AutofacServiceContainer>().As<IServiceContainer>();
			builder.RegisterType<CommandServiceProxy>().As<ICommandService>();
			// The QR service is built now and registered as a ready instance.
			builder.RegisterInstance(BuildQRCodeService()).As<IQRCodeService>();
			builder.RegisterType<QRCodeService<Message>>().As<IQRCodeService<Message>>();
		}

		/// <summary>
		/// Applies a one-time workspace choice left in a file named workspace in the current
		/// directory, keeping the previous root under Server.OldWorkspaceRoot; any error is logged
		/// and startup continues with the current config.
		/// </summary>
		void SetWorkspaceOnce(IConfiguration config, Telvevan.Core.ILogger log)
		{
			string settingPath = "workspace";
			string wsPathKey = "Server.WorkspaceRoot";
			string oldWsPathKey = "Server.OldWorkspaceRoot";

			try
			{
				if (File.Exists(settingPath))
				{
					//Read user selection.
					var oldPath = config.GetStringValue(wsPathKey);
					// An empty or whitespace file changes nothing and is left in place.
					var newPath = File.ReadAllText(settingPath)?.Trim();
					if (!string.IsNullOrEmpty(newPath))
					{
						// A relative path in the file is made absolute against the current
						// directory.
						newPath = new FileInfo(newPath).FullName;

						//Set path to config
						config.SetValue(wsPathKey, newPath);
						// The old value was read before the overwrite, so it keeps the previous
						// root.
						config.SetValue(oldWsPathKey, oldPath);
						config.Save();
						// The file is deleted only after Save succeeds; if anything before it
						// throws, the file stays and the next start tries again.
						File.Delete(settingPath);

						log.Info($"SetWorkspaceOnce as user selected: '{newPath}', then set '{oldPath}' as OldWorkspace.");
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("Error SetWorkspaceOnce", ex);
			}
		}

		/// <summary>
		/// Chooses the embedded SQL script folder and schema helper matching the provider's
		/// database type, then lets the helper initialize the schema.
		/// </summary>
		internal static void InitDBSchema(IDBProvider db)
		{
			IScriptProvider scriptProvider = null;
			DbSchemaHelper helper = null;
			switch (db.DbType)
			{
				case DbType.SQLite:
					scriptProvider = new EmbedScriptProvider(Assembly.GetExecutingAssembly()
						, "db/sqlite"
						, "Telvevan.FibroViewLite", ".sql");
					helper = new SQLiteDbSchemaHelper(db, scriptProvider);
					break;
				case DbType.MySql:
					scriptProvider = new EmbedScriptProvider(Assembly.GetExecutingAssembly()
						, "db/mysql"
						, "Telvevan.FibroViewLite", ".sql");
					helper = new MySqlDbSchemaHelper(db, scriptProvider);
					break;
			}

			// Any type other than SQLite or MySQL leaves the helper null.
			if (helper == null)
				throw new NotSupportedException($"DbType of {db.DbType} is not supported!");

			helper.OnInit();
		}

		/// <summary>
		/// Registers one binary serializer and two text converters by name; versions 2 and 3 both
		/// map to the same serializer and Base32 converter.
		/// </summary>
		private object BuildQRCodeService()
		{
			var qrBuilder = new QRCodeSerivceBuilder();
			qrBuilder.Configure(config =>
			{
				config.AddBinarySerializer("MsgPackCli", new MsgPackCliSerializer());
				config.AddStringBytesConverter("BASE64", new Base64Converter());
				config.AddStringBytesConverter("BASE32", new Base32Converter());
				config.AddVersion("2", "MsgPackCli", "BASE32");
				config.AddVersion("3", "MsgPackCli", "BASE32");
			});
			return qrBuilder.Build();
		}
	}
}
