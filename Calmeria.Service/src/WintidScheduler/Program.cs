using System;
using System.Collections.Generic;
using System.Threading;
using Calmeria.Cargo.DataCollection;
using Calmeria.Cargo.WintidScheduler;
using SupportLibrary.Logging;

namespace Calmeria.Service.WintidScheduler
{
	/// <summary>
	/// Runs the scheduled programs of one server: at start and then every check interval it asks
	/// which programs are due and runs them one after another. A failed check or program is logged
	/// in one line, and the next check comes at the next interval.
	/// </summary>
	public class ProgramScheduler : AbstractService
	{
		private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ProgramScheduler));

		private readonly string _serverName;
		private readonly TimeSpan _checkInterval;
		private readonly ManualResetEvent _stopRequested = new ManualResetEvent(false);
		private Thread _thread;

		public ProgramScheduler(string serverName, int checkIntervalSeconds)
		{
			_serverName = serverName;
			_checkInterval = TimeSpan.FromSeconds(checkIntervalSeconds);
		}

		public void Start()
		{
			UpdateStatus(ServiceStatusEnum.Running);
			_thread = new Thread(Run) { IsBackground = true, Name = "ProgramScheduler" };
			_thread.Start();
		}

		/// <summary>
		/// A program that is running is let finish; no further program is started.
		/// </summary>
		public void Stop()
		{
			_stopRequested.Set();
			_thread?.Join();
			UpdateStatus(ServiceStatusEnum.Stopped);
		}

		private void Run()
		{
			do
			{
				RunDuePrograms(DateTime.Now);
			}
			while (!_stopRequested.WaitOne(_checkInterval));
		}

		public void RunDuePrograms(DateTime now)
		{
			List<ProgramCargo> programs;
			try
			{
				programs = new WintidSchedulerService().GetProgramsForServerToRun(_serverName, now);
			}
			catch (Exception ex)
			{
				_log.Error($"Scheduler check for server {_serverName} failed, next check in {_checkInterval.TotalSeconds} s: {OneLine(ex)}");
				return;
			}

			foreach (var program in programs)
			{
				if (_stopRequested.WaitOne(0))
				{
					break;
				}

				try
				{
					new ProgramRunnerService().Run(program, now);
				}
				catch (Exception ex)
				{
					_log.Error($"Program {program.ProgramNumber} ({program.DisplayName}) failed: {OneLine(ex)}");
				}
			}
		}

		private void UpdateStatus(ServiceStatusEnum status)
		{
			try
			{
				new WintidSchedulerService().UpdateSchedulerStatus(_serverName, status);
			}
			catch (Exception ex)
			{
				_log.Error($"Scheduler status {status} for server {_serverName} not saved: {OneLine(ex)}");
			}
		}

		private static string OneLine(Exception ex)
		{
			return ex.GetBaseException().Message.Replace(Environment.NewLine, " ");
		}
	}
}
