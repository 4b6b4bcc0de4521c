/*
 * Formats a remaining time given in milliseconds as minutes and zero-padded seconds, placed
 * between a prefix and a postfix.
 */
using UnityEngine;
using System;
using GameCore.Common.AudioSystem;

public class HeartEnergyRegeneration {

	public class LabelTimer {

		/// <summary>
		/// Negative input is clamped to zero, and anything under one second prints "0:00". For
		/// 125500 ms: 125.5 s gives 2 whole minutes with 5.5 s left, floored to 5, so the result is
		/// "2:05". Minutes are neither padded nor capped, so 90 minutes prints "90:00".
		/// </summary>
		public static string UpdateTimer(long timeRemaining, string prefix, string postfix) {
            timeRemaining = Math.Max(timeRemaining, 0);
            double seconds = timeRemaining * 0.001;//convert milliseconds to seconds;
			double minutes = Math.Floor(seconds / 60f);
			string result = string.Empty;
            if (seconds <= 0) {
                result = GetStringTime(0.ToString(), "00");
            }
            else {
                seconds -= minutes * 60;
                result = GetStringTime(minutes.ToString(), Math.Floor(seconds).ToString());
            }

			return prefix + result + postfix;
		}

		private static string GetStringTime(string m, string s) {
			if (s.Length == 1) {
				s = "0" + s;
			}
			return m + ":" + s;
		}
	}

}
