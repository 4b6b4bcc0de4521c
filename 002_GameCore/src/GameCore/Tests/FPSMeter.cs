/*
 * Shows a frames-per-second figure on a label, recomputed every updateInterval seconds as the
 * average of per-frame rates.
 */
using GameCore.Common.Game;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Tests
{
    public class FPSMeter : MonoBehaviour
    {
        public UILabel label;
        public float updateInterval = 0.5F;
        private float accum;
        private int frames;
        private float timeleft;
        private static FPSMeter instance;

        void Awake()
        {
        }

        void Start()
        {
            timeleft = updateInterval;
            instance = this;
        }

        void Update()
        {
            timeleft -= Time.deltaTime;
            // Each frame adds its own rate scaled by timeScale. At a steady 60 fps over 0.5 s, 30
            // frames each add 60, averaging 60; with timeScale 0 the reading is 0.
            accum += Time.timeScale/Time.deltaTime;
            frames++;
            if (!(timeleft <= 0.0))
                return;
            float fps = accum/frames;
            label.text = string.Format("FPS: {0:F2}", fps);
            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }
}
