/*
 * Turns the object mprSpeed degrees about world Y each frame, so the speed follows the frame rate;
 * the z angle is always zero.
 */
using System;
using UnityEngine;


[Serializable]
public class RotateParticles : MonoBehaviour
{
    float magicParticlesRotation = 10.0f;
    public float mprSpeed = 1.75f;
    public virtual void Start()
    {
    }
    public virtual void Update() => this.transform.Rotate(0, mprSpeed, 0 * magicParticlesRotation * Time.deltaTime, Space.World);
}
