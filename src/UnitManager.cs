/*
 * Keeps the spawned units of a fight. SpawnUnit loads a prefab from Resources under Units, places
 * it at the origin, sets its team and records it, handing player units to the TapController. Each
 * frame every unit is compared with every other, and a unit flips only when the x order
 * contradicts its facing, so with two units each ends up facing the other. The death checks and
 * the reset work over the same list.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitManager : Singleton<UnitManager> {
    
    BaseUnit enemyUnit;
    BaseUnit playerUnit;

    List<BaseUnit> spawnedUnits = new List<BaseUnit>();

	void Update () {
        if (spawnedUnits.Count > 0)
            UpdateOrientation();
    }

    void CheckOrientation(BaseUnit u, BaseUnit u2) {
        Vector3 u1Pos = u.MyTransform.position;
        Vector3 u2Pos = u2.MyTransform.position;
        if (!u.IsLookingLeft && u1Pos.x > u2Pos.x) {
            u.SetLookingLeft(true);
        }
        else if (u.IsLookingLeft && u1Pos.x < u2Pos.x) {
            u.SetLookingLeft(false);
        }
    }

    void UpdateOrientation() {
        int count = spawnedUnits.Count;
        for(int i = 0; i < count; i++) {
            for(int j = 0; j < count; j++) {
                BaseUnit unit1 = spawnedUnits[i];
                BaseUnit unit2 = spawnedUnits[j];
                // The null checks skip list entries whose objects are already destroyed.
                if (unit1 != null && unit2 != null && unit1 != unit2) {
                    CheckOrientation(unit1, unit2);
                }
            }
        }
    }

    public BaseUnit SpawnUnit(string unitPrefab, Team unitTeam) {
        Transform unit = Instantiate(Resources.Load("Units/" + unitPrefab, typeof(Transform)), Vector3.zero, Quaternion.identity) as Transform;
        BaseUnit controller = unit.GetComponent<BaseUnit>();
        controller.SetTeam(unitTeam);
        // PlayerDead and EnemyDead read the last unit spawned for each team.
        if(unitTeam == Team.Player) {
            playerUnit = controller;
            FindObjectOfType<TapController>().SetControlledUnit(controller);
        }
        else {
            enemyUnit = controller;
        }
        spawnedUnits.Add(controller);
        return controller;
    }

    public void ResetUnits() {
        for(int i = 0; i < spawnedUnits.Count; i++) {
            spawnedUnits[i].DestroySpawnedProjectiles();
            if(spawnedUnits[i])
                DestroyImmediate(spawnedUnits[i].gameObject); 
        }
        spawnedUnits.Clear();
        playerUnit = enemyUnit = null;
    }

    public void DestroyUnit(BaseUnit u) {
        Destroy(u.gameObject);
    }

    public bool PlayerDead() {
        return playerUnit.IsDead;
    }

    public bool EnemyDead() {
        return enemyUnit.IsDead;
    }

    public bool SomebodyDead() {
        // Any dead unit in the list counts, whatever its team; Boss.Die uses this to block a
        // second death sequence.
        for(int i = 0; i < spawnedUnits.Count; i++) {
            if (spawnedUnits[i].IsDead) return true;
        }
        return false;
    }


}
