using Google.Protobuf;

namespace GameCore
{
    public static class ProtoUtil
    {
        /// <summary>
        /// The message's type name and its fields as JSON, for the log, e.g.
        /// "StateMain { "token": "…" }".
        /// </summary>
        public static string ToDebugString(IMessage msg)
        {
            if (msg == null)
            {
                return "null";
            }
            return msg.Descriptor.Name + " " + JsonFormatter.Default.Format(msg);
        }
    }
}
