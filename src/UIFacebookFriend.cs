/*
 * Shows one friend slot with a profile picture loaded by numeric social ID, and shows the index
 * number instead when the name is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFacebookFriend : MonoBehaviour 
{
	public Image profilePic;
	public Text name;
	public Text number;

	public void Init(string name = "", string fbID = "", int index = -1)
	{
		if (fbID.Length > 0)
		{
			profilePic.enabled = false;
			// The picture stays hidden until AssignPicture handles it. The ID must be a numeric
			// string.
			Singleton<SocialManager>.Instance.AssignPicture(profilePic, long.Parse(fbID));
			profilePic.color = Color.white;
		}

		this.name.text = name.ToUpper();

		if (name.Length == 0)
			number.text = index.ToString();
	}
}
