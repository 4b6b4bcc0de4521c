/*
 * Currencies, each tagged with a protobuf original name that holds its ISO code.
 */
using GameCore.Net.Rest;

namespace GameCore.Net.Rest
{
	public enum Currency
	{
		[Google.Protobuf.Reflection.OriginalName("RUB")]
		Rub,
		
		[Google.Protobuf.Reflection.OriginalName("USD")]
		Usd,
		
		[Google.Protobuf.Reflection.OriginalName("EUR")]
		Eur,
	}
}
