namespace GameCore.Data
{
    /// <summary>
    /// A profile change sent to the server and applied locally ahead of the reply: Success keeps
    /// it, Failed undoes it (with the later ones), Discard undoes it alone.
    /// </summary>
    public interface ITransaction
    {
        uint Id { get; }
        void Success();
        void Failed();
        void Discard();
    }
}
