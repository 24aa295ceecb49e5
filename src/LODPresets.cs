/// <summary>
/// Lists three presets, C, E and B, numbered zero to two.
/// </summary>
public enum LODPresets
{
	C = 0,
	E = 1,
	B = 2,
}
