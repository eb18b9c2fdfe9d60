using UnityEngine;

/// <summary>
/// Asset holding a gradient and the settings used to generate a ramp.
/// </summary>
[CreateAssetMenu]
public class RampAsset : ScriptableObject
{
    public Gradient gradient = new Gradient();
    public int size = 16;
    public bool up = false;
    public bool overwriteExisting = true;
}
