/// <summary>
/// Enumerates drag modes none, left, right or both, and keyboard modes none plus four others.
/// </summary>
public enum VRDragMode
{
	none = 0,
	left = 1,
	right = 2,
	both = 3,
}

public enum VRKeyboardMode
{
	none = 0,
	save = 1,
	export = 2,
	screenshot = 3,
	photo = 4,
}
