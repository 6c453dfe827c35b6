/*
 * Holds global game flags: a started flag and an observable paused state.
 */
using UnityEngine;

public static class GameStateManager {
	
	public static bool GameStarted = true;
	public static Observable<bool> GamePaused = new Observable<bool>(false);
    
}
