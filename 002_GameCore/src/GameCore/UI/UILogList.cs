/*
 * In-game log viewer. Any code can call the static Log to append a tagged entry to the shared
 * listOfLogs, which keeps about the last two thousand entries. Log can also echo an entry to the
 * NGUI debug overlay when the stored isShowLogsOnDisplay setting is on. The panel's tag buttons
 * call Init, which prints the newest matching entries into one label and shows the panel; Back
 * just hides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.AudioSystem;
using static GameCore.Common.StateMachine;
using GameCore.Data;
using GameCore.UI.Common;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI
{
    public class UILogList : MonoBehaviour, IUIRootNode
    {
        public static UILogList instance { get { return PanelPool.Get<UILogList>(); } }

        /// <summary>
        /// One log entry; value renders it as "[Tag] - text".
        /// </summary>
        public class LogClass
        {
            public string text;
            public Tag tag = Tag.None;
            public DateTime time;

            /// <summary>
            /// Entries made without a tag keep Tag.None.
            /// </summary>
            public LogClass(string txt)
            {
                text = txt;
            }

            public LogClass(string txt, Tag newTag)
            {
                text = txt;
                tag = newTag;
            }

            public string value
            {
                get { return "[" + tag.ToString() + "] - " + text; }
            }
        }

        public enum Tag
        {
            /// <summary>
            /// All is a filter value for Init that matches every entry; the entries themselves
            /// default to None.
            /// </summary>
            All = 0, None, Purchase, Request
        }

        public static List<LogClass> listOfLogs = new List<LogClass>();

        /// <summary>
        /// Stored in PlayerPrefs as 1 or 0, and off until set.
        /// </summary>
        public static bool isShowLogsOnDisplay
        {
            get { return PlayerPrefs.GetInt("isShowLogsOnDisplay", 0) == 1; }
            set
            {
                if (value)
                {
                    PlayerPrefs.SetInt("isShowLogsOnDisplay", 1);
                }
                else
                {
                    PlayerPrefs.SetInt("isShowLogsOnDisplay", 0);
                }
            }
        }

        public static void Log(string textValue, Tag tagValue, bool isShow)
        {
            LogClass newLog = new LogClass(textValue, tagValue);

            // An entry is echoed only when both the call's isShow and the stored setting are true.
            if (isShow)
            {
                if (isShowLogsOnDisplay)
                {
                    NGUIDebug.Log(newLog.value);
                }
            }

            // The list is trimmed before the add, so it holds at most 2001 entries: at 2001 one is
            // removed, then the new entry brings it back to 2001.
            if (listOfLogs.Count > 2000)
            {
                listOfLogs.RemoveAt(0);
            }

            listOfLogs.Add(newLog);
        }

        public UILabel labelForLogs;

        public UIScrollView scroll;

        public GalvaroSimpleButton btnBack;
        public GalvaroSimpleButton btnTagAll;
        public GalvaroSimpleButton btnTagNone;
        public GalvaroSimpleButton btnTagPurchase;
        public GalvaroSimpleButton btnTagRequests;

        private void Awake()
        {
            btnBack.onClick.Add(new EventDelegate(delegate
                                                  {
                                                      gameObject.SetActiveSafe(false);
                                                  }));
            btnTagAll.onClick.Add(new EventDelegate(delegate
                                                    {
                                                        Init(Tag.All);
                                                    }));
            btnTagNone.onClick.Add(new EventDelegate(delegate
                                                     {
                                                         Init(Tag.None);
                                                     }));
            btnTagPurchase.onClick.Add(new EventDelegate(delegate
                                                         {
                                                             Init(Tag.Purchase);
                                                         }));
            btnTagRequests.onClick.Add(new EventDelegate(delegate
                                                         {
                                                             Init(Tag.Request);
                                                         }));
        }


        /// <summary>
        /// Walks from newest to oldest and skips entries whose tag differs, unless the filter is
        /// All.
        /// </summary>
        public void Init(Tag tagValue)
        {
            string txt = string.Empty;
            var counter = 0;
            for (var i = listOfLogs.Count - 1; i >= 0; i--)
            {
                var item = listOfLogs[i];
                if (tagValue != Tag.All && item.tag != tagValue)
                {
                    continue;
                }
                counter++;
                // Each line shows the entry's current list index, which shifts as old entries are
                // trimmed.
                txt += "[_" + i + "_] " + item.value + "\n\n";
                // The limit is checked after appending, so up to 251 entries are shown.
                if (counter > 250)
                {
                    break;
                }
            }

            labelForLogs.text = txt;
            // The text is laid out before the scroll view resets, so the scroll bounds fit the new
            // content.
            labelForLogs.UpdateNGUIText();
            scroll.ResetPosition();

            gameObject.SetActiveSafe(true);
        }
    }
}
