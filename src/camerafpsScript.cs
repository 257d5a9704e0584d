/*
 * Mouse look. It pitches this camera and yaws the player body from mouse movement, but only when
 * the player is not paused or in the inventory.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class camerafpsScript : MonoBehaviour
{
    private float mouseSensitivity =5f;
    public Transform playerBody;

    public float xRotation;
    void Start()
    {
       Cursor.lockState = CursorLockMode.Locked;
    }
    
    void Update()
    {
        // Look runs only while IsNotInPauseOrInventory returns true.
        if (transform.root.GetComponent<PlayerController>().IsNotInPauseOrInventory())
        {
            // For example, a delta of 20 with sensitivity 5 and a deltaTime of 0.02 gives 2
            // degrees.
            float mouseX = Mouse.current.delta.x.ReadValue() * mouseSensitivity * Time.deltaTime;
            float mouseY = Mouse.current.delta.y.ReadValue() * mouseSensitivity * Time.deltaTime;

            // Subtracting makes upward mouse movement tilt the view up. The clamp to ±90 stops the
            // camera flipping over.
            xRotation -= mouseY;
            xRotation = Mathf.Clamp(xRotation, -90f, 90f);
            transform.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
            playerBody.Rotate(Vector3.up * mouseX);
        }
    }
}
