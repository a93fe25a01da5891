using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataCollection;
using Calmeria.Service;
using Calmeria.Service.Ansatt;
using Calmeria.Service.DataCollection;
using Calmeria.Service.Notification;
using Calmeria.Service.Plugins;
using Calmeria.Service.WintidScheduler;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Configuration;
using SupportLibrary.Logging;

namespace Calmeria.Host
{
	/// <summary>
	/// The start of the back end: loads Kunde.config from beside the exe (log4net from the exe's
	/// config), registers the domain events, the audit identity and the plugins, then runs the
	/// scheduler, terminal data collection, the data monitor and push notifications until Ctrl+C
	/// or the end of standard input. A part that fails to start is reported in one line and the
	/// others go on.
	/// </summary>
	public static class Program
	{
		private static ITraceLog Log;

		/// <summary>Seconds between two listings of the notifications to push (the data monitor's default check interval).</summary>
		private const int PushListingIntervalSeconds = 3;

		public static int Main()
		{
			try
			{
				Log = LogHelper.GetTraceLogger(typeof(Program));
				MedinaConfigurator.LoadKundeConfig(true);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("Configuration not loaded: " + OneLine(ex));
				return 1;
			}

			EventRegistrant.RegisterEventsForProcessMode();
			AuditLogService.SetIdentityProvider(new StaticAuditIdentityProvider(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.WinTidIntegrationServer)));
			Try("Plugins not loaded", () => PluginManager.InitializePlugins(Path.Combine(AppContext.BaseDirectory, "Plugins")));

			var programKjoring = ProgramKjoringApplikasjonsInnstillinger.GetInstance();
			var innles = InnlesApplikasjonsInnstillinger.GetInstance();

			ProgramScheduler scheduler = null;
			Try("Scheduler not started", () =>
			{
				// Without a configured server name the scheduler runs the programs of this host.
				var serverName = string.IsNullOrEmpty(programKjoring.ServerNavn) ? Dns.GetHostName() : programKjoring.ServerNavn;
				var interval = Setting("schedulecheckintervalseconds", () => programKjoring.ScheduleCheckIntervalSeconds);
				if (interval <= 0)
				{
					throw new ConfigurationErrorsException("Kunde.config: schedulecheckintervalseconds must be above 0");
				}
				var started = new ProgramScheduler(serverName, interval);
				started.Start();
				scheduler = started;
				Log.Info($"Scheduler started for server {serverName}, checking every {interval} s");
			});

			Try("Registration layouts not read, the built-in ones are used", () =>
			{
				foreach (var layout in new DataCollectionService().ListRegistrationTypeStringConfiguration())
				{
					BCommRegistrationStringCargo.RegistrationTypes[layout.Key] = layout.Value;
				}
			});

			StreamListenerManager listener = null;
			Try("Terminal listener not started", () =>
			{
				var port = Setting("applicationinterfacelistenerport", () => innles.ApplicationInterfaceListenerPort);
				var started = new StreamListenerManager(port);
				started.RegistrationReceived += OnRegistrationReceived;
				started.Start();
				listener = started;
				Log.Info($"Terminal listener started on port {port}");
			});

			MultipleBcommRabbitMqManager rabbitMq = null;
			if (innles.UseRabbitMq)
			{
				Try("RabbitMQ data collection not started", () =>
				{
					var servers = Setting("rabbitmqserveruuid", () => innles.RabbitMqServerUuids);
					if (servers.Length == 0)
					{
						throw new ConfigurationErrorsException("Kunde.config: rabbitmqserveruuid is not set");
					}
					rabbitMq = new MultipleBcommRabbitMqManager(innles.RabbitMqUrl, servers, innles.Client);
					rabbitMq.RegistrationReceived += OnRegistrationReceived;
					((ITerminalManager)rabbitMq).Start();
					Log.Info($"RabbitMQ data collection started for {servers.Length} B-COMM server(s)");
				});
			}

			var dataMonitorStarted = false;
			Try("Data monitor not started", () =>
			{
				DataMonitorListener.Start();
				dataMonitorStarted = true;
				Log.Info("Data monitor started");
			});

			var stop = new ManualResetEvent(false);
			PushNotificationManager pushNotifications = null;
			Thread pushListing = null;
			Try("Push notifications not started", () =>
			{
				pushNotifications = new PushNotificationManager();
				var notifications = new NotificationService();
				pushListing = new Thread(() =>
				{
					do
					{
						QueueNotificationsToPush(pushNotifications, notifications);
					}
					while (!stop.WaitOne(TimeSpan.FromSeconds(PushListingIntervalSeconds)));
				}) { IsBackground = true, Name = "PushNotificationListing" };
				pushListing.Start();
				Log.Info($"Push notifications started, listing those due every {PushListingIntervalSeconds} s");
			});

			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			new Thread(() =>
			{
				while (Console.In.ReadLine() != null)
				{
				}
				stop.Set();
			}) { IsBackground = true }.Start();
			Log.Info("Running: Ctrl+C or the end of input stops");
			stop.WaitOne();

			Log.Info("Stopping");
			Try("Terminal listener not stopped", () => listener?.Stop());
			Try("RabbitMQ data collection not stopped", () =>
			{
				if (rabbitMq != null)
				{
					((ITerminalManager)rabbitMq).Stop();
					rabbitMq.Dispose();
				}
			});
			Try("Scheduler not stopped", () => scheduler?.Stop());
			Try("Data monitor not stopped", () =>
			{
				if (dataMonitorStarted)
				{
					DataMonitorListener.Stop();
				}
			});
			Try("Push notifications not stopped", () =>
			{
				pushListing?.Join();
				pushNotifications?.StopWorker().Wait();
			});
			Log.Info("Stopped");
			return 0;
		}

		/// <summary>
		/// While the worker's queue is empty, the notifications stored as ShouldPush are listed and
		/// each id is handed to the worker, which sends it. A failed listing is logged in one line
		/// and tried again at the next interval.
		/// </summary>
		private static void QueueNotificationsToPush(PushNotificationManager manager, NotificationService notifications)
		{
			if (manager.MessageQueue.Count > 0)
			{
				return;
			}

			try
			{
				foreach (var notification in notifications.ListNotificationsThatShouldBePushed())
				{
					manager.MessageQueue.Add(notification.NotificationId);
				}
			}
			catch (Exception ex)
			{
				Log.Error($"Notifications to push not listed, next try in {PushListingIntervalSeconds} s: {OneLine(ex)}");
			}
		}

		/// <summary>
		/// A registration the service layer saved is acknowledged with its reply lines as the
		/// online answer; one that failed is not (the terminal gets NAK and keeps it).
		/// </summary>
		private static void OnRegistrationReceived(object sender, BCommRegistrationEventArgs e)
		{
			try
			{
				var reply = new RegistreringService().SaveRegistrationsFromTerminal(ToRegistreringCargo(e.Registration), e.Registration.RegistrationString);
				e.OnlineResponse = string.Join(" ", reply.Reply.Where(line => !string.IsNullOrEmpty(line)));
				e.IsHandled = true;
			}
			catch (Exception ex)
			{
				Log.Error($"Registration '{e.Registration.RegistrationString}' not saved: {OneLine(ex)}");
			}
		}

		/// <summary>
		/// The card is looked up to its position, the date (yyMMdd) and time (HHmm) blocks give the
		/// registration time, and each other block of the type's layout fills the field it stands
		/// for. An empty block is left unset; a schema or calendar number of 0 means none given.
		/// </summary>
		private static RegistreringCargo ToRegistreringCargo(BCommRegistrationStringCargo registration)
		{
			string Block(string name) => registration.Blokker.TryGetValue(name, out var value) && value.Trim().Length > 0 ? value.Trim() : null;

			var card = int.Parse(Block("kort"));
			var position = new EmployeeService().GetPositionCargoByCardNumber(card);
			if (position == null)
			{
				throw new InvalidOperationException($"card {card} belongs to no position");
			}

			var cargo = new RegistreringCargo
			{
				PositionId = position.PositionId,
				RegistrationType = Block("type"),
				RegistrationDateAndTime = DateTime.ParseExact(Block("dato") + Block("tid"), "yyMMddHHmm", CultureInfo.InvariantCulture),
				Terminal = Block("adresse"),
				BpaMode = Block("bpa-mode"),
				BpaCi = Block("bpa-ci"),
				AlarmIdentifikasjon = Block("alarm-id")
			};

			void Set(string name, Action<string> assign)
			{
				var value = Block(name);
				if (value != null)
				{
					assign(value);
				}
			}

			double Number(string value) => double.Parse(value, CultureInfo.InvariantCulture);

			Set("frvkode", v => cargo.RegistrationAbsenceCode = int.Parse(v));
			Set("otkode", v => cargo.RegistrationOvertimeCode = int.Parse(v));
			Set("skjema", v => cargo.SkjemaNr = int.Parse(v) > 0 ? int.Parse(v) : -1);
			Set("kalender", v => cargo.KalenderNr = int.Parse(v) > 0 ? int.Parse(v) : -1);
			Set("jobbnr", v => cargo.RegistrationJobId = long.Parse(v));
			Set("pfelt1", v => cargo.StempPfelt1 = v);
			Set("pfelt2", v => cargo.StempPfelt2 = v);
			Set("pfelt3", v => cargo.StempPfelt3 = v);
			Set("pfelt4", v => cargo.StempPfelt4 = v);
			Set("pfelt5", v => cargo.StempPfelt5 = v);
			Set("delnr", v => cargo.StempDelNr = v);
			Set("delantall", v => cargo.RegistrationExtraQuantity = Number(v));
			Set("antall", v => cargo.RegistrationQuantity = Number(v));
			Set("vrak", v => cargo.RegistrationDefects = Number(v));
			Set("ks_nivaa1", v => cargo.CostCenterLevel1 = v);
			Set("ks_nivaa2", v => cargo.CostCenterLevel2 = v);
			Set("ks_nivaa3", v => cargo.CostCenterLevel3 = v);
			Set("ks_nivaa4", v => cargo.CostCenterLevel4 = v);
			Set("ks_nivaa5", v => cargo.CostCenterLevel5 = v);
			return cargo;
		}

		private static T Setting<T>(string name, Func<T> read)
		{
			try
			{
				return read();
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException)
			{
				throw new ConfigurationErrorsException($"Kunde.config: {name} is not valid ({ex.Message})");
			}
		}

		private static void Try(string failure, Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				Log.Error($"{failure}: {OneLine(ex)}");
			}
		}

		private static string OneLine(Exception ex)
		{
			return ex.GetBaseException().Message.Replace(Environment.NewLine, " ");
		}
	}
}
