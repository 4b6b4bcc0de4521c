/*
 * Hit outcomes: a normal or critical success, or a miss by range or by dodge.
 */
namespace GameCore.Multiplayer
{
	public enum HitResultTypes
	{
		SuccessNormal,
		SuccessCritical,
		MissRange,
		MissDodge
	}
}
