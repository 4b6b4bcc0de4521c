namespace GameCore.UI.Common
{
    /// <summary>
    /// Marks a screen panel under the UI root: PanelPool.RegisterAll registers it, and the panel
    /// pool switches such panels on and off by type.
    /// </summary>
    public interface IUIRootNode
    {
    }
}
