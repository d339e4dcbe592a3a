/*
 * Pulses a 2D light. Phase counts seconds, and intensity swings between offset minus amplitude and
 * offset plus amplitude: 0.5 to 1.5 for offset 1 and amplitude 0.5.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using TMPro;

public class BadBezi : MonoBehaviour
{
    public float offset;
    public float amplitude;
    public float phase;
    public float waveLength;
    public Light2D l;

    // Update is called once per frame
    void Update()
    {
        phase += Time.deltaTime;
        l.intensity = Mathf.Sin(phase*waveLength)*amplitude + offset;
    }
}
