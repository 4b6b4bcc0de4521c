/*
 * Pool that hands out update infos by runtime type and takes them back.
 */
using System;
using GameCore;

namespace GameCore.Multiplayer
{
	public interface IGameInstanceUpdateInfoPool
	{
		IGameInstanceUpdateInfo Get(Type type);
		void Despawn(IGameInstanceUpdateInfo info); 
	}
}
