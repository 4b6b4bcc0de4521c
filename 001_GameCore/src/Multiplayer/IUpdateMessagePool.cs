/*
 * Source of update message instances, obtained through Get.
 */
using GameCore;

namespace GameCore.Multiplayer
{
	public interface IUpdateMessagePool
	{
		IUpdateMessage Get();
	}
}
