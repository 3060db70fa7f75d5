/*
 * In Start, sets a Player's experience, message and speed, reads each value back and prints it to
 * the console.
 */
using UnityEngine;

public class Game : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Player player = new Player();
        player.Experience = 1000;
        int exp;
        exp = player.Experience;
        print(exp); // 1000
        player.Message = "Please select the object";
        string message;
        message = player.Message;
        print(message); // Please select the object
        player.Speed = 100.0f;
        print(player.Speed); // 100
    }
}
