/*
 * Stores a game-side value in a GameInstanceState by routing it through a separate packet type for
 * the wire. Serialize converts the current value to a TPacket with the supplied converter and
 * hands it to the byte serializer that ByteSerializer provides for TPacket. Deserialize runs the
 * matching deserializer and converts the result back, so both converters are needed for the two
 * directions.
 */
using System;
using GameCore.Tools.Serialization;

namespace GameCore.Data
{
    public class GameInstanceStateCustom<TGame, TPacket> : GameInstanceState<TGame>
    {
        private Func<TGame, TPacket> _gameToPacketConverter;
        private Func<TPacket, TGame> _packetToGameConverter;

        public GameInstanceStateCustom(Func<TGame, TPacket> gameToPacketConverter, Func<TPacket, TGame> packetToGameConverter, GameInstanceStatePhase phase) : base(phase)
        {
            _gameToPacketConverter = gameToPacketConverter;
            _packetToGameConverter = packetToGameConverter;

            Serializer = ByteSerializer.GetSerializer<TPacket>();
            Deserializer = ByteSerializer.GetDeserializer<TPacket>();
        }

        public GameInstanceStateCustom(Func<TGame, TPacket> gameToPacketConverter, Func<TPacket, TGame> packetToGameConverter)
            : this(gameToPacketConverter, packetToGameConverter, GameInstanceStatePhase.Normal)
        {
        }

        /// <summary>
        /// Chains to the Normal-phase constructor, then seeds value with the given default.
        /// </summary>
        public GameInstanceStateCustom(TGame defaul, 
                                       Func<TGame, TPacket> gameToPacketConverter,
                                       Func<TPacket, TGame> packetToGameConverter)
            : this(gameToPacketConverter, packetToGameConverter)
        {
            value = defaul;
        }

        protected override byte[] Serialize()
        {
            return Serializer(_gameToPacketConverter(value));
        }

        protected override TGame Deserialize(byte[] data)
        {
            int offset = 0;
            // Reads one TPacket from the buffer; the offset the deserializer reports is discarded.
            return _packetToGameConverter((TPacket)Deserializer(data, out offset, 0));
        }

        public override void Dispose()
        {
            if (Disposed)
                return;

            _gameToPacketConverter = null;
            _packetToGameConverter = null;

            base.Dispose();
        }
    }
}
