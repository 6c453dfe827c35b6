/*
 * Runs a scrolling announcement banner. It asks the server for messages once on Awake, again after
 * 60 seconds, then every 1020 seconds, and queues every message that comes back. Each frame,
 * horseLight either moves the current text 2 units left or takes the next message off the queue.
 * When the queue is empty the background is hidden. A message counts as finished once its x
 * position passes -textWidth.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Assets.Scripts.Menu.UIScreens
{
    public class UIHorselight : MonoBehaviour
    {
        /// <summary>
        /// Messages waiting to scroll. addQueue appends to it and horseLight removes one at a time.
        /// </summary>
        public Queue<string> strList = new Queue<string>();
        public RectTransform textObject;

        private float time = 0f;
        /// <summary>
        /// Delay before the next request. It starts at 60 and is raised to 1020 after the first
        /// timed request.
        /// </summary>
        private float intervalTime = 60f;
        /// <summary>
        /// True while a message is moving across. No new message is taken until it turns false.
        /// </summary>
        private bool isRun;
        public Text horseTxt;
        public GameObject imgBg;

        /// <summary>
        /// Half the text's preferred width plus 600. It is both the start x and, negated, the end x
        /// of the scroll.
        /// </summary>
        private float textWidth;

        public void Awake()
        {
            // Parks the text off to the side until the first message is set up.
            textObject.transform.localPosition = new Vector3(1200, 0, 0);
            time = 0;
            RequestTimer();
        }

        
        public void Update()
        {
            time += Time.deltaTime;
            if (time >= intervalTime)
            {
                intervalTime = 1020f;
                time = 0;
                RequestTimer();
            }

            horseLight();
        }

        public void RequestTimer()
        {
            StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestMainUIHorseLight(addQueue));
        }

        public void addQueue(string[] msg)
        {
            int num = msg.Length;
            for (int i = 0; i < num; i++)
            {
                strList.Enqueue(msg[i]);
            }
        }

        public void horseLight()
        {
            if (isRun)
            {
                // Moves 2 units per frame, so speed depends on frame rate. For a 400-wide text,
                // textWidth is 800 and the trip from 800 to -800 takes 800 frames.
                textObject.transform.localPosition = new Vector3(textObject.transform.localPosition.x - (float)2.0, textObject.transform.localPosition.y, 0);
                if (textObject.transform.localPosition.x <= -textWidth)
                {
                    isRun = false;              
                }
                return;
            }
            if (strList.Count > 0)
            {
                imgBg.SetActive(true);
                string str = strList.Dequeue();
                horseTxt.text = str;
                // For example, a preferredWidth of 300 gives 300/2 + 600 = 750.
                textWidth = horseTxt.preferredWidth / 2 + 600;
                textObject.sizeDelta = new Vector2(horseTxt.preferredWidth, 60);
                this.textObject.transform.localPosition = new Vector3(this.textWidth, 0, 0);
                isRun = true;
            }
            else
            {
                imgBg.SetActive(false);
            }

            
        }

        private void OnDestroy()
        {
            strList.Clear();
            // The queue is set to null here, so addQueue would throw if a late server reply
            // arrives after this object is destroyed.
            strList = null;
        }
    }
}
