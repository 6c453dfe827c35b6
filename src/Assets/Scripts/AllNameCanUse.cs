/*
 * Serializable list of first and second name pairs, stored together as a single editable asset.
 */
using UnityEngine;
namespace Assets.Scripts
{
    [System.Serializable]
    public class playNameByExcel
    {
        public string firstName;
        public string secendName;
    }

    public class AllNameCanUse : ScriptableObject
    {
        public playNameByExcel[] dataArray; // name using in game
    }
}
