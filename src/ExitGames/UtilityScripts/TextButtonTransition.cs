/*
 * Gives a UI Text a hover effect, switching it to HoverColor while the pointer is over it and back
 * to NormalColor when it leaves.
 */
namespace ExitGames.UtilityScripts
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;


    /// <summary>
    /// Guarantees the Text that Awake fetches exists.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class TextButtonTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Text _text;


        public Color NormalColor = Color.white;


        public Color HoverColor = Color.black;



        public void Awake()
        {
            _text = GetComponent<Text>();
        }



        public void OnPointerEnter(PointerEventData eventData)
        {
            _text.color = HoverColor;
        }




        public void OnPointerExit(PointerEventData eventData)
        {
            _text.color = NormalColor;
        }
    }
}
