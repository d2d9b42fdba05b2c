/*
 * Holds one integer tier value, serialized and editable in the inspector.
 */
using UnityEngine;

public class Tier : MonoBehaviour {

    public int tier;

    }
