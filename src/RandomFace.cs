/*
 * At start, spawns one randomly chosen face prefab as a child of the spawn location; the prefab
 * array must not be empty.
 */
using UnityEngine;

public class RandomFace : MonoBehaviour
{
    public GameObject[] faceGameObjects;
    public Transform faceSpawnLocation;
    
    private void Start()
    {
        GameObject chosenFace = Instantiate(faceGameObjects[UnityEngine.Random.Range(0, faceGameObjects.Length)], faceSpawnLocation);
        chosenFace.transform.parent = faceSpawnLocation;
    }
}
