using UnityEngine;

public class AnimationSequence : MonoBehaviour
{

	//We can use different sequence types for diffent situations
	public AnimationSequenceType sequenceType;
	//We can play animations in parallel
	//This number helps to identify that animations with the same number should be played parallel
	public int sequenceNumber;
	//The delay we could delay a whole sequence by
	public float sequenceDelay;//Just once for whole sequence
	//If we should wait for sequence to finish playing before starting the next one
	public bool dontWait;

	//Reference to our tween
	//You have to set it in inspector
	public Tween animation;



	void Reset()
	{
		//Retrieve our tween script
		animation = GetComponent<Tween>();
	}

	//Subscribe to AnimationSequenceController on enable
	//The controller can play sequences for all subscribers with the 'sequenceType'
    void OnEnable()
	{
		// Files this object under its current sequenceType; changing sequenceType while enabled
		// leaves it filed under the old type.
		Singleton<AnimationSequenceController>.Instance.Subscribe(this);
    }

	void OnDisable()
	{
		//sometimes it's already destroyed even thought we still want to "Unsubscribe"
		if (Singleton<AnimationSequenceController>.Instance != null)
		{
			// The controller only nulls this slot; the list is compacted on a later Subscribe.
			Singleton<AnimationSequenceController>.Instance.Unsubscribe(this);
		}
	}
}
