/*
 * Chooses sequenced or parallel call queuing, then leads on to parser selection.
 */
namespace GameCore.Net.Rest.Binders
{
	public interface IApiCallQueueTypeBinder
	{
		IApiCallParserBinder SequencedCall();
		IApiCallParserBinder ParallelCall();
	}
}
