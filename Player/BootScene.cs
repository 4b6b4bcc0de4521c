using System.Linq;
using GameCore.Common;
using GameCore.Multiplayer;
using GameCore.UI.Common;
using GameCore.UI.Map;
using ResourceCollection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The boot scene's named root objects that the client looks up, as the scene file would hold them:
    /// /UI Root with a screen per child (each IUIRootNode / IUIPopUpWindow behaviour on an inactive child
    /// named after it, for StateMachine's PanelPool to show) and /UI Root/Dialogs, /Map, /ResourceCollection,
    /// /MultiplayerCarrier, and last /StateMachine, whose Awake starts the boot. Only the links that the code needs and a scene
    /// would hold are set here; every other reference gets the engine's blank placeholder.
    /// </summary>
    public static partial class BootScene
    {
        public static void Build()
        {
            // The build's inspector value isReleaseVersion: the setting RELEASE_VERSION=0 makes a developer build.
            ActionManager.Instance.isReleaseVersion = System.Environment.GetEnvironmentVariable("RELEASE_VERSION") != "0";
            var uiRoot = EngineLoop.SceneObject("UI Root").transform;
            var screens = typeof(StateMachine).Assembly.GetTypes()
                .Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract
                            && (typeof(IUIRootNode).IsAssignableFrom(t) || typeof(IUIPopUpWindow).IsAssignableFrom(t)))
                .OrderBy(t => t.Name);
            foreach (var type in screens)
            {
                var screen = EngineLoop.SceneObject(type.Name, uiRoot);
                screen.SetActive(false);
                var settings = screen.AddComponent(type) as UISettings;
                if (settings != null)
                    settings.popupWindow.objDeactivateOnHide = screen;
            }

            // The standard dialog's window holds its widgets; it is open while that window is active.
            var dialogs = EngineLoop.SceneObject("Dialogs", uiRoot);
            dialogs.AddComponent<UIDialogs>();
            var dialog = dialogs.AddComponent<UIDialogs_Standart>();
            var window = dialog.popupWindow.gameObject;
            foreach (var part in new Component[] {dialog.anchor, dialog.title, dialog.text, dialog.btnMain, dialog.btnSecond, dialog.btnBackGround, dialog.wgtBackground, dialog.inputField})
                part.transform.SetParent(window.transform, false);
            dialog.popupWindow.objDeactivateOnHide = window;
            window.SetActive(false);

            // The match's item bar holds an anchor for each of a player's (at most four) item slots.
            var items = uiRoot.Find("UIMap").gameObject.AddComponent<UIMapBottomLine>().Items;
            items.slots = Enumerable.Range(0, 4).Select(i => EngineLoop.SceneObject("slot" + i, items.transform)).ToArray();

            // The player's and the maniac's move controllers are made with the match's level, not held by the scene.
            var level = EngineLoop.SceneObject("Map").AddComponent<LevelController>();
            Object.DestroyImmediate(level.characterController.gameObject);
            Object.DestroyImmediate(level.ManiacMoveController.gameObject);

            var resources = EngineLoop.SceneObject("ResourceCollection");
            var collection = resources.AddComponent<MainResourcesCollection>();
            // A locked character's frame shows a default avatar (art that the scene holds: one blank each).
            collection.defaultSurvivalsAvatars.Add(new Sprite());
            collection.defaultManiaksAvatars.Add(new Sprite());
            resources.AddComponent<CharcaterDescription>();
            resources.AddComponent<AttributionDescription>();

            BuildMenus(uiRoot);

            // The match's connection (online or offline, by the settings); it makes itself known in Start.
            EngineLoop.SceneObject("MultiplayerCarrier").AddComponent<MultiplayerCarrier>();

            var stateMachine = EngineLoop.SceneObject("StateMachine");
            stateMachine.AddComponent<SettingsController>();
            stateMachine.AddComponent<StateMachine>();
        }
    }
}
