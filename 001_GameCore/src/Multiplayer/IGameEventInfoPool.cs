/*
 * Pool that hands out event infos by runtime type and takes them back.
 */
using System;

namespace GameCore.Multiplayer
{
	public interface IGameEventInfoPool
	{
		IGameEventInfo Get(Type type);
		void Despawn(IGameEventInfo info);
	}
}
