/// <summary>
/// Quad kinds are the module kinds their slots start with: 1 (l1) or 3 (trs).
/// </summary>
public enum QuadKind
{
	Roller = 1,
}
