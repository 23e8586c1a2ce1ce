/*
 * Keeps named multicast callbacks on a static instance claimed by the first Awake. Both static
 * methods go through it, so an EventManager must exist first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventManager : MonoBehaviour
{
    public static EventManager instance;
    Dictionary<string, Action> listeners = new Dictionary<string, Action>();

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    public static void StartListening(string eventName, Action listener)
    {
        instance.listeners.TryGetValue(eventName, out var existing);
        // A missing entry gives the listener alone; later listeners chain and run in the order
        // added.
        instance.listeners[eventName] = existing + listener;
    }

    public static void TriggerEvent(string eventName)
    {
        if (instance.listeners.TryGetValue(eventName, out var listener))
        {
            listener();
        }
    }
}
