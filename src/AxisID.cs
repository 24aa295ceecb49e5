/// <summary>
/// Numbers six axis identifiers from zero upward, keeping minus one for unknown.
/// </summary>
public enum AxisID
{
	unknown = -1,
	x = 0,
	mx = 1,
	y = 2,
	my = 3,
	z = 4,
	mz = 5,
}
