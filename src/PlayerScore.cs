/*
 * Shows the crown object when ShowCrown is called.
 */
using UnityEngine;

public class PlayerScore : MonoBehaviour {
    public GameObject crown;
    public void ShowCrown() {
        crown.SetActive(true);
    }
}
