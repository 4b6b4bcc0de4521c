/*
 * Root panel of the shop, with gold, survivor-item and maniac-item folders. Awake wires the back
 * button and the three folder tabs, and binds the gold label to the profile's gold. It also sets
 * the store-request text by platform. Opening a folder makes it the shared active folder, which
 * redraws the tabs. It then shows only that folder's frame, initialises its content and sets the
 * title. The Force variants first switch the state machine to Shop. Update hides the
 * purchase-block overlay automatically once it has been up for 45 seconds.
 */
using GameCore.Common;
using GameCore.Common.AudioSystem;
using GameCore.Data;
using GameCore.UI.Common;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Shop {
    public class UIShop : MonoBehaviour, IUIRootNode {

        /// <summary>
        /// This is the state that the back button returns to.
        /// </summary>
        public static StateMachine.GameState lastState;
        
        [Header(" == Ссылки на компоненты == ", order = 1)]
        public UILabel labelGold;

        public UILabel labelFolderName;

        public GalvaroSimpleButton btnBack;

        public UIShop_Folders folderSurvivorItems;
        public UIShop_Folders folderManiacItems;
        public UIShop_Folders folderGold;

        public GameObject itemPopup;

        public GameObject objFrameGold,
            objFrameItemsSurvivor,
            objFrameItemsManiac,
            objFrameItemsPopup;

        public GameObject panelItunesBlock;

        public UILabel labelBlockInAppScreen;

        /// <summary>
        /// Seconds left before Update hides the purchase-block overlay.
        /// </summary>
        private float blockTimer = 0f;

        
        [Header(" == Спрайты == ", order = 1)]
        public UI2DSprite sprFolderActive;
        public UI2DSprite sprFolderDisactive;

        public static UIShop instance {
            get { return GameCore.Common.StateMachine.PanelPool.Get<UIShop>(); }
        }

        /// <summary>
        /// Shows or hides the overlay that covers the shop during a store request. Hiding it also
        /// zeroes the timer, though Update refills the timer to 45 while the overlay stays hidden.
        /// </summary>
        public static void SwitchBlock(bool act) {
            instance.panelItunesBlock.SetActiveSafe(act);
            if (!act) {
                instance.blockTimer = 0f;
            }
        }

        ConnectionCollector _connections = new ConnectionCollector();

        public GameObject lastStateShop;

        /// <summary>
        /// Resets the shop to the survivor items folder, which does nothing if that folder is
        /// already open, then switches to lastState.
        /// </summary>
        public static void BackButtonAction() {
            UIShop.instance.Init();
            StateMachine.State = lastState;
        }

        void OnEnable() {
            UIShop.SwitchBlock(false);
        }
        /// <summary>
        /// While the overlay is hidden, the timer is held at 45. Each time the overlay appears, it
        /// therefore gets 45 seconds of frame time before Update hides it.
        /// </summary>
        void Update() {
            if (panelItunesBlock.activeSelf) {

                blockTimer -= Time.deltaTime;

                if (blockTimer <= 0) UIShop.SwitchBlock(false); 
                
            }
            else {
                blockTimer = 45;
            }
        }

        void Awake() {
            EventDelegate.Add(btnBack.onClick,
                () => {
                    GameCore.Common.AudioSystem.AudioManager.Play("menu_click");
                    BackButtonAction();
                    return;
                }
            );

            EventDelegate.Add(folderGold.GetComponent<GalvaroSimpleButton>().onClick,
                () => {
                    GameCore.Common.AudioSystem.AudioManager.Play("menu_click");
                    OpenGoldFolder();
                    return;
                });
            EventDelegate.Add(folderSurvivorItems.GetComponent<GalvaroSimpleButton>().onClick,
                () => {
                    GameCore.Common.AudioSystem.AudioManager.Play("menu_click");
                    OpenItemsSurvivorFolder();
                    return;     
                }
            );
            EventDelegate.Add(folderManiacItems.GetComponent<GalvaroSimpleButton>().onClick,
                () => {
                    GameCore.Common.AudioSystem.AudioManager.Play("menu_click");
                    OpenItemsManiacFolder();
                    return;            
                }
            );

            // Keeps labelGold in step with the profile's gold. The binding is collected so that
            // OnDestroy can dispose of it.
            UICommons.BindLabelWithTweenToCell(labelGold, Profile.Inst.value.Gold).AddTo(_connections);

            // Names the store by platform: Google Play on Android and iTunes on every other
            // platform.
            labelBlockInAppScreen.text = "Идет обработка запроса к ";
            if (Application.platform == RuntimePlatform.Android) {
                labelBlockInAppScreen.text += "Google Play";
            }
            else {
                labelBlockInAppScreen.text += "iTunes";
            }
        }

        void OnDestroy() {
            _connections.Dispose();
        }

        /// <summary>
        /// Switches the state machine to Shop before opening, so callers can use this from outside
        /// the shop.
        /// </summary>
        public void OpenGoldFolderForce() {
            StateMachine.State = StateMachine.GameState.Shop;
            OpenGoldFolder();
        }

        // Окошки:
        public void OpenGoldFolder() {
            // Opening the folder that is already active does nothing. Assigning activeFolder
            // redraws both the old tab and the new one.
            if (UIShop_Folders.activeFolder != folderGold) {
                UIShop_Folders.activeFolder = folderGold;
                InitFrame(objFrameGold);
                UIShop_Gold.inst.Init();
                labelFolderName.text = "Золото";
            }
        }

        public void OpenItemsSurvivorFolderForce() {
            // lastStateShop is set here as well as in InitFrame, because InitFrame isn't reached
            // when this folder is already open.
            lastStateShop = objFrameItemsSurvivor;
            StateMachine.State = StateMachine.GameState.Shop;
            OpenItemsSurvivorFolder();
        }

        public void OpenItemsSurvivorFolder() {
            if (UIShop_Folders.activeFolder != folderSurvivorItems) {
                UIShop_Folders.activeFolder = folderSurvivorItems;
                InitFrame(objFrameItemsSurvivor);
                UIShop_Items.inst.InitShopItems();
                labelFolderName.text = "Предметы выживших";
            }
        }

        public void OpenItemsManiacFolderForce() {
            lastStateShop = objFrameItemsManiac;
            StateMachine.State = StateMachine.GameState.Shop;
            OpenItemsManiacFolder();
        }

        public void OpenItemsManiacFolder() {
            if (UIShop_Folders.activeFolder != folderManiacItems) {
                UIShop_Folders.activeFolder = folderManiacItems;
                InitFrame(objFrameItemsManiac);
                UIShop_Items.inst.InitShopItems();
                labelFolderName.text = "Предметы маньяков";
            }
        }

        public void Init() {
            OpenItemsSurvivorFolder();
        }

        /// <summary>
        /// Activates only the frame passed in, compared by reference, always hides the item popup
        /// frame, and records the frame in lastStateShop.
        /// </summary>
        public void InitFrame(GameObject currentFrame) {
            objFrameGold.SetActiveSafe(objFrameGold == currentFrame);
            objFrameItemsSurvivor.SetActiveSafe(objFrameItemsSurvivor == currentFrame);
            objFrameItemsManiac.SetActiveSafe(objFrameItemsManiac == currentFrame);

            objFrameItemsPopup.SetActive(false);
            lastStateShop = currentFrame;
        }
    }
}
