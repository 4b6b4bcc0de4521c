/*
 * Chooses binary parsing or no parsing, then leads on to response handler binding.
 */
using System;

namespace GameCore.Net.Rest.Binders
{
	public interface IApiCallParserBinder
	{
		IApiCallResponseHandlerBinder ParseBinary(Func<byte[], Object> binaryParser);
		IApiCallResponseHandlerBinder DontParse();
	}
}
