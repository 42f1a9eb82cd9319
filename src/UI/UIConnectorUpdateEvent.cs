/*
 * Defines a game event type that carries no data beyond its type.
 */
using UnityEngine;

public class UIConnectorUpdateEvent : ZGameEvent
{
    public UIConnectorUpdateEvent()
    {
    }
}
