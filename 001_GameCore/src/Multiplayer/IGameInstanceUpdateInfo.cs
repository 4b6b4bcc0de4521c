/*
 * Pooled update record that holds an instance id, a mask and index-addressed object values.
 */
namespace GameCore.Multiplayer
{
	public interface IGameInstanceUpdateInfo
	{
		int      InstanceId { get; set; }
		int      Mask { get; set; }
		object   this[int index] { get; set; }
		void     Despawn();
	}
}
