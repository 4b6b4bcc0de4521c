/*
 * Shows and hides a set of emotion buttons on the map, and shows the emotion each bound player
 * sends. OpenEmotion is a toggle: Awake wires the open button to it, and Update calls it again to
 * close the set once timeToClouse seconds pass. Players are queued by AddPlayer and subscribed in
 * BindPlayers. Clear closes the set, ends the subscriptions held in tails and empties the queue,
 * so AddPlayer and BindPlayers must run again after it.
 */
namespace GameCore.UI.Map
{
    using System.Collections;
    using System.Collections.Generic;
    using GameCore.Common.Game.Controller;
    using Galvaro.Tools;
    using UnityEngine;

    public class EmotionController : MonoBehaviour
    {
        private static EmotionController inst;
        public List<Emotion> emotionsData = new List<Emotion>();
        public GalvaroSimpleButton btnOpenEmotions;
        public float timeToClouse = 3;
        private float timer = 0;
        private bool isOpen = false;
        /// <summary>
        /// Resolved lazily from the UIMap's game object and cached in the static field.
        /// </summary>
        public static EmotionController Inst
        {
            get
            {
                if (inst == null)
                    inst = UIMap.inst.gameObject.GetComponent<EmotionController>();

                return inst;
            }
        }
        private List<MoveController> players = new List<MoveController>();
        private ConnectionCollector tails = new ConnectionCollector();
        public void Awake()
        {
            // Every emotion starts hidden and is shown only when the set is opened.
            foreach (Emotion emotion in emotionsData)
            {
                emotion.SetActiveSafe(false);
                emotion.GetComponent<GalvaroSimpleButton>().onClick.Add(new EventDelegate(() =>
                {
                    emotion.OnClick();
                }));
            }

            btnOpenEmotions.onClick.Add(new EventDelegate(OpenEmotion));
        }

        private void Update()
        {
            // The timer only counts down while open, and the check below only runs while open.
            if (isOpen)
                timer -= Time.deltaTime;

            if (isOpen && timer <= 0)
            {
                OpenEmotion();
            }
        }

        public void AddPlayer(MoveController player)
        {
            players.Add(player);
        }

        public void BindPlayers()
        {
            // Each id from a player's emotionStream is matched to an emotion by emotionId, and
            // that emotion's color and str are shown at the player's transform; tails keeps the
            // subscription so Clear can end it.
            foreach (var player in players)
            {
                var currentPlayer = player;
                player.playerObject.emotionStream.Listen((id) =>
                {
                    var emotion = emotionsData.Find((em) => em.emotionId == id);
                    UIMapEmotionAnimation.Instance.InitEmotion(emotion.color, emotion.str, currentPlayer.transform);
                }).AddTo(tails);
            }
        }

        public void Clear()
        {
            if (isOpen)
                OpenEmotion();

            tails.Dispose();
            players.Clear();
        }

        /// <summary>
        /// The countdown is reset and isOpen flips only after the loop, so the loop acts on the old
        /// state. When closed, each emotion is activated and PlayForward is called on its _TS; when
        /// open, PlayReverse is called and nothing is deactivated. With timeToClouse 3, the set
        /// closes itself three seconds after opening.
        /// </summary>
        public void OpenEmotion()
        {
            timer = timeToClouse;
            foreach (Emotion emotion in emotionsData)
            {
                if (!isOpen)
                {
                    emotion.SetActiveSafe(true);
                    emotion._TS.PlayForward();
                }
                else 
                {
                    emotion._TS.PlayReverse();
                }
            }
            isOpen = !isOpen;
        }

        /// <summary>
        /// Greys the open button and disables its BoxCollider for three seconds, then restores
        /// both.
        /// </summary>
        public void BlockBnt()
        {
            StartCoroutine(Block(3.0f));
        }

        private IEnumerator Block(float blockTime)
        {
            btnOpenEmotions.GetComponent<BoxCollider>().enabled = false;
            btnOpenEmotions.GetComponent<UI2DSprite>().color = Color.gray;
            yield return new WaitForSeconds(blockTime);
            btnOpenEmotions.GetComponent<BoxCollider>().enabled = true;
            btnOpenEmotions.GetComponent<UI2DSprite>().color = Color.white;
        }

        /// <summary>
        /// Only the open button is toggled; the emotion set keeps its state.
        /// </summary>
        public void SetActive(bool active)
        {
            btnOpenEmotions.SetActiveSafe(active);
        }
    }
}
