/*
 * Adds no behaviour of its own: both Start and Update are empty.
 */
using UnityEngine;

public class HackDontAutoDisableParticleSystems : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
