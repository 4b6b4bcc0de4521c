namespace GameCore.Data
{
	/// <summary>
	/// Implicit values starting at 0, so order matters.
	/// </summary>
	public enum MinimapEvent
	{
		Compass,
		Explode,
		ScreamFear,
		ScreamPain,
		Gate,
		// No event: such notifications skip the visibility and distance filters.
		None,
	}
}
