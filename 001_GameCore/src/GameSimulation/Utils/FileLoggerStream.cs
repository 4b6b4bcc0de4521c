using System.Collections.Generic;
using System.IO;

namespace GameSimulation.Utils
{
	/// <summary>
	/// Appends the log lines to a text file.
	/// </summary>
	public class FileLoggerStream : LoggerStream
	{
		private readonly string _path;

		public FileLoggerStream(string path, float flushPeriod) : base(flushPeriod)
		{
			_path = path;
		}

		protected override void Output(IList<string> lines)
		{
			File.AppendAllLines(_path, lines);
		}
	}
}
