using GameCore.Data;

namespace GameCore.Common
{
	/// <summary>
	/// The player signed in on this device.
	/// </summary>
	public static class Player
	{
		/// <summary>
		/// The profile's user id, or 0 before the first profile sync.
		/// </summary>
		public static long id
		{
			get { return Profile.Inst.value != null ? Profile.Inst.value.UserId.value : 0; }
		}
	}
}
