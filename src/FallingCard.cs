/*
 * Drifts a card sprite downward while spinning it at speeds chosen at random in Start, and removes
 * it after 25 seconds or once it leaves view while below the main camera.
 */
using UnityEngine;

public class FallingCard : MonoBehaviour
{
    private float rotSpeed;
    private float fallSpeed;

    private float life;

    void Start()
    {
        rotSpeed = UnityEngine.Random.Range(4f,8f);
        // About half the cards spin the other way.
        if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
            rotSpeed *= -1f;
        fallSpeed = UnityEngine.Random.Range(0.5f,1f);
        life = 25f;
    }

    private void Update()
    {
        life -= Time.deltaTime;
        if (life <= 0)
        {
            Destroy(gameObject);
            return;
        }
        Vector2 pos = transform.position;
        transform.Rotate(0, 0, Time.deltaTime * rotSpeed);
        pos.y -= Time.deltaTime * fallSpeed;
        transform.position = pos;
    }

    private void OnBecameInvisible()
    {
        if (Camera.main == null)
            return;
        if (transform == null)
            return;
        // Cards out of view above the camera are kept.
        if(Camera.main.transform.position.y > transform.position.y)
            Destroy(gameObject);
    }
}
