// Stand-in for the LoopScrollRect plug-in's UnityEngine.UI.LoopScrollRect: a list that keeps its
// row count. Building and drawing the cells is plain: refilling draws nothing, clearing empties the
// list.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LoopScrollRect : UIBehaviour
    {
        public int totalCount;

        public void RefillCellsFromEnd(int offset = 0)
        {
        }

        public void ClearCells()
        {
            totalCount = 0;
        }
    }
}
