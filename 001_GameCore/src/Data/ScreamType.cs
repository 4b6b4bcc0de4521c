/*
 * Scream kinds: Fear is 0 and Pain is 1.
 */
namespace GameCore.Data
{
	public enum ScreamType
	{
		Fear,
		Pain,
	}
}
