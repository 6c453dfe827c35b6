/*
 * Spawns a challenge-score label under this canvas, and the label's animation destroys the canvas
 * when it ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitCanvas : MonoBehaviour
{

    public ChallengeScoreText scoreTextPrefab;

    private void Awake()
    {
        Canvas c = GetComponent<Canvas>();
        c.worldCamera = Camera.main;
    }

    public void ShowChallengeScore(int score)
    {
        ChallengeScoreText textObject = Instantiate<ChallengeScoreText>(scoreTextPrefab, transform);
        RectTransform rectTransform = textObject.GetComponent<RectTransform>();

        rectTransform.anchoredPosition = new Vector2(-0.4f, 2.1f);
        // Positive scores get a plus sign: 5 shows "+5", while 0 and -3 show "0" and "-3".
        string text = (score > 0) ? ("+" + score.ToString()) : score.ToString();
        textObject.SetScoreText(text);
        // Passing this canvas's GameObject means the whole canvas, with the label as its child, is
        // destroyed once the label finishes rising.
        textObject.Show(this.gameObject);
    }

}
