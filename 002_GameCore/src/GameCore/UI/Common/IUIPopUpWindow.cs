namespace GameCore.UI.Common
{
    /// <summary>
    /// Marks a popup window under the UI root: PanelPool.RegisterAll registers it as a popup, and
    /// the panel pool shows one popup at a time.
    /// </summary>
    public interface IUIPopUpWindow
    {
    }
}
