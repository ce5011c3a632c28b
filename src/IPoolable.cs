using System;
using UnityEngine;

/// <summary>
/// Pool-able GameObjects implement the IPoolable interface and raise event when they "die".
/// </summary>
interface IPoolable
{
    /// <summary>
    /// Raised when the object "dies".
    /// </summary>
    event EventHandler<GameEventArgs> EndOfLife;
    void Recycle();
}
