/*
 * A reactive cell that carries one event argument stored at a fixed index. It can be copied into
 * or out of either a protobuf event message, as serialized bytes, or an IGameEventInfo, as a raw
 * object. Byte serializers for T are chosen once, in the constructor.
 */
using GameCore.Multiplayer;
using GameCore.Tools.Serialization;
using Google.Protobuf;

namespace GameCore.Data
{
    public class GameEventArgument<T> : Cell<T>
    {
        /// <summary>
        /// Key under which the value is stored in either kind of event info.
        /// </summary>
        public readonly int index;
        protected ByteSerializer.SerializeDelegate Serializer;
        protected ByteSerializer.DeserializeDelegate Deserializer;

        public GameEventArgument(int index)
        {
            Serializer = ByteSerializer.GetSerializer<T>();
            Deserializer = ByteSerializer.GetDeserializer<T>();

            this.index = index;
        }
        public GameEventArgument(int index, T defaul) : this(index)
        {
            // The serializers are already set by the chained constructor before the default value
            // is assigned.
            value = defaul;
        }

        public byte[] Serialize()
        {
            return Serializer(value);
        }

        public T Deserialize(byte[] data)
        {
            var pos = 0;
            // Reads from offset 0 and ignores the end position. ChangeType converts the boxed
            // result to T, so a value that is IConvertible can still become T, while any other
            // value must already be of type T.
            return (T)System.Convert.ChangeType(Deserializer(data, out pos, 0), typeof(T));
        }

        public T Deserialize(ByteString data)
        {
            return Deserialize(data.ToByteArray());
        }

        public void AddDataToInfo(GameEventInfo info)
        {
            // MapField.Add throws if the index is already present, so each index can be added only
            // once per message.
            info.Data.Add(index, ByteString.CopyFrom(Serialize()));
        }

        public void GetDataFromInfo(GameEventInfo info)
        {
            // A missing index leaves the current value unchanged instead of failing.
            if (info.Data.ContainsKey(index))
            {
                value = Deserialize(info.Data[index]);
            }
        }

        public void AddDataToInfo(IGameEventInfo info)
        {
            info[index] = value;
        }

        public void GetDataFromInfo(IGameEventInfo info)
        {
            // Casts without checking, so the stored object must already be a T.
            value = (T)info[index];
        }
    }
}
