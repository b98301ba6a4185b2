/*
 * Declares a Unity component that holds no fields or methods.
 */
using UnityEngine;

public class ObjectPooler : MonoBehaviour
{
}
