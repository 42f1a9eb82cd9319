/*
 * Holds the global dynamic FTUE specification list set in the inspector, and exposes the most
 * recently constructed component through instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalDynamicFTUESpecifications : MonoBehaviour
{
    static public GlobalDynamicFTUESpecifications instance { get; private set; }

    public List<DynamicFTUE.FTUESpecification> m_GlobalDynamicFTUESpecifications;   

    public GlobalDynamicFTUESpecifications()
    {
        instance = this;
    }
}
