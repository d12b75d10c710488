/*
 * An implementer drives a Unity Camera each fixed update and returns a bool.
 */
using UnityEngine;

public interface ICameraController
{
	bool FixedUpdateWithCamera(Camera c);
}
