/*
 * Drives one of four equipment anchors on the character-selection screen, where a slot is filled
 * by dragging an item onto it. The first anchor to wake while the static anchorList is empty
 * initializes the first four siblings under the shared parent and registers them. Each anchor
 * places an item prefab under itself and shows one of three looks: the slot's real item, a faded
 * preview of the item granted by the character's skills, or an empty plus icon. Drag state is
 * shared through the static draggedAnchor and
 * UICharacterSelection_InventoryElement.draggingElement. Update marks which anchor the dragged
 * object is near, and OnCancelDragItem uses that mark on drop to ask the profile to move the item.
 * Selection is held in the static selectedElement cell, which every anchor watches so that it can
 * show its frame.
 */
using System;
using System.Collections.Generic;
using GameCore.Common.AudioSystem;
using GameCore.Common.Game.Items;
using GameCore.Data;
using GameCore.Net.Rest;
using GameCore.UI.Common;
using GameCore.UI.Shop;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
    public partial class UICharacterSelection_ItemAnchor : MonoBehaviour
    {
        public UIWidget objLight;

        /// <summary>
        /// Static, so every anchor reads the same list; OnCancelDragItem searches it for the drop
        /// target, and Awake treats an empty list as the signal to set up the four anchors.
        /// </summary>
        public static List<UICharacterSelection_ItemAnchor> anchorList = new List<UICharacterSelection_ItemAnchor>();

        /// <summary>
        /// Set when a drag starts from an anchor that holds an item and cleared in LocalCancelDrag,
        /// so it stays null while an inventory element is being dragged instead.
        /// </summary>
        public static UICharacterSelection_ItemAnchor draggedAnchor = null;

        private UI2DSprite _sprIco;

        private UI2DSprite _sprFrame;

        private UI2DSprite _sprProgress;

        private Transform _counterBG;

        private Transform _counterLabel;

        private Transform _plusIcon;

        private Transform _bg;

        /// <summary>
        /// Set every frame by Update: 0 when nothing is dragged, 1 when the dragged object is near
        /// this anchor, 0.25 otherwise.
        /// </summary>
        private float lightAlpha;

        private GameObject itemObj;

        private int itemPos;

        /// <summary>
        /// Refreshed each frame by IsNearDraggingItem while a drag is in progress; OnCancelDragItem
        /// reads the value from the last frame to pick the drop target.
        /// </summary>
        private bool isItemDragNear;

        public ItemData skillItem;

        public float count = 0f;

        private bool isAwaked;

        private bool _wasInited;

        private ConnectionCollector _connections = new ConnectionCollector();

        private ConnectionCollector _frameCharacterConnections = new ConnectionCollector();

        private ConnectionCollector _characterConnections = new ConnectionCollector();

        private ConnectionCollector _itemConnections = new ConnectionCollector();

        /// <summary>
        /// Shared by all anchors; assigning it notifies each anchor's OnSelectedSlotChanged, so at
        /// most one anchor shows its selection frame.
        /// </summary>
        private static readonly Cell<UICharacterSelection_ItemAnchor> selectedElement = new Cell<UICharacterSelection_ItemAnchor>();

        /// <summary>
        /// Handles the drop. The first anchor in anchorList whose near flag is set becomes the
        /// target, and the loop stops there. The source is the dragged inventory element if there
        /// is one, otherwise draggedAnchor. An anchor dropped back on itself sends no request.
        /// After a move the source is selected again. With no target, an item dragged out of an
        /// anchor goes back to the first empty slot of the inventory that matches its role.
        /// </summary>
        public static void OnCancelDragItem()
        {
            bool droppedOnAnchor = false;
            UICharacterSelection_InventoryElement.SelectElement(null);
            foreach (UICharacterSelection_ItemAnchor anchor in anchorList)
            {
                if (anchor.isItemDragNear)
                {
                    anchor._plusIcon.SetActiveSafe(false);
                    droppedOnAnchor = true;
                    AudioManager.Play("water-drop03");
                    IItemSlot slot = anchor.Slot;
                    // An inventory element takes priority over an anchor as the source; the
                    // callback restores the inventory selection once the move request completes.
                    if (UICharacterSelection_InventoryElement.draggingElement != null)
                    {
                        UICharacterSelection_InventoryElement fromElement = UICharacterSelection_InventoryElement.draggingElement;
                        Profile.Inst.value.RequestMoveItem(UICharacterSelection.CurrentRole.value, fromElement.Slot, slot, delegate
                        {
                            UICharacterSelection_InventoryElement.SelectElement(fromElement);
                        });
                    }
                    else
                    {
                        UICharacterSelection_ItemAnchor fromAnchor = draggedAnchor;
                        if (fromAnchor != anchor)
                        {
                            Profile.Inst.value.RequestMoveItem(UICharacterSelection.CurrentRole.value, fromAnchor.Slot, slot, delegate
                            {
                                SelectElement(fromAnchor);
                            });
                        }
                    }

                    break;
                }
            }

            if (!droppedOnAnchor)
            {
                AudioManager.Play("departure_notification");
                if (draggedAnchor != null)
                {
                    ItemData itemData = draggedAnchor.Item.Config;
                    // Survivor items return to the survivor inventory, and items of any other role
                    // go to the maniac inventory.
                    IInventory inventory = ((itemData.role != Role.Survivor) ? Profile.Inst.value.InventoryManiac : Profile.Inst.value.InventorySurvivor);
                    IItemSlot first_empty_slot = inventory.GetFirstEmptySlot();
                    // When the inventory is full, no request is sent and the item stays in its
                    // anchor.
                    if (first_empty_slot != null)
                    {
                        UICharacterSelection_ItemAnchor fromElement = draggedAnchor;
                        Profile.Inst.value.RequestMoveItem(UICharacterSelection.CurrentRole.value, fromElement.Slot, first_empty_slot, delegate
                        {
                            SelectElement(fromElement);
                        });
                    }
                }

                // A drop outside every anchor always clears the anchor selection, even when no
                // anchor was being dragged.
                selectedElement.value = null;
            }
        }

        /// <summary>
        /// Selecting a real anchor clears the inventory selection, so only one side is selected at
        /// a time. Passing null leaves the inventory selection as it is.
        /// </summary>
        public static void SelectElement(UICharacterSelection_ItemAnchor element)
        {
            selectedElement.value = element;
            if (element != null)
            {
                UICharacterSelection_InventoryElement.SelectElement(null);
            }
        }

        /// <summary>
        /// Each of these lazy accessors finds its child by name on first use and caches it. They
        /// depend on itemObj, so they can only be read after Init has created it.
        /// </summary>
        public UI2DSprite sprIco
        {
            get
            {
                return _sprIco ?? (_sprIco = itemObj.transform.Find("Ico").GetComponent<UI2DSprite>());
            }
        }

        public UI2DSprite sprFrame
        {
            get
            {
                return _sprFrame ?? (_sprFrame = itemObj.transform.Find("Frame").GetComponent<UI2DSprite>());
            }
        }

        public UI2DSprite sprProgress
        {
            get
            {
                return _sprProgress ?? (_sprProgress = itemObj.transform.Find("ProgressBar").GetComponent<UI2DSprite>());
            }
        }

        public Transform CounterBG
        {
            get
            {
                return _counterBG ?? (_counterBG = itemObj.transform.Find("CounterBg"));
            }
        }

        public Transform CounterLabel
        {
            get
            {
                return _counterLabel ?? (_counterLabel = itemObj.transform.Find("CounterLabel"));
            }
        }

        /// <summary>
        /// Unlike the others, PlusIcon is looked up under itemObj's parent, which is this anchor's
        /// own object, so it sits beside the item prefab rather than inside it.
        /// </summary>
        public Transform PlusIcon
        {
            get
            {
                return _plusIcon ?? (_plusIcon = itemObj.transform.parent.Find("PlusIcon"));
            }
        }

        public Transform BG
        {
            get
            {
                return _bg ?? (_bg = itemObj.transform.Find("BG"));
            }
        }

        public IItemSlot Slot { get; private set; }

        /// <summary>
        /// Null both when no slot is assigned and when the slot is empty.
        /// </summary>
        public IItem Item
        {
            get
            {
                return (Slot != null) ? Slot.Object.value : null;
            }
        }

        /// <summary>
        /// Returns -1 for an empty anchor. Drag start, drag end and the click hint use this value
        /// to tell an empty anchor from a filled one.
        /// </summary>
        public int itemId
        {
            get
            {
                return (Item != null) ? Item.Id : (-1);
            }
        }

        public int posNum
        {
            get
            {
                return itemPos;
            }
        }

        /// <summary>
        /// Only the anchor that wakes first, while the list is empty, builds the list. Anchors that
        /// wake later find the list filled and do nothing, because AddElement has already
        /// initialized them.
        /// </summary>
        public void Awake()
        {
            if (!isAwaked)
            {
                isAwaked = true;
                if (anchorList.Count == 0)
                {
                    AddElement(0);
                    AddElement(1);
                    AddElement(2);
                    AddElement(3);
                    // If this anchor was one of the four siblings, AddElement already ran Init on
                    // it, so the _wasInited guard turns this call into a no-op.
                    Init();
                }
            }
        }

        /// <summary>
        /// Runs once per anchor. It instantiates the item prefab, sets the empty look, wires the
        /// drag and press events, and binds to the character selection and the shared anchor
        /// selection. These bindings are released in OnDestroy.
        /// </summary>
        private void Init()
        {
            if (_wasInited)
            {
                return;
            }

            _wasInited = true;
            objLight.alpha = 0f;
            itemObj = NGUITools.AddChild(base.gameObject, UICharacterSelection.instance.objPrefabItemElement);
            itemObj.transform.localPosition = Vector3.zero;
            sprIco.sprite2D = null;
            sprFrame.SetActiveSafe(false);
            CounterBG.SetActiveSafe(false);
            CounterLabel.SetActiveSafe(false);
            PlusIcon.SetActiveSafe(true);
            BG.SetActiveSafe(false);
            // Only an anchor holding a real item registers itself as the drag source; a drag from
            // an empty anchor or a skill preview leaves draggedAnchor null.
            EventDelegate.Add(sprIco.GetComponent<Galvaro_SimpleDragObject>().onDragStart, delegate
            {
                if (itemId >= 0)
                {
                    draggedAnchor = this;
                }
            });
            EventDelegate.Add(sprIco.GetComponent<Galvaro_SimpleDragObject>().onDragEnd, new EventDelegate.Callback(LocalCancelDrag));
            EventDelegate.Add(sprIco.GetComponent<GalvaroSimpleButton>().onPress, new EventDelegate.Callback(OnPressItem));
            EventDelegate.Add(sprIco.GetComponent<GalvaroSimpleButton>().onClick, new EventDelegate.Callback(OnClickItem));
            // Uses itemPos, which AddElement sets before calling Init.
            base.gameObject.name = "ItemAnchor_" + itemPos;
            UICharacterSelection.characterSelected.Bind(OnSelectedCharFrameChanged).AddTo(_connections);
            selectedElement.Bind(OnSelectedSlotChanged).AddTo(_connections);
        }

        private void OnSelectedCharFrameChanged(UICharacterSelection_CharacterFrame frame)
        {
            // Releases the previous frame's character binding first, so only the frame that is
            // currently selected drives this anchor.
            _frameCharacterConnections.Dispose();
            frame.Character.Bind(OnCharacterChanged).AddTo(_frameCharacterConnections);
        }

        /// <summary>
        /// Walks skills from index 1 up to lvl. If several Item skills apply, the last one
        /// wins. For example, Item skills at levels 1 and 3 at level 4 give the level-3 item
        /// and its count. The skills collection must contain every index up to lvl.
        /// </summary>
        private void GetSkillItem(ICharacter character, int lvl)
        {
            // Cleared first so that a character with no Item skill up to lvl leaves skillItem
            // null. PrintItemSkill and the tooltip code read null as meaning there is no skill
            // item.
            skillItem = null;
            for (int i = 1; i <= lvl; i++)
            {
                CharacterSkillData characterSkillData = character.Config.skills[i];
                if (characterSkillData.type == SkillType.Item)
                {
                    skillItem = Config.Inst.GetItemByName(characterSkillData.subType);
                    count = characterSkillData.value;
                }
            }

            PrintItemSkill();
        }

        private void PrintItemSkill()
        {
            // The skill preview appears only when the slot is empty, so a real item always takes
            // precedence over it. The icon is drawn at 0.4 alpha and the counter at 0.35 alpha in
            // the skill counter colour.
            if (skillItem != null && Item == null)
            {
                PlusIcon.SetActiveSafe(false);
                _sprFrame.SetActiveSafe(false);
                sprIco.sprite2D = ResourceCollection.MainResourcesCollection.GetItem_Icon(skillItem);
                sprIco.alpha = 0.4f;
                BG.SetActiveSafe(true);
                BG.GetComponent<UI2DSprite>().sprite2D = null;
                sprProgress.gameObject.SetActive(false);
                CounterLabel.SetActiveSafe(true);
                UILabel component = CounterLabel.GetComponent<UILabel>();
                component.text = count.ToString();
                component.alpha = 0.35f;
                component.color = UICharacterSelection.instance.SkillItemCounterColor;
            }
        }

        /// <summary>
        /// Disposes the old count binding so the label follows only the current item. An empty slot
        /// falls back to the plus-icon look, and PrintItemSkill may then lay the skill preview over
        /// it. A filled slot shows the item at full opacity, enables dragging, and chooses a
        /// background by the item's level and role.
        /// </summary>
        private void OnItemChanged(IItem item)
        {
            _itemConnections.Dispose();
            if (item == null)
            {
                sprIco.sprite2D = null;
                BG.SetActiveSafe(false);
                sprProgress.gameObject.SetActive(false);
                sprIco.alpha = 1f;
                PlusIcon.SetActiveSafe(true);
                CounterLabel.SetActiveSafe(false);
                PrintItemSkill();
            }
            else
            {
                PlusIcon.SetActiveSafe(false);
                _sprFrame.SetActiveSafe(false);
                sprIco.sprite2D = ResourceCollection.MainResourcesCollection.GetItem_Icon(item.Config);
                sprIco.GetComponent<Galvaro_SimpleDragObject>().enabled = true;
                sprIco.GetComponent<UIDragObject>().enabled = true;
                sprIco.alpha = 1f;
                UILabel component = CounterLabel.GetComponent<UILabel>();
                component.alpha = 1f;
                BG.GetComponent<Galvaro_SimpleDragObject>().enabled = true;
                BG.GetComponent<UIDragObject>().enabled = true;
                BG.SetActiveSafe(true);
                BG.GetComponent<UI2DSprite>().sprite2D = ResourceCollection.MainResourcesCollection.GetItem_BackGround(item.Config.level, item.Config.role);
                sprProgress.gameObject.SetActive(false);
                CounterLabel.SetActiveSafe(true);
                component.color = UICharacterSelection.instance.ItemCounterColor;
                item.Count.Bind(delegate (int count)
                {
                    CounterLabel.GetComponent<UILabel>().text = count.ToString();
                }).AddTo(_itemConnections);
            }

            // The long-press component receives -1 when the slot is empty.
            sprIco.GetComponent<GalvaroLongPress>().itemId = itemId;
        }

        private void OnSelectedSlotChanged(UICharacterSelection_ItemAnchor slot)
        {
            // Shows the frame only on the anchor that equals the shared selection.
            sprFrame.SetActiveSafe(slot == this);
        }

        /// <summary>
        /// The static drop handler runs before draggedAnchor is cleared, so draggedAnchor is still
        /// set while that handler runs. An empty anchor only clears the field.
        /// </summary>
        private void LocalCancelDrag()
        {
            if (itemId >= 0)
            {
                UICharacterSelection_InventoryElement.OnCancelDragItem();
            }

            draggedAnchor = null;
        }

        /// <summary>
        /// index is the sibling index under the shared parent, so the parent must hold the anchors
        /// as its first four children.
        /// </summary>
        private void AddElement(int index)
        {
            UICharacterSelection_ItemAnchor component = base.gameObject.transform.parent.GetChild(index).GetComponent<UICharacterSelection_ItemAnchor>();
            // itemPos must be set before Init, which uses it to name the game object.
            component.itemPos = index;
            component.Init();
            anchorList.Add(component);
        }

        private void OnPressItem()
        {
            // The tooltip waits 0.2 s, so a quick click is not treated as a hold: OnClickItem and
            // Update both call CancelInvoke, which stops the tooltip from opening.
            Invoke("InitItemDescription", 0.2f);
        }

        private void InitItemDescription()
        {
            // A real item's id is preferred. When the slot is empty, itemId is -1 and the skill
            // item's id is used instead. The tooltip is placed 100 units to the left of the
            // anchor's position.
            if (itemId > 0 || skillItem != null)
            {
                int id;
                if (itemId < 0)
                {
                    id = skillItem.id;
                }
                else
                {
                    id = itemId;
                }

                TooltipManager.instance.objPressDescription = itemObj;
                TooltipManager.instance.ShowItemDescription(id, itemObj.transform.parent.localPosition + Vector3.left * 100f);
            }
        }

        private void OnClickItem()
        {
            CancelInvoke();
            TooltipManager.instance.objPressDescription = null;
            // Clicking an anchor with no item and no skill preview plays an error sound and shows
            // a hint bubble 65 units above the anchor.
            if (itemId < 0 && skillItem == null)
            {
                AudioManager.Play("departure_notification");
                TooltipManager.instance.SetSpeachText(base.gameObject, "Перенесите сюда предмет, который\nхотите использовать в матче", 2f, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 65f);
            }
            else
            {
                AudioManager.Play("menu_click");
            }
        }

        private void Update()
        {
            if (UICharacterSelection_InventoryElement.draggingElement == null && draggedAnchor == null)
            {
                lightAlpha = 0f;
                return;
            }
            // During any drag, this drops a pending press tooltip and the tooltip's press target,
            // so no description opens while something is being moved.
            CancelInvoke();
            TooltipManager.instance.objPressDescription = null;
            if (IsNearDraggingItem())
            {
                lightAlpha = 1f;
                PlusIcon.SetActiveSafe(true);
            }
            else
                lightAlpha = 0.25f;
        }

        private void OnDestroy()
        {
            _connections.Dispose();
            _frameCharacterConnections.Dispose();
            _characterConnections.Dispose();
            _itemConnections.Dispose();
        }

        private bool IsNearDraggingItem()
        {
            if (UICharacterSelection_InventoryElement.draggingElement != null)
            {
                // For an inventory element, distance is measured from its first child's position;
                // for an anchor, it is measured from the anchor's item prefab.
                isItemDragNear = IsNear(UICharacterSelection_InventoryElement.draggingElement.transform.GetChild(0));
            }
            else if (draggedAnchor != null)
            {
                isItemDragNear = IsNear(draggedAnchor.itemObj.transform);
            }
            else
            {
                isItemDragNear = false;
            }

            return isItemDragNear;
        }

        private bool IsNear(Transform item)
        {
            // Both positions are converted by UICharacterSelection.GetRelativeLocalPosition before
            // they are compared, so anchors and inventory elements are measured in one shared
            // space.
            return Vector3.Distance(UICharacterSelection.GetRelativeLocalPosition(transform), UICharacterSelection.GetRelativeLocalPosition(item)) <= UICharacterSelection.nearDistance;
        }
    }
}
