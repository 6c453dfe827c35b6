/*
 * Plays the menu's chest step, uhm and drop clips through AudioManager from three private
 * parameterless methods, each doing nothing when no AudioMenu instance exists.
 */
using UnityEngine;

public class ChestSoundController : MonoBehaviour {
	
	void StepSound() {
		if (Singleton<AudioMenu>.Instance != null) {
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestStep, false, 1.0f);
		}
	}
	
	void UhmSound() {
		if (Singleton<AudioMenu>.Instance != null) {
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestUhm, false, 1.0f);
		}
	}

	void DropSound() {
		if (Singleton<AudioMenu>.Instance != null) {
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestDrop, false, 1.0f);
		}
	}
}
