/*
 * Sets a 250-unit culling distance for chosen layers on this object's camera at start.
 */
using UnityEngine;

public class CullingCam : MonoBehaviour
{
    void Start()
    {
        Camera cam = GetComponent<Camera>();
        float[] distances = cam.layerCullDistances;
        distances[4] = 250; //Water
        distances[6] = 250; //Vegetation
        distances[7] = 250; //Grass
        distances[8] = 250; //Trees
        distances[10] = 250; //Enemies
        distances[11] = 250; //Boss
        // The array must be assigned back for the camera to apply it.
        cam.layerCullDistances = distances;
    }
    void Update()
    {
    }
}
