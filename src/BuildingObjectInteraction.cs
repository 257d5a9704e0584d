/*
 * Animates the opening and closing of building pieces and handles using them. OpenObject is a
 * server command that any client may call. For a window it flips isOpen at once and starts a
 * coroutine that lerps the vertical scale. For a door it starts a coroutine that swings it ±90
 * degrees or back to its start rotation. The synced isOpen and isUpdated flags decide which door
 * animation runs and block new door commands during a swing. UseObject runs locally and either
 * opens the crafting inventory or moves the respawn point to this bed.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class BuildingObjectInteraction : NetworkBehaviour
{
    /// <summary>
    /// Cached in Start and always this object's own transform.
    /// </summary>
    private Transform parentTransform;

    public float doorSpeed = 2f;

    /// <summary>
    /// Windows set this in the command itself, while doors set it inside the coroutine once the
    /// swing starts.
    /// </summary>
    [SyncVar] private bool isOpen;
    /// <summary>
    /// True while a door coroutine is rotating, so door commands that arrive mid-swing are ignored.
    /// </summary>
    [SyncVar] private bool isUpdated;

    private Coroutine activeCoroutine;

    private Vector3 doorStartPosition;
    /// <summary>
    /// Euler angles recorded once in Start, which CloseDoor returns to whichever way the door
    /// opened.
    /// </summary>
    private Vector3 doorStartRotation;
    private PlayerController player;

    void Start()
    {
        parentTransform = transform;

        doorStartPosition = parentTransform.position;
        doorStartRotation = parentTransform.rotation.eulerAngles;
    }

    [Command(requiresAuthority = false)]
    public void OpenObject(GameObject _player)
    {
        if (parentTransform.GetComponent<buildingComponent>().componentType == buildingComponent.buildingComponentType
            .window)
        {
            if (!isOpen)
            {
                // Stopping the previous animation keeps two coroutines from writing the same
                // transform at once.
                if (activeCoroutine != null)
                {
                    StopCoroutine(activeCoroutine);
                }

                activeCoroutine = StartCoroutine(OpenWindow());
                isOpen = true;
            }
            else
            {
                if (activeCoroutine != null)
                {
                    StopCoroutine(activeCoroutine);
                }

                activeCoroutine = StartCoroutine(CloseWindow());
                isOpen = false;
            }
        }
        else if (parentTransform.GetComponent<buildingComponent>().componentType ==
                 buildingComponent.buildingComponentType.door)
        {
            // The isUpdated check makes a door ignore clicks during a swing, while windows have no
            // such guard.
            if (!isOpen && !isUpdated)
            {
                if (activeCoroutine != null)
                {
                    StopCoroutine(activeCoroutine);
                }

                // This is the dot product of the door's forward and the unit vector to the player.
                // A player straight in front gives 1, one behind gives -1, and one exactly beside
                // gives 0, which counts as front.
                float ForwardAmount = Vector3.Dot(transform.forward, (_player.transform.position - transform.position).normalized);

                activeCoroutine = StartCoroutine(OpenDoor(ForwardAmount));
            }
            else if (isOpen && !isUpdated)
            {
                if (activeCoroutine != null)
                {
                    StopCoroutine(activeCoroutine);
                }

                activeCoroutine = StartCoroutine(CloseDoor());
            }
        }
    }

    public void UseObject()
    {
        if (parentTransform.GetComponent<buildingComponent>().componentType ==
            buildingComponent.buildingComponentType.craftingTable)
        {
            // The flag stops the inventory from being opened again while the crafting table is in
            // use.
            if (!InventoryManager.Instance.isInCraftingTable)
            {
                InventoryManager.Instance.isInCraftingTable = true;

                UIManager._instance.player.GetComponent<PlayerController>().OpenInventory();
            }
        }
        else if (parentTransform.GetComponent<buildingComponent>().componentType ==
                 buildingComponent.buildingComponentType.bed)
        {
            // The first child of the network manager serves as the respawn marker, and it is moved
            // onto the bed before being passed to the player.
            MainMenuManager.instance.networkManagerSteam.transform.GetChild(0).position = gameObject.transform.position;
            UIManager._instance.player.GetComponent<PlayerHability>()
                .SetPointRespawnPlayer(MainMenuManager.instance.networkManagerSteam.transform.GetChild(0));
        }
    }

    IEnumerator OpenWindow()
    {
        float progress = 0;

        while (progress <= 1)
        {
            // Each frame lerps from the current scale rather than a fixed start, so the Y value
            // closes in on 0.1 faster than linearly. Progress reaches 1 after about one second.
            parentTransform.localScale = Vector3.Lerp(
                parentTransform.localScale,
                new Vector3(parentTransform.localScale.x, 0.1f, parentTransform.localScale.z),
                progress
            );

            progress += Time.deltaTime * 1f;

            yield return null;
        }
    }

    IEnumerator CloseWindow()
    {
        float progress = 0;

        while (progress <= 1)
        {
            parentTransform.localScale = Vector3.Lerp(
                parentTransform.localScale,
                new Vector3(parentTransform.localScale.x, 1, parentTransform.localScale.z),
                progress
            );

            progress += Time.deltaTime * 1f;

            yield return null;
        }
    }

    IEnumerator OpenDoor(float ForwardAmount)
    {
        Quaternion startRotation = parentTransform.rotation;

        Quaternion endRotation;

        // A non-negative ForwardAmount adds 90 degrees of yaw and a negative one subtracts 90.
        // Only Y is kept, so any X or Z tilt becomes zero.
        if (ForwardAmount >= 0)
        {
            endRotation =
                Quaternion.Euler(new Vector3(0, 90 + parentTransform.rotation.eulerAngles.y, 0));
        }
        else
        {
            endRotation =
                Quaternion.Euler(new Vector3(0, -90 + parentTransform.rotation.eulerAngles.y, 0));
        }

        isOpen = true;

        for (float time = 0; time < 1; time += Time.deltaTime)
        {
            // The flag is set again on every frame and cleared only after the final snap.
            isUpdated = true;
            parentTransform.rotation = Quaternion.Slerp(startRotation, endRotation, time);
            yield return null;
        }

        // The last Slerp used t below 1, so the door is snapped to the exact end rotation.
        parentTransform.rotation = endRotation;
        isUpdated = false;
    }

    IEnumerator CloseDoor()
    {
        Quaternion startRotation = parentTransform.rotation;

        Quaternion endRotation = Quaternion.Euler(doorStartRotation);

        isOpen = false;

        for (float time = 0; time < 1; time += Time.deltaTime)
        {
            isUpdated = true;
            parentTransform.rotation = Quaternion.Slerp(startRotation, endRotation, time);
            yield return null;
        }

        parentTransform.rotation = endRotation;
        isUpdated = false;
    }

    public void resetRespawn()
    {
        // Moves the shared respawn marker back to a fixed world position.
        MainMenuManager.instance.networkManagerSteam.transform.GetChild(0).position =
            new Vector3(49.04f, 1.0249715f, -344.56824f);
    }
}
