using System;
using System.Collections.Generic;
using GameCore.Data;
using Galvaro.Tools;

namespace GameCore.UI.Common
{
    public static class UICommons
    {
        /// <summary>
        /// Keeps the label showing the cell's number: it is written at once, and each later change
        /// counts up or down to the new value with the label's TweenValue (added if missing).
        /// Disposing the result stops following the cell.
        /// </summary>
        public static IDisposable BindLabelWithTweenToCell(this UILabel label, ICell<int> cell)
        {
            label.text = cell.value.ToString();
            return cell.ListenUpdates(value =>
            {
                var tween = label.GetComponent<TweenValue>() ?? label.gameObject.AddComponent<TweenValue>();
                StoragePlayerData.UpdateResourceList(new List<TweenValue> { tween }, value);
            });
        }
    }
}
