/*
 * Base event data that carries the game object an event is about.
 */
using System;
using UnityEngine;

public class GameEventArgs : EventArgs
{
    public readonly GameObject gameObject;

    public GameEventArgs(GameObject go)
    {
        this.gameObject = go;
    }
}
