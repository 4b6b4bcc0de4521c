/*
 * Gives UpdateStateMessage the Google.Protobuf IMessage members: a null descriptor, a computed
 * size of zero, and MergeFrom and WriteTo methods that read and write no bytes.
 */
using UnityEngine;

namespace GameCore.Multiplayer.Wrappers.Offline {
    public partial class UpdateStateMessage : IUpdateMessage, global::Google.Protobuf.IMessage {
        public Google.Protobuf.Reflection.MessageDescriptor Descriptor {
            get { return null; }
        }

        public int CalculateSize() {
            return 0;
        }

        public void MergeFrom(Google.Protobuf.CodedInputStream input) {
            
        }

        public void WriteTo(Google.Protobuf.CodedOutputStream output) {
            
        }
    }
}
