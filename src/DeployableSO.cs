/*
 * Asset type, created from the editor's Create menu, that holds a deployable item's name, value
 * and the prefab it places.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewDeployable", menuName = "Game Content/Deployable", order = 1)]
public class DeployableSO : ScriptableObject
{
    public string itemName;
    public float value;

    public GameObject deployablePrefab;
}
