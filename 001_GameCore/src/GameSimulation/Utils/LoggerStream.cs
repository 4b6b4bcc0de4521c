using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Tools;

namespace GameSimulation.Utils
{
	/// <summary>
	/// Where the Logger writes. A stream takes the messages that share a flag with its Settings,
	/// or every message while Settings is None. With a positive flush period and a Scheduler the
	/// lines are kept and written together every period seconds by a coroutine on that scheduler;
	/// otherwise each line is written at once.
	/// </summary>
	public abstract class LoggerStream : IDisposable
	{
		private readonly float _flushPeriod;
		private readonly List<string> _lines = new List<string>();
		private Coro _flushCoro;

		public RoutineScheduler Scheduler;
		public LogSettings Settings;

		protected LoggerStream(float flushPeriod)
		{
			_flushPeriod = flushPeriod;
		}

		public bool Accepts(LogSettings flags)
		{
			return Settings == LogSettings.None || (Settings & flags) != 0;
		}

		public void Write(LogSettings flags, string text)
		{
			var line = DateTime.Now.ToString("HH:mm:ss.fff") + " [" + flags + "] " + text;
			if (_flushPeriod <= 0 || Scheduler == null || Scheduler.Disposed)
			{
				Output(new[] {line});
				return;
			}

			_lines.Add(line);
			if (_flushCoro == null) _flushCoro = Scheduler.StartCoroutine(FlushCoro());
		}

		private void Flush()
		{
			if (_lines.Count == 0) return;
			var lines = _lines.ToArray();
			_lines.Clear();
			Output(lines);
		}

		protected abstract void Output(IList<string> lines);

		private IEnumerator FlushCoro()
		{
			while (true)
			{
				yield return _flushPeriod.Wait();
				Flush();
			}
		}

		public virtual void Dispose()
		{
			if (_flushCoro != null && Scheduler != null && !Scheduler.Disposed)
			{
				Scheduler.StopCoroutine(_flushCoro);
			}
			_flushCoro = null;
			Flush();
		}
	}
}
