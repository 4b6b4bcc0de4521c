using System.Linq;
using System.Reflection;
using GameCore.Common;
using GameCore.Multiplayer;
using GameCore.UI.Common;
using GameCore.UI.Map;
using GameCore.UI.Map.Minimap;
using GameCore.UI.Rewards;
using ResourceCollection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The boot scene's named root objects that the client looks up, as the scene file would hold them:
    /// /UI Root with a screen per child (each IUIRootNode / IUIPopUpWindow behaviour on an inactive child
    /// named after it, for StateMachine's PanelPool to show) and /UI Root/Dialogs, /Map, /ResourceCollection,
    /// /MultiplayerCarrier, and last /StateMachine, whose Awake starts the boot. Only the links that the code
    /// needs and a scene would hold are set here; every other reference gets the engine's blank placeholder.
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

            // The match's item bar holds an anchor for each of a player's (at most four) item slots; the
            // minimap shows notifications in rows (an arrow, and a text with its icon), in a colour and
            // with an icon for each kind of event.
            var map = uiRoot.Find("UIMap").gameObject;
            var items = map.AddComponent<UIMapBottomLine>().Items;
            items.slots = Enumerable.Range(0, 4).Select(i => EngineLoop.SceneObject("slot" + i, items.transform)).ToArray();
            var minimap = map.AddComponent<UIMinimap>();
            minimap.actions = Enumerable.Range(0, 3).Select(i => EngineLoop.SceneObject("arrow" + i, map.transform).AddComponent<ArrowAngleDistancer>()).ToArray();
            minimap.texts = Enumerable.Range(0, 3).Select(i => EngineLoop.SceneObject("notification" + i, map.transform).AddComponent<UILabel>()).ToArray();
            for (var kind = 0; kind < System.Enum.GetValues(typeof(GameCore.Data.MinimapEvent)).Length; kind++)
            {
                minimap.colors.Add(Color.white);
                minimap.icons.Add(new Sprite());
            }

            // Of the rewards' two rating elements, the maniac's is marked so (a private setting the scene file holds).
            const BindingFlags serialized = BindingFlags.Instance | BindingFlags.NonPublic;
            var maniacRating = typeof(UIRewards).GetField("maniakRang", serialized).GetValue(uiRoot.Find("UIRewards").GetComponent<UIRewards>());
            typeof(UIRewardsRangElement).GetField("isManiak", serialized).SetValue(maniacRating, true);

            // The player's and the maniac's move controllers are made with the match's level, not held by the scene;
            // nor is the one that the camera shows, which the match sets (CameraController.ShowPlayer).
            var level = EngineLoop.SceneObject("Map").AddComponent<LevelController>();
            Object.DestroyImmediate(level.characterController.gameObject);
            Object.DestroyImmediate(level.ManiacMoveController.gameObject);
            Object.DestroyImmediate(level.cameraController.currentPlayer.gameObject);
            // The view copied for each drop on the ground (held by the level's behaviour, out of sight).
            Object.DestroyImmediate(level.levelData.drop.gameObject);
            var drop = EngineLoop.SceneObject("drop", level.levelData.transform);
            drop.SetActive(false);
            level.levelData.drop = drop.AddComponent<DropView>();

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
