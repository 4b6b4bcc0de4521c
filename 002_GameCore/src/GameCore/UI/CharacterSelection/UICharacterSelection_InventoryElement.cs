/*
 * Represents one cell of the character-selection inventory grid and moves items between cells and
 * item anchors by drag. InitByNum registers the cell in a static list, adds the item prefab as a
 * child, hooks drag, click and press handlers, and binds to the current role. Each role change
 * picks the survivor or maniac inventory, takes slot num+1, and binds the item's icon, background
 * and count. When a drag ends, OnCancelDragItem looks through every registered cell for one near
 * the dragged icon and asks the profile to move the item there. If no cell is near, it falls back
 * to the anchor's cancel logic. Selection is one static cell shared by all elements, and it is
 * kept exclusive with the anchor selection.
 */
using System.Collections.Generic;
using GameCore.Common.AudioSystem;
using GameCore.Common.Game.Items;
using GameCore.Data;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
    public class UICharacterSelection_InventoryElement : MonoBehaviour
    {
        public const float distanceToReplaceItem = 75f;

        /// <summary>
        /// Set on drag start and cleared on drag end only after OnCancelDragItem has used it.
        /// </summary>
        public static UICharacterSelection_InventoryElement draggingElement;

        public static void OnCancelDragItem()
        {
            var objFound = false;
            // Walks the cells in registration order and stops at the first one near the dragged
            // icon.
            foreach (var inventoryEl in listOfElements)
            {
                if (draggingElement != null)
                {
                    if (inventoryEl == draggingElement)
                        continue;

                    if (UICharacterSelection.ChecknearDistance(inventoryEl.transform, draggingElement.objItem.transform))
                    {
                        objFound = true;
                        var from = draggingElement;
                        var to = inventoryEl;

                        // Asks the profile to move the item from the dragged cell's slot to the
                        // target slot. The callback then reselects the source cell.
                        Profile.Inst.value.RequestMoveItem(UICharacterSelection.CurrentRole.value,
                            from.Slot,
                            to.Slot, () =>
                            {
                                SelectElement(from);
                            });

                        AudioManager.Play("water-drop03");
                        break;
                    }
                }
                else if (UICharacterSelection_ItemAnchor.draggedAnchor != null &&
                         UICharacterSelection.ChecknearDistance(inventoryEl.transform,
                             UICharacterSelection_ItemAnchor.draggedAnchor.sprIco.transform))
                {
                    objFound = true;
                    var from = UICharacterSelection_ItemAnchor.draggedAnchor;
                    var to = inventoryEl;
                    
                    Profile.Inst.value.RequestMoveItem(UICharacterSelection.CurrentRole.value,
                        from.Slot,
                        to.Slot, () =>
                        {
                            UICharacterSelection_ItemAnchor.SelectElement(from);

                        });

                    AudioManager.Play("water-drop03");
                    break;
                }
            }

            if (!objFound)
            {
                // Reached both when nothing was dragged and when a drag ended away from every
                // cell; the anchor class then handles the cancel.
                UICharacterSelection_ItemAnchor.OnCancelDragItem();
            }
        }

        public static void SelectElement(UICharacterSelection_InventoryElement element)
        {
            selectedElement.value = element;

            // Selecting a cell clears the anchor selection. Passing null clears only the inventory
            // selection and leaves the anchor untouched.
            if (element != null)
            {
                UICharacterSelection_ItemAnchor.SelectElement(null);
            }
        }

        /// <summary>
        /// Static; elements are added on init and removed when destroyed.
        /// </summary>
        private static List<UICharacterSelection_InventoryElement> listOfElements =
            new List<UICharacterSelection_InventoryElement>();

        private int num;

        public IItemSlot Slot { get; private set; }
        public ItemData ItemConfig { get; private set; }

        public IItem Item
        {
            get { return Slot != null ? Slot.Object.value : null; }
        }

        public int ItemId
        {
            get { return Item == null ? -1 : Item.Id; }
        }


        private GameObject objItem;

        private UI2DSprite _sprIco;
        public UI2DSprite sprIco
        {
            get
            {
                // The child lookups below are cached on first use and need objItem, so they only
                // work after InitByNum.
                return _sprIco ?? (_sprIco = objItem.transform.Find("Ico").GetComponent<UI2DSprite>());
            }
        }

        private UI2DSprite _sprFrame;
        public UI2DSprite sprFrame
        {
            get
            {
                return _sprFrame ?? (_sprFrame = objItem.transform.Find("Frame").GetComponent<UI2DSprite>());
            }
        }

        private UI2DSprite _sprProgress;
        public UI2DSprite sprProgress
        {
            get
            {
                return _sprProgress ??
                       (_sprProgress = objItem.transform.Find("ProgressBar").GetComponent<UI2DSprite>());
            }
        }

        private Transform _frame;

        public Transform frame
        {
            get { return _frame ?? (_frame = objItem.transform.Find("Frame")); }
        }

        private Transform _counterBG;

        public Transform CounterBG
        {
            get { return _counterBG ?? (_counterBG = objItem.transform.Find("CounterBg")); }
        }

        private Transform _counterLabel;

        public Transform CounterLabel
        {
            get
            {
                return _counterLabel ?? (_counterLabel = objItem.transform.Find("CounterLabel"));
            }
        }

        private Transform _bg;

        public Transform BG
        {
            get
            {
                return _bg ?? (_bg = objItem.transform.Find("BG"));
            }
        }

        private bool isInited;

        public int getPosNum
        {
            get { return num; }
        }

        public void InitByNum(int numValue)
        {
            // The guard stops a second call from adding another prefab child, duplicate event
            // handlers and a second role binding.
            if (!isInited)
            {
                isInited = true;
                num = numValue;
                name = "InventoryElement_" + (num);
                objItem = NGUITools.AddChild(gameObject, UICharacterSelection.instance.objPrefabItemElement);
                if (!listOfElements.Contains(this))
                    listOfElements.Add(this);

                EventDelegate.Add(sprIco.GetComponent<Galvaro_SimpleDragObject>().onDragStart, () =>
                {
                    TooltipManager.instance.objPressDescription = null;
                    selectedElement.value = null;
                    // Cancels a pending OpenItemDescription from the press handler, so starting a
                    // drag never opens the tooltip.
                    this.CancelInvoke();
                    draggingElement = this;
                });

                EventDelegate.Add(sprIco.GetComponent<Galvaro_SimpleDragObject>().onDragEnd, () =>
                {
                    TooltipManager.instance.objPressDescription = null;
                    OnCancelDragItem();
                    // Cleared after the drop scan, because OnCancelDragItem uses draggingElement
                    // to choose the source slot.
                    draggingElement = null;
                });
                
                EventDelegate.Add(sprIco.GetComponent<GalvaroSimpleButton>().onClick, () =>
                {
                    TooltipManager.instance.objPressDescription = null;
                    // A click cancels the pending description, so a quick tap selects without a
                    // tooltip while a press held longer than 0.2 s opens it.
                    this.CancelInvoke();
                    AudioManager.Play("menu_click");
                });

                EventDelegate.Add(sprIco.GetComponent<GalvaroSimpleButton>().onPress, () =>
                {
                    if (selectedElement.value != this)
                    {
                        SelectElement(this);
                    }

                    // Invoke calls by method name, so renaming OpenItemDescription would silently
                    // stop the tooltip.
                    this.Invoke("OpenItemDescription", 0.2f);
                });

                // This binding is disposed when the element is destroyed.
                UICharacterSelection.CurrentRole.Bind(OnRoleChanged).AddTo(_roleConnection);
            }
        }

        private void OpenItemDescription()
        {
            if (objItem != null)
            {
                // Reads the _bg field directly, which is filled only once the BG getter has run in
                // OnItemChanged for a non-empty item.
                var slotBg = _bg.GetComponent<UI2DSprite>();
                var showDir = Vector3.right * (slotBg.width);
                // Elements with num 4, 9, 14 and so on satisfy the test. For these the tooltip's
                // horizontal offset shrinks to a sixth of the slot width, for example 120 becomes
                // 20.
                if ((num + 1) % 5 == 0)
                    showDir = Vector3.right * (slotBg.width) / 6;
                TooltipManager.instance.objPressDescription = objItem;
                // The tooltip is placed at the parent's local position, raised by two slot heights
                // and shifted by showDir.
                TooltipManager.instance.ShowItemDescription(ItemId, objItem.transform.parent.transform.localPosition + slotBg.height * 2 * Vector3.up + showDir);
            }
        }

        private ConnectionCollector _connections = new ConnectionCollector();

        private ConnectionCollector _roleConnection = new ConnectionCollector();

        private void OnRoleChanged(Role role)
        {
            // Drops the bindings to the previous role's slot so that slot's changes no longer
            // redraw this cell.
            _connections.Dispose();

            var inv = role == Role.Survivor ? Profile.Inst.value.InventorySurvivor : Profile.Inst.value.InventoryManiac;
            // Inventory slots are addressed from 1, so the cell with num 0 shows slot 1.
            Slot = inv.Get(num + 1);
            Slot.Object.Bind(OnItemChanged).AddTo(_connections);
            // The selection binding is added again with each role change, because the line above
            // disposed it along with the slot binding.
            selectedElement.Bind(OnSelectedChanged).AddTo(_connections);
        }

        private ConnectionCollector _itemConnections = new ConnectionCollector();

        /// <summary>
        /// Static: all cells share one selection, so at most one frame highlight is shown.
        /// </summary>
        private static readonly Cell<UICharacterSelection_InventoryElement> selectedElement =
            new Cell<UICharacterSelection_InventoryElement>();

        private void OnItemChanged(IItem item)
        {
            // Drops the previous item's count binding before the new item is shown.
            _itemConnections.Dispose();
            var count = item == null ? 0 : item.Count.value;

            // A null item and a zero count are both drawn as an empty cell.
            objItem.SetActiveSafe(item != null && count > 0);
            // The counter background is always hidden, and the label is shown for any count of 1
            // or more.
            CounterBG.SetActiveSafe(false);
            CounterLabel.SetActiveSafe(count >= 1);

            if (item == null || count <= 0)
                return;

            sprIco.sprite2D =
                ResourceCollection.MainResourcesCollection.GetItem_Icon(Item.Config);

            BG.GetComponent<UI2DSprite>().sprite2D =
                ResourceCollection.MainResourcesCollection.GetItem_BackGround(item.Config.level,
                    item.Config.role);

            // Keeps the label in step with the item's count until the item changes or the cell is
            // destroyed.
            item.Count.Bind(val => { CounterLabel.GetComponent<UILabel>().text = val.ToString(); }).AddTo(_itemConnections);
            
            // Item is non-null here, so the long-press component receives a real id rather than
            // -1.
            sprIco.GetComponent<GalvaroLongPress>().itemId = ItemId;
        }

        private void OnSelectedChanged(UICharacterSelection_InventoryElement element)
        {
            frame.SetActiveSafe(this == element);
        }

        private void OnDestroy()
        {
            // Removes the cell from the static list so later drop scans skip destroyed cells.
            listOfElements.Remove(this);
            _roleConnection.Dispose();
            _connections.Dispose();
            _itemConnections.Dispose();
        }
    }
}
