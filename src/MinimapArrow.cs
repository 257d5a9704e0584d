/*
 * Stores which minimap icon an arrow points at; null marks it free.
 */
using UnityEngine;

public class MinimapArrow : MonoBehaviour
{
    [SerializeField]
    private GameObject target;

    public GameObject Target { get => target; set => target = value; }
}
