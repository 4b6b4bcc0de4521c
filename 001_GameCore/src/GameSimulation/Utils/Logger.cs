using System;
using System.Collections.Generic;

namespace GameSimulation.Utils
{
	/// <summary>
	/// The match log. A message is tagged with LogSettings flags and goes to every stream whose
	/// Settings share one of them; the text is built only if some stream takes it, and not at all
	/// while Disabled.
	/// </summary>
	public class Logger : IDisposable
	{
		private List<LoggerStream> _streams;

		public bool Disabled;

		public Logger(params LoggerStream[] streams)
		{
			_streams = new List<LoggerStream>(streams);
		}

		public void Log(Func<string> message, params LogSettings[] settings)
		{
			if (Disabled || _streams == null || _streams.Count == 0) return;

			var flags = LogSettings.None;
			foreach (var setting in settings)
			{
				flags |= setting;
			}

			string text = null;
			foreach (var stream in _streams)
			{
				if (!stream.Accepts(flags)) continue;
				if (text == null) text = message();
				stream.Write(flags, text);
			}
		}

		/// <summary>
		/// Flushes and closes every stream and takes them out.
		/// </summary>
		public void RemoveAllStreams()
		{
			if (_streams == null) return;
			foreach (var stream in _streams)
			{
				stream.Dispose();
			}
			_streams.Clear();
		}

		public void Dispose()
		{
			RemoveAllStreams();
			_streams = null;
		}
	}
}
