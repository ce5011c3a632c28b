/*
 * Asset that holds a single text value, stored as a ScriptableObject.
 */
using UnityEngine;

public class CommitHash : ScriptableObject
{
    public string Text;
}
