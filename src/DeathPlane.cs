/*
 * Removes anything that lands on this plane: units take 10000 damage, obstacles are handed to the
 * ObstacleManager for removal, and any other rigidbody object is destroyed.
 */
using UnityEngine;

public class DeathPlane : MonoBehaviour {
	void OnCollisionEnter(Collision c) {
		if(c.rigidbody.CompareTag("Unit")) {
			BaseUnit unit = c.rigidbody.GetComponent<BaseUnit>();
			if(Singleton<GameController>.Instance.tutorial && unit.team == Team.Enemy) {
				// In the tutorial, enemy units are not killed; they are moved 15 units back toward
				// x = 0 from the first contact point, at height 0.5.
				unit.MyTransform.position = new Vector3(c.contacts[0].point.x > 0 ? c.contacts[0].point.x - 15f : c.contacts[0].point.x + 15f, 0.5f, 0);
				return;
			}
			unit.AddDamage(10000);
		} else if(c.rigidbody.CompareTag("Obstacle")) {
			BaseObstacle obs = c.rigidbody.GetComponent<BaseObstacle>();
			Singleton<ObstacleManager>.Instance.RemoveObstacle(obs);
		} else
			Destroy(c.rigidbody.gameObject);
	}
}
