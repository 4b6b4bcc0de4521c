using System.Collections.Generic;

namespace GameSimulation.Utils
{
	/// <summary>
	/// Writes the log lines to a console: the server host or the client's debug log.
	/// </summary>
	public class ConsoleLoggerStream : LoggerStream
	{
		private readonly IConsole _console;

		public ConsoleLoggerStream(IConsole console, float flushPeriod) : base(flushPeriod)
		{
			_console = console;
		}

		protected override void Output(IList<string> lines)
		{
			foreach (var line in lines)
			{
				_console.Log(line);
			}
		}
	}
}
