/*
 * Empty MonoBehaviour base for the AI controllers; its protected constructor allows construction
 * only through subclasses.
 */
using UnityEngine;

public class Controller : MonoBehaviour {
    protected Controller() {
    }
}
