/*
 * Keeps one ParticleEffect per controller and prefab tag in a static two-key map, creating and
 * placing it on first request. Each SetEffectState call activates the effect, switches emission on
 * or off and resets a 0.2 s timer. Update turns emission off once that timer runs out, so emission
 * stays on only while callers keep calling with isActive true. EffectForceDisable schedules
 * deactivation of the looping systems.
 */
using GameCore;
using GameCore.Common.Game.Controller;
using GameCore.UI.Prefab;
using System.Collections.Generic;
using UnityEngine;

public class ParticleEffect : MonoBehaviour
{
	public static TwoKeyDictionary<MoveController, string, ParticleEffect> effectsByCharacter = new TwoKeyDictionary<MoveController, string, ParticleEffect>();
	
	private float timeToFinish;
	public List<ParticleSystem> listOfEffects = new List<ParticleSystem>();
	
	public static void SetEffectState(MoveController chControl, string prefabTag, bool isActive, bool setAsCharChild = true)
	{
		if (chControl == null)
		{
			Debug.LogError("chControl == null");
			return;
		}

		// The instance is placed under the character, or under the character's parent when
		// setAsCharChild is false.
		if (!effectsByCharacter.ContainsKey(chControl) || !effectsByCharacter[chControl].ContainsKey(prefabTag))
		{
			GameObject go;
			if (setAsCharChild)
				go = PrefabObject.InstantiatePrefab(prefabTag, chControl.transform);
			else
				go = PrefabObject.InstantiatePrefab(prefabTag, chControl.transform.parent);

			go.transform.localPosition = Vector3.zero;
			go.transform.localEulerAngles = Vector3.zero;
			go.transform.localScale = Vector3.one;

			if (!effectsByCharacter.ContainsKey(chControl))
				effectsByCharacter.Add(chControl, new Dictionary<string, ParticleEffect>());

			// The prefab root must carry a ParticleEffect component for this entry to be usable.
			effectsByCharacter[chControl].Add(prefabTag, go.transform.GetComponent<ParticleEffect>());
		}

		effectsByCharacter[chControl][prefabTag].gameObject.SetActiveSafe(true);
		if(false == setAsCharChild)
			effectsByCharacter[chControl][prefabTag].transform.localPosition = chControl.transform.localPosition;
		
		foreach (var p in effectsByCharacter[chControl][prefabTag].listOfEffects)
		{
			if (isActive)
			{
				p.gameObject.SetActiveSafe(true);
				// Restarts only a system that has stopped or has emission off, so repeated calls
				// do not reset a running effect.
				if (!p.isPlaying || !p.enableEmission) p.Play();
			}
			
			p.enableEmission = isActive;
		}

		// Arms the auto-stop timer even when isActive is false; in that case emission is already
		// off.
		effectsByCharacter[chControl][prefabTag].timeToFinish = 0.2f;
	}

	public static void EffectForceDisable(MoveController chControl, string prefabTag, float timer = 0f)
	{
		if (!effectsByCharacter.ContainsKey(chControl) || !effectsByCharacter[chControl].ContainsKey(prefabTag))
			return;
		
		// Does nothing for an effect that was never created. Otherwise ForceDisable runs after
		// timer seconds.
		effectsByCharacter[chControl][prefabTag].Invoke("ForceDisable", timer);
	}
	
	private void Update()
	{
		if (timeToFinish > 0)
		{
			timeToFinish -= Time.deltaTime;
			if (timeToFinish <= 0)
			{
				foreach (var p in listOfEffects)
				{
					p.enableEmission = false;
				}
			}
		}
	}

	private void ForceDisable()
	{
		foreach (var p in listOfEffects)
		{
			// Only looping systems are deactivated; the others are left to run out.
			if(p.loop)
				p.gameObject.SetActiveSafe(false);
		}
	}
}
