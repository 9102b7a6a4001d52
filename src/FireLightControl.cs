/*
 * Flickers a Light's intensity between minIntensity and maxIntensity by sampling Perlin noise
 * along time.
 */
using UnityEngine;

public class FireLightControl : MonoBehaviour
{
    [Range(0f, 8f)]
    public float minIntensity = 1.5f;
    [Range(0f, 8f)]
    public float maxIntensity = 2.5f;

    private Light fireLight;
    private float randomValue;
    // Use this for initialization
    void Start()
    {
        fireLight = GetComponent<Light>();
        // A random row offset lets several fires sample different noise rows instead of flickering
        // in step.
        randomValue = Random.Range(0f, 65000f);
    }

    // Update is called once per frame
    void Update()
    {
        // Perlin noise is roughly 0 to 1, so with the defaults a value of 0.5 gives intensity 2.0.
        float noise = Mathf.PerlinNoise(randomValue, Time.time);
        fireLight.intensity = Mathf.Lerp(minIntensity, maxIntensity, noise);
    }
}
