/*
 * A collectible coin, diamond or experience pickup that pops out of its spawn point and disappears
 * after timeToLive seconds of unpaused physics time. DoDrop must be called to launch it and start
 * the countdown. Touching a Unit-tagged collider on layer 20, or a direct PickupDrop call, credits
 * the matching currency, updates round analytics, plays the collect sound unless muted, starts the
 * pickup text animation and destroys the drop.
 */
using UnityEngine;
using UnityEngine.UI;

public class Drop : MonoBehaviour {
	public Transform myTransform;
	public Rigidbody myRigidbody;
	public MeshRenderer graphicsRenderer;
	public DropType dropType;

	public Text pickupText;

	public float timeToLive = 5f;
	private float ttl;

	private float maxInterval = 0.4f;
	private float minInterval = 0.3f;
	private float interval;
	private float timer;

	private bool running;

	public void DoDrop() {
		myRigidbody.velocity = Vector3.zero;
		myTransform.position = new Vector3(myTransform.position.x, myTransform.position.y + 0.8f, myTransform.position.z);
		// The force is mostly upward with a half-strength push to a random side, scaled by 300 and
		// a random factor between 0.5 and 1.1.
		Vector3 dir = (Vector3.up + (Random.Range(0, 2) == 0 ? Vector3.left : Vector3.right) * 0.5f) * 300f * Random.Range(0.5f, 1.1f);
		myRigidbody.AddForce(dir);
		ttl = timeToLive;
		timer = timeToLive;
		interval = maxInterval;
		running = true;
	}

	void FixedUpdate() {
		if(GameStateManager.GamePaused.Value)
			return;

		if(running) {
			// Only in the last third of the drop's life (1.67 s or less for the default 5 s) does
			// timer count down from timeToLive, so interval eases from 0.4 toward 0.3; after those
			// 1.67 s, timer is about 3.33 and interval about 0.367.
			if(ttl <= timeToLive / 3f) {
				interval = minInterval + (timer / timeToLive) * (maxInterval - minInterval);
				timer -= Time.fixedDeltaTime;
				if(timer < 0)
					timer = 0;
			}
			ttl -= Time.fixedDeltaTime;
			// The drop expires on its own, which is why lists holding drops must expect destroyed
			// entries.
			if(ttl <= 0)
				Destroy(gameObject);
		}
	}

	public void PickupDrop(bool muted = false) {
		switch(dropType) {
		case DropType.Coin:
			Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.money_collected++;
			Singleton<GameSettings>.Instance.AddCoin();
			break;
		case DropType.Diamond:
			Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.gems_collected++;
			Singleton<GameSettings>.Instance.AddDiamond();
			break;
		case DropType.Exp:
			Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.xp_collected++;
			Singleton<GameSettings>.Instance.AddExp();
			break;
		}
		// Bulk collection passes muted so that many pickups at once do not each play the sound.
		if(!muted)
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioGame>.Instance.coinCollect);

		pickupText.enabled = true;
		pickupText.GetComponent<TextAnimation>().Play();

		Destroy(gameObject);
	}

	void OnTriggerEnter(Collider c) {
		// Only objects on layer 20 that are also tagged Unit collect the drop.
		if(c.gameObject.layer == 20 && c.gameObject.CompareTag("Unit"))
			PickupDrop();
	}
}
