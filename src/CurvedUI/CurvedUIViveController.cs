/*
 * Declares two event delegates, one also passing controller index, button pressure and touchpad
 * axis.
 */
using UnityEngine;

namespace CurvedUI
{
	public delegate void ViveEvent(object sender);

	public struct ViveInputArgs
	{
		public uint controllerIndex;
		public float buttonPressure;
		public Vector2 touchpadAxis;
	}

	public delegate void ViveInputEvent(object sender, ViveInputArgs e);
}
