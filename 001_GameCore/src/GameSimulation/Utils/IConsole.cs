/*
 * Minimal logging contract that takes one line of text.
 */
namespace GameSimulation.Utils
{
	public interface IConsole
	{
		void Log(string text);
	}
}
