/*
 * Loading screen shown before a map. Prepare writes the map's short title, picks a background
 * sprite by map id and puts one gameplay hint from the fixed hints list into the description. Show
 * and Hide toggle the object, and the instance comes from the shared PanelPool.
 */
using static GameCore.Common.StateMachine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Lobby
{
    public class UILoadingScreen : MonoBehaviour, IUIRootNode
    {
        public static UILoadingScreen instance
        {
            get { return PanelPool.Get<UILoadingScreen>(); }
        }

        /// <summary>
        /// Russian-language hint texts for the loading screen; Prepare takes one per call through
        /// hints.Random().
        /// </summary>
        public static string[] hints = new string[]
        {
            "Выжившим необходимо чинить генераторы, чтобы подать электричество на запертые ворота",
            "Выход из этого ужасающего места находится за запертыми воротами",
            "Если выживший ранен, то его могут вылечить другие игроки или аптечка/бинты",
            "Улучшайте навыки выживших, чтобы повысить шансы на спасение",
            "Предметы и экипировка - ключ к выживанию",
            "Выжившим необходимо играть командой, чтобы спастись",
            "Цель маньяка - схватить и принести в жертву всех, кто угодил в его логово",
            "Маньяк может ломать двери и генераторы, которые починены не до конца",
            "Маньяк атакует автоматически, когда оказывается рядом с выжившим",
            "Улучшайте навыки маньяка, чтобы ловить выживших эффективнее",
            "Время играет против выживших",
            "Маньяк, идущий по следу выжившего, постепенно ускоряется",
            "Чем ближе маньяк, тем сильнее стучит сердце у выживших",
            "В сундуках можно найти монеты и ценные предметы",
            "Разные двери имеют разную прочность"
        };

        public UILabel labelLevelname;
        public UILabel labelDescription;
        public UI2DSprite sprBackLocation;
        /// <summary>
        /// Background sprites ordered by map id, starting at id 1.
        /// </summary>
        public Sprite[] sprLocations;

        public void Prepare(MapData data)
        {
            // The [b] prefix is NGUI markup that makes the title bold.
            labelLevelname.text = "[b]" + data.shortTitle;
            // Map ids are 1-based: id 3 uses sprLocations[2], which needs at least three sprites.
            var index = data.id - 1;
            // When no sprite exists for this id, the previous background stays.
            if (sprLocations.Length > index)
            {
                sprBackLocation.sprite2D = sprLocations[index];
            }
            labelDescription.text = hints.Random();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
