/*
 * On start, copies totalCount onto the required LoopScrollRect and has it refill its cells from
 * the end at index 0.
 */
using UnityEngine;

namespace RENNOTIA 
{
	[RequireComponent (typeof(UnityEngine.UI.LoopScrollRect))]
	[DisallowMultipleComponent]
	public class InitOnStart : MonoBehaviour
	{
		public int totalCount = -1;

		// Use this for initialization
		void Start ()
		{
			var ls = GetComponent<UnityEngine.UI.LoopScrollRect>();
			ls.totalCount = totalCount;
			ls.RefillCellsFromEnd(0);
		}
	}
}
