/*
 * Contract for a networked game-instance state. Each state has an index, a delivery target, an
 * update frequency and a range, plus streams that fire when it turns dirty or its history changes.
 * It saves, trims and reads values in separate client and server histories keyed by uint
 * timestamps. It can fall back to a past timestamp and then return to the present. It writes to
 * and reads from create and update infos.
 */
using System;
using ZergRush;
using ZergRush.ReactiveCore;
using Marshall = System.Runtime.InteropServices.Marshal;

namespace GameCore.Data
{
	public enum GameInstanceStatePhase
	{
		Pre,
		Normal,
		Post
	}
	
	public interface IGameInstanceState : IDisposable
	{
		int Index { get; }
		StateTargetTypes TargetType { get; set; }
		StateUpdateFrequency UpdateFrequency { get; set; }
		StateDeliveryDistances UpdateRange { get; set; } 
		EmptyStream forceUpdate { get; }
		bool InThePast { get; }
		IEmptyStream DirtyStream { get; }
		GameInstanceStatePhase Phase { get; }
		IEmptyStream ClientHistoryUpdated { get; }
		IEmptyStream ServerHistoryUpdated { get; }
		bool UseHistory { get; set; }
		bool UsedByInput { get; set; }
		
		object GetServerHistoryValue(uint timestamp);
		object GetClientHistoryValue(uint timestamp);
		
		void SetIndex(int index);
		
		void SaveInClientHistory(uint timestamp);
		void SaveInServerHistory(uint timestamp);
		void TrimClientHistory(uint timestamp);
		void TrimServerHistory(uint timestamp);
		void FallBackToTimestamp(uint timeStamp);
		void ReturnToPresent();
		
		void AddDataToInfo(GameInstanceCreateInfo info);
		void GetDataFromInfo(GameInstanceCreateInfo info);
		
		void AddDataToInfo(GameInstanceUpdateInfo info, bool force);
		void GetDataFromInfo(GameInstanceUpdateInfo info, float time);

		/// <summary>
		/// The update info is passed by ref. frequencyMask and range are flag sets from
		/// StateDefinitions, and log defaults to null.
		/// </summary>
		void CollectUpdate(ref GameInstanceUpdateInfo info, bool local, bool force, StateUpdateFrequency frequencyMask, 
				StateDeliveryDistances range, long updateIndex, int actorNr, Action<string> log = null);
	}
}
