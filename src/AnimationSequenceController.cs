using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Keeps one list per sequence type, sorted by sequenceNumber, and plays each list as ordered
/// groups through coroutines.
/// </summary>
public class AnimationSequenceController : Singleton<AnimationSequenceController>
{
	//Cache for storing sequence objects
	private Dictionary<AnimationSequenceType, List<AnimationSequence>> sequenceCache =
		new Dictionary<AnimationSequenceType, List<AnimationSequence>>();

    void Awake()
    {
		//Prepare our cache with all different sequence types
		int maxNum = 6;
		// Only types 0 to 5 get a list; Subscribe indexes without checking, so any other type
		// throws KeyNotFoundException.
		for (int i = 0; i < maxNum; i++)
        {
			sequenceCache.Add((AnimationSequenceType)i, new List<AnimationSequence>());
        }
    }

	//Manual reset of all animations of a given sequenceType
	//This can be useful for example if we need to reset our animations
	//Before playing something else  
	public void ResetToStart(AnimationSequenceType sequenceType)
	{
		for (int i = 0; i < sequenceCache[sequenceType].Count; i++)
		{
			if (sequenceCache[sequenceType][i] != null)
			{
				// Every live subscriber needs an animation assigned here, unlike the play
				// coroutine, which skips those without one.
				sequenceCache[sequenceType][i].animation.ResetToStart();
			}
		}
	}

	//Manual reset
	public void ResetToEnd(AnimationSequenceType sequenceType)
	{
		for (int i = 0; i < sequenceCache[sequenceType].Count; i++)
		{
			if (sequenceCache[sequenceType][i] != null)
			{
				sequenceCache[sequenceType][i].animation.ResetToEnd();
			}
		}
	}

	//Play a list of sequnece types one after another
	public void PlayAnimationSequence(List<AnimationSequenceType> sequenceTypes)
	{
		// Types play strictly one after another; the first uncached type stops the rest, and this
		// overload has no callback.
		StartCoroutine(IE_AnimSequences(sequenceTypes));
	}

	//Play a sequenceType of animation
	//We can pass a delegate (Action) to execute after a sequence finishes
	//This sequence resets all subscribers to the start and triggers them to play
	public void PlayAnimationSequence(AnimationSequenceType sequenceType, Action callback = null)
	{
		if (!sequenceCache.ContainsKey(sequenceType))
		{
			Debug.LogError("Animation sequenceType: " + sequenceType.ToString() +
				" is not cached or there is nothing to animate! Call CacheAnimations() first! .. or ignore this");
			return;
		}

		//What sequence to animate
		List<AnimationSequence> sequence = sequenceCache[sequenceType];
		//Start our sequence
		StartCoroutine(IE_AnimSequence(sequence, callback));
	}

	//Coroutine for multiple sequences
	private IEnumerator IE_AnimSequences(List<AnimationSequenceType> sequenceTypes)
	{
		if(sequenceTypes == null || sequenceCache == null)
        {
			yield break;
        }
		for (int i = 0; i < sequenceTypes.Count; i++)
		{
			if (!sequenceCache.ContainsKey(sequenceTypes[i]))
			{
				Debug.LogError("Animation sequenceType: " + sequenceTypes[i].ToString() + 
					" is not cached or there is nothing to animate! Call CacheAnimations() first! .. or ignore this");
				yield break;
			}

			yield return StartCoroutine(IE_AnimSequence(sequenceCache[sequenceTypes[i]]));
		}
	}




	//The system basically checks each subscriber if it has the same sequenceType as the one we started
	//And it puts them in order of their sequenceNumber
	//Then it triggers them one by one, or does a "parallel" play for number > 1

	//This function is a coroutine for one sequence based on the sequenceType
	private IEnumerator IE_AnimSequence(List<AnimationSequence> asl, Action callback = null)
	{		
		WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

		if(asl == null)
        {
			yield break;
        }

		for (int i = 0; i < asl.Count; i++)
		{
			if(asl[i] == null || asl[i].animation == null)
            {
				continue;
            }

			// All tweens go back to start first, so later groups don't show their end state while
			// earlier groups play.
			asl[i].animation.ResetToStart();
		}

		//The number of the last triggered sequence,
		//If we have this number too low then we don't wait for it to finish otherwise we wait
		int lastSequence = -1000;

		//We loop our sequences
		for (int i = 0; i < asl.Count; i++)
		{
			//force-check for destroyed objects (Fix of Q0x86)
			if (asl[i] == null || asl[i].animation == null)
			{
				continue;
			}

			asl[i].animation.ResetToStart();

			//If this number is the same we execute the animation in "parallel"
			//If the number is different, we wait for
			//a) time to start and
			//b) if we don't have to trigger animation immediently and 
			//	in this case the previous animation finishes playing.

			//Basically we don't want to wait for animation to complete each time
			//If it's the the same group as previous one (parallel aniamtions with same number)

			//We want it to wait if the group (number) is different, thus checking sequenceNumber
			if (asl[i].sequenceNumber != lastSequence)
			{
				//Wait for a delay if there is any 
				//This delay will be the same for all objects at the same sequence
				yield return new WaitForSeconds(asl[i].sequenceDelay, true);
				//don't reference Unity objects after they got destroyed
				//Even if you are using a ? operator or a null test later on
				//You need a flag and check
				if (asl == null || asl[i] == null || asl[i].animation == null)
				{
					//we check the list objects on each step if it's actually still there (destroyed or GUI closed)
					yield break;
				}
			}

			//Play group animations inparallel
			asl[i].animation.PlayForwardFromStart();

			
			//Wait for animation to finish
			if (asl[i].sequenceNumber != lastSequence)
			{
				//If there is no next item
				//Don't wait for to finish
				//OR if the next item has no flag of not waiting for animator to complete
				//do the same as above
				if (i + 1 >= asl.Count || asl[i + 1] == null || !asl[i + 1].dontWait)
				{
					//check if the animation is still running
					while (asl != null && asl[i] != null && asl[i].animation != null && asl[i].animation.isRunning)
					{
						// Only the first item of a group is ever waited on, and only when the next
						// item lacks dontWait. Example: numbers 0,0,1 with no dontWait: item 0
						// plays to its end, item 1 starts, and item 2 starts after its delay
						// without waiting for item 1. With dontWait on item 1, items 0 and 1 start
						// together.
						yield return wfeof;
					}
				}
			}
			if (asl != null && asl[i] != null)
			{
				// Skipped null entries don't update lastSequence, so the next live item compares
				// against the last group that played.
				lastSequence = asl[i].sequenceNumber;
			}
		}

		// Runs once the last item has started, while items that weren't waited on may still be
		// playing; an object destroyed during a delay ends the coroutine before this point.
		if (callback != null)
		{
			//If we passed a delegate or a lambda expression
			//Execute this function!
			callback();
		}

	}



	//Reset all animations (tweens) of subscribers
	public void ResetTweens(AnimationSequenceType type)
	{
		if (sequenceCache.ContainsKey(type))
		{
			for (int i = 0; i < sequenceCache[type].Count; i++)
            {
				if (sequenceCache[type][i] != null)
				{
					sequenceCache[type][i].animation.ResetToStart();
				}
			}
		}
	}





	//Add a new animation to cache
	public void Subscribe(AnimationSequence s)
	{
		List<AnimationSequence> list = sequenceCache[s.sequenceType];

		//If we already don't have this one in the list
		if (!list.Contains(s))
		{
			//Removing destroyed references
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] == null)
				{
					// i-- keeps the index on the element that moved into the removed slot.
					list.RemoveAt(i--);
				}
			}

			list.Add(s);

			//We need it in order when playing animations
			list.Sort((AnimationSequence x, AnimationSequence y) =>
			{
				// List.Sort is unstable, so items with equal sequenceNumber may not stay in
				// subscription order, and which one is waited on can change.
				return x.sequenceNumber.CompareTo(y.sequenceNumber);
			}
			);

			sequenceCache[s.sequenceType] = list;
		}
	}


	//Remove old sequence from cache
	public void Unsubscribe(AnimationSequence s)
	{
		//Remove only if we don't already don't have the list with given sequence entry
		if (sequenceCache.ContainsKey(s.sequenceType))
		{
			int index = sequenceCache[s.sequenceType].IndexOf(s);
			if (index > -1)
			{
				// Nulls the slot instead of removing it, so a coroutine iterating this same list
				// keeps its indices.
				sequenceCache[s.sequenceType][index] = null;
			}
		}
	}
}
