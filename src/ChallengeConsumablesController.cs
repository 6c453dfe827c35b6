/*
 * Shows a consumables counter for one challenge, with a used count, an available count and add and
 * remove buttons that move one unit between the two pools. Init stores both counts and the
 * challenge type, shows the content and draws the state through UpdateValues. Each accepted click
 * changes the local counts first, redraws, and then sends a +1 or -1 update for the stored
 * challenge type to the database handler. A click keeps available plus used unchanged, so with 3
 * available and 1 used, an add gives 2 and 2.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeConsumablesController : MonoBehaviour
{
	#region Public Members
	public GameObject	content;		
	public Text 		usedValue;
	public Text 		totalValue;
	public Button		add;
	public Button		remove;

	public Image		addButtonImage;
	public Image		removeButtonImage;
	public Image		addImage1;
	public Image		addImage2;
	public Image		removeImage;
	#endregion

	#region Private Members
	private int totalAvailable;
	private int totalUsed;
	private int changes;
	private int challengeType;
	private Color disabledColor = new Color(0.015686275f, 0.60784316f, 0.6117647f, 1f);
	private Color enabledColor = new Color(0.30588236f, 0.7411765f, 0.9254902f, 1f);
	#endregion

	#region Methods
	public void Init(int available, int used, int type)
	{
		totalAvailable = available;
		totalUsed = used;
		challengeType = type;
		changes = 0;

		content.SetActive(true);
		UpdateValues();
	}

	public void Hide()
	{
		content.SetActive(false);
	}

	private void UpdateValues()
	{
		// The add button is disabled when nothing is left: its icons are tinted disabledColor on a
		// white background, and when enabled it swaps to white icons on enabledColor.
		if (totalAvailable <= 0)
		{
			add.interactable = false;
			addImage1.color = disabledColor;
			addImage2.color = disabledColor;
			addButtonImage.color = Color.white;
		}
		else
		{
			add.interactable = true;
			addImage1.color = Color.white;
			addImage2.color = Color.white;
			addButtonImage.color = enabledColor;
		}

		// The same enabled and disabled styling is applied to the remove button, depending on
		// whether anything is in use.
		if (totalUsed <= 0)
		{
			remove.interactable = false;
			removeImage.color = disabledColor;
			removeButtonImage.color = Color.white;
		}
		else
		{
			remove.interactable = true;
			removeImage.color = Color.white;
			removeButtonImage.color = enabledColor;
		}


		usedValue.text = totalUsed.ToString();
		totalValue.text = totalAvailable.ToString();
	}

	public void OnAddClicked()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		// With none available, the counts stay unchanged and a localized hint is shown instead of
		// sending a request.
		if (totalAvailable > 0)
		{
			changes++;
			totalUsed++;
			totalAvailable--;
			UpdateValues();
			Singleton<DatabaseHandler>.Instance.RequestUpdateChallengeConsumables(1, challengeType);
		}		
		else
		{
			Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoTraps"));
		}
	}

	public void OnRemoveClicked()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		// With nothing in use, the click only plays the tap sound and sends no request.
		if (totalUsed > 0)
		{
			changes--;
			totalUsed--;
			totalAvailable++;
			UpdateValues();
			Singleton<DatabaseHandler>.Instance.RequestUpdateChallengeConsumables(-1, challengeType);
		}
	}	
	#endregion
}
