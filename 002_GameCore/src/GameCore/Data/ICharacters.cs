namespace GameCore.Data
{
    /// <summary>
    /// The profile's characters keyed by id, with the selected survivor, maniac and character.
    /// </summary>
    public interface ICharacters : IDictionary<ICharacter>
    {
        ICell<ICharacter> SelectedCharacter { get; }
        ICell<ICharacter> SelectedSurvivor { get; }
        ICell<ICharacter> SelectedManiac { get; }
        void SelectCharacter(ICharacter @char);
    }
}
