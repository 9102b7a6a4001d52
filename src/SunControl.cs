/*
 * Rotates the sun object at constant degrees per second about its x and y axes; for example, 2 on
 * x turns it 120 degrees a minute.
 */
using UnityEngine;

public class SunControl : MonoBehaviour
{
    [Range(-10f, 10f)]
    public float sunRotationSpeed_x;
    [Range(-10f, 10f)]
    public float sunRotationSpeed_y;

    void Update()
    {

            gameObject.transform.Rotate(sunRotationSpeed_x * Time.deltaTime, sunRotationSpeed_y * Time.deltaTime, 0);
    }
}
