/*
 * Moves this object at constant per-second speeds; Translate with no Space argument moves along
 * the object's own local axes.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    [Range(-25f, 25f)]
    public float cameraMoveSpeed_x;
    [Range(-25f, 25f)]
    public float cameraMoveSpeed_y;
    [Range(-25f, 25f)]
    public float cameraMoveSpeed_z;

    void Update()
    {

            gameObject.transform.Translate(cameraMoveSpeed_x * Time.deltaTime, cameraMoveSpeed_y * Time.deltaTime, cameraMoveSpeed_z * Time.deltaTime);
    }
}
