using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Debug control where the mouse wheel changes game speed in 0.1 steps. Scrolling forward raises
/// the scale toward 1, and scrolling back lowers it to a floor near 0.1. The physics step is
/// rescaled each time, and the optional label shows the rounded value. On quit, both settings
/// return to their defaults.
/// </summary>
public class AdjustTimeScale : MonoBehaviour
{
    TextMeshProUGUI textMesh;
    // Start is called before the first frame update
    void Start()
    {
        textMesh = GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        

        if (Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
        {
            // Steps are taken only below 1, so the scale never goes past about 1.
            if (Time.timeScale < 1)
            {
                Time.timeScale += 0.1f;
            }
            // Physics keeps the same number of steps per game second. For example, a scale of 0.5
            // gives a step of 0.01.
            Time.fixedDeltaTime = 0.02F * Time.timeScale;

            if(textMesh != null)
            {
                textMesh.text = "Time Scale : " + Math.Round(Time.timeScale, 2).ToString();
            }
        }
        else if (Input.GetAxis("Mouse ScrollWheel") < 0f) // backwards
        {
            // At 0.2 or more a step is allowed, so 0.2 becomes about 0.1 and no lower.
            if (Time.timeScale >= 0.2f)
            {
                Time.timeScale -= 0.1f;
            }
            Time.fixedDeltaTime = 0.02F * Time.timeScale;

            if (textMesh != null)
            {
                textMesh.text = "Time Scale : " + Math.Round(Time.timeScale, 2).ToString();
            }
        }
    }

    /// <summary>
    /// This restores normal speed and the 0.02 physics step.
    /// </summary>
    private void OnApplicationQuit()
    {
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02F;
    }

}
