namespace GameCore.Data
{
    /// <summary>
    /// The profile's own save/load passes (not System.Runtime.Serialization's): PrepareAfterLoading
    /// moves the serialized s_ fields into the live cells, PrepareBeforeSaving copies them back.
    /// </summary>
    public interface ISerializable
    {
        void PrepareAfterLoading();
        void PrepareBeforeSaving();
    }
}
