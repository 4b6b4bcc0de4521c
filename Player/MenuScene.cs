using Galvaro.Tools;
using GameCore.UI.CharacterSelection;
using GameCore.UI.Common;
using GameCore.UI.MainMenu;
using GameCore.UI.Shop;
using ResourceCollection;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The parts of the menu screens that the boot scene holds and the code only looks up: the screens'
    /// panels and rows (components on objects that no field names), the lists and links that the scene's
    /// inspector set (the resource collection's avatars and attribute descriptions among them), and the
    /// admin buttons marked to hide in the build that users run (HideAdminElements).
    /// Objects are blank scene stand-ins (EngineLoop.SceneObject), so what the code finds in them is there.
    /// </summary>
    public static partial class BootScene
    {
        private static void BuildMenus(Transform uiRoot)
        {
            var resources = GameObject.Find("/ResourceCollection").GetComponent<MainResourcesCollection>();
            for (var i = 0; i < 7; i++)
            {
                resources.defaultSurvivalsAvatars.Add(new Sprite());
                resources.defaultManiaksAvatars.Add(new Sprite());
            }
            // What the parameter rows tell when pressed: each attribute (by its title in the config) and what it drives.
            var attributes = resources.GetComponent<AttributionDescription>();
            attributes.survivorAttribution.AddRange(new[]
            {
                new AttributionDescription.Description("Speed", "Скорость бега и шанс увернуться от удара."),
                new AttributionDescription.Description("Stealth", "Тише шаги, быстрее вскрываются сундуки."),
                new AttributionDescription.Description("Enginery", "Быстрее чинятся генераторы и открываются ворота."),
                new AttributionDescription.Description("Medicine", "Быстрее лечение других и себя."),
                new AttributionDescription.Description("Morale", "Быстрее освобождение из клетки, меньше страха рядом с маньяком."),
                new AttributionDescription.Description("Vitality", "Дольше жизнь в клетке, быстрее восстановление, реже критические удары.")
            });
            attributes.maniacAttribution.AddRange(new[]
            {
                new AttributionDescription.Description("Speed", "Скорость маньяка."),
                new AttributionDescription.Description("Strength", "Быстрее ломаются двери, генераторы, сундуки и ворота; чаще критические удары.")
            });
            // The prefabs that the screens name are kept out of the scene, as assets are: under an inactive holder.
            var prefabs = EngineLoop.SceneObject("Prefabs");
            prefabs.SetActive(false);
            // The menu buttons that can be locked sit each in its own folder, with its label and lock.
            var menu = uiRoot.Find("UIMainMenu").GetComponent<UIMainMenu>();
            foreach (var button in new Component[] {menu.playManiacButton, menu.questsButton, menu.playWithFriendsButton})
                InFolder(button);
            BuildCharacterSelection(uiRoot.Find("UICharacterSelection"), prefabs.transform);
            BuildShop(uiRoot.Find("UIShop"), prefabs.transform);

            // The help popup closes with its close button, through the popup's animator.
            var help = uiRoot.Find("UIHelp").gameObject;
            var window = help.AddComponent<GalvaroPopupAnimator>();
            window.objDeactivateOnHide = help;
            EngineLoop.SceneObject("btnClose", help.transform).AddComponent<UIButton>().onClick.Add(new EventDelegate(window.Hide));

            // The standard dialog without buttons closes with a touch on its background.
            var dialog = uiRoot.Find("Dialogs").GetComponent<UIDialogs_Standart>();
            dialog.btnBackGround.onClick.Add(new EventDelegate(dialog.Hide));

            var settings = uiRoot.Find("UISettings").GetComponent<UISettings>();
            Hide(settings.btnUnlockAll, settings.btnAddGold);
        }

        /// <summary>
        /// The selection screen's tabs (each button in a folder object with its icons and label), the
        /// inventory grid with its first slot, the character's four item anchors, the parameters panel
        /// with a row per attribute, and the skill tree with ten icons; the item prefab's icon and
        /// background drag the whole item.
        /// </summary>
        private static void BuildCharacterSelection(Transform screen, Transform prefabs)
        {
            var selection = screen.GetComponent<UICharacterSelection>();
            Hide(selection.btnAdminLevelUp, selection.btnAdminCharReset, selection.btnAdminInventoryClear, selection.btnAdminRankUp,
                selection.btnAdminRankDown, selection.btnAdminUpgradeSkill, selection.btnAdminResetSkill);

            var item = selection.objPrefabItemElement;
            item.transform.SetParent(prefabs, false);
            foreach (var part in new[] {"Ico", "BG"})
                item.transform.Find(part).gameObject.AddComponent<UIDragObject>().target = item.transform;

            // The grid is laid out from its first slot (147 × 144 apart); the anchors stand in a column to its
            // right, further apart than a drop reaches (100).
            var inventory = EngineLoop.SceneObject("Inventory", screen);
            inventory.transform.localPosition = new Vector3(-700f, 200f, 0f);
            selection.objItemFrameElement.transform.SetParent(inventory.transform, false);
            var anchors = EngineLoop.SceneObject("ItemAnchors", screen);
            anchors.transform.localPosition = new Vector3(500f, 250f, 0f);
            for (var i = 0; i < 4; i++)
            {
                var anchor = EngineLoop.SceneObject("ItemAnchor" + i, anchors.transform);
                anchor.transform.localPosition = new Vector3(0f, -150f * i, 0f);
                anchor.AddComponent<UICharacterSelection_ItemAnchor>();
            }

            var parameters = EngineLoop.SceneObject("Parameters", screen);
            parameters.SetActive(false);
            var rows = parameters.AddComponent<UICharacterSelection_Parametrs>();
            for (var i = 0; i < 6; i++)
                rows.listLabelItems.Add(EngineLoop.SceneObject("Row" + i, parameters.transform).AddComponent<UICharacterSelection_Parametr_InvetarCell>());

            var skills = EngineLoop.SceneObject("Skills", screen);
            skills.SetActive(false);
            var tree = skills.AddComponent<UICharacterSelection_Skills>();
            for (var i = 0; i < 10; i++)
                tree.listSkillIcons.Add(EngineLoop.SceneObject("Skill" + (i + 1), skills.transform).AddComponent<UICharacterSelection_SkillsIcon>());
            // The popup shows the icon that was pressed; its buy button keeps its price label centred.
            Object.DestroyImmediate(tree.popup.icon.gameObject);
            tree.popup.icon = tree.listSkillIcons[0];
            tree.popup.btnText.text = tree.popup.labelPrice.gameObject;

            var tabs = screen.gameObject.AddComponent<UICharacterSelection_CategorySwitcher>();
            foreach (var button in new[] {tabs.btnItems, tabs.btnParameters, tabs.btnSkills, tabs.btnShop})
                InFolder(button);
            tabs.listElementsItems.Add(inventory);
            tabs.listElementsItems.Add(anchors);
            tabs.listElementsParametrs.Add(parameters);
            tabs.listElementsSkills.Add(skills);
        }

        /// <summary>
        /// The shop's parts on its root (the item lists, the item popup, the gold packs, the skill points)
        /// with their contents in the folder frames that show them: the survivor and maniac item lists in
        /// theirs, the gold packs in the gold frame, the popup's widgets in the popup frame; the skill points
        /// have a frame of their own, which no folder switches. The rows are made from prefabs; an item
        /// row's buy button buys it (OnBuy).
        /// </summary>
        private static void BuildShop(Transform screen, Transform prefabs)
        {
            var shop = screen.GetComponent<UIShop>();
            Into(shop.panelItunesBlock, shop.labelBlockInAppScreen);
            shop.panelItunesBlock.SetActive(false);

            var items = screen.gameObject.AddComponent<UIShop_Items>();
            Into(shop.objFrameItemsSurvivor, items.listContainerSurvivor);
            Into(shop.objFrameItemsManiac, items.listContainerManiac);
            foreach (var prefab in new[] {items.prefabSurvivor, items.prefabManiac})
            {
                prefab.transform.SetParent(prefabs, false);
                var row = prefab.AddComponent<UIShop_ItemsItem>();
                Into(EngineLoop.SceneObject("btnBuy", prefab.transform), row.priceLabel);
                row.priceLabel.transform.parent.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(row.OnBuy));
            }
            Into(items.panelDialog, items.dialogTitle, items.dialogPriceLabel, items.dialogItemArt);
            items.panelDialog.SetActive(false);

            var popup = screen.gameObject.AddComponent<UIShop_Items_Popup>();
            Object.DestroyImmediate(popup.popup);
            popup.popup = shop.objFrameItemsPopup;
            Into(popup.popup, popup.leftItemBnt, popup.rigthItemBnt, popup.clousePopupBnt, popup.buyBnt, popup.labelTitle, popup.labelDescription,
                popup.labelCount, popup.lablePrice, popup.lableReloadDescription, popup.IconItem, popup.IconItemBG);

            var gold = screen.gameObject.AddComponent<UIShop_Gold>();
            Into(shop.objFrameGold, gold.GoldParent);
            gold.GoldElevemntPrefab.transform.SetParent(prefabs, false);
            gold.ShopIcon = new Sprite[6];
            for (var i = 0; i < gold.ShopIcon.Length; i++)
                gold.ShopIcon[i] = new Sprite();

            var skills = screen.gameObject.AddComponent<UIShop_Skills>();
            Into(EngineLoop.SceneObject("objFrameSkills", screen), skills.scrollAnchor);
            skills.objSkillPrefab.transform.SetParent(prefabs, false);
        }

        /// <summary>Puts the parts (objects or components) into the frame, keeping their place in it.</summary>
        private static void Into(GameObject frame, params Object[] parts)
        {
            foreach (var part in parts)
            {
                var t = part is GameObject ? ((GameObject)part).transform : ((Component)part).transform;
                t.SetParent(frame.transform, false);
            }
        }

        /// <summary>Puts a button in a folder object of its own (named after it, with "Folder"), which holds its look.</summary>
        private static void InFolder(Component button)
        {
            var folder = EngineLoop.SceneObject(button.name + "Folder", button.transform.parent);
            button.transform.SetParent(folder.transform, false);
        }

        /// <summary>Admin buttons: shown only outside the release build.</summary>
        private static void Hide(params Component[] admin)
        {
            foreach (var button in admin)
                button.gameObject.AddComponent<HideAdminElements>();
        }
    }
}
