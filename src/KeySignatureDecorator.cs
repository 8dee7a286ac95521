/*
 * Caches its own Transform in Awake, in a public field that hides the inherited property.
 */
using UnityEngine;

public class KeySignatureDecorator : MonoBehaviour
{
	[System.NonSerialized] public Transform transform;
	public DecoratorType Type;
    void Awake()
    {
	    transform = base.transform;
    }
}
