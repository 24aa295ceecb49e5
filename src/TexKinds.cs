/// <summary>
/// Lists seven texture kinds numbered zero to six, with parent first.
/// </summary>
public enum TexKinds
{
	parent = 0,
	off = 1,
	on = 2,
	hole = 3,
	lens = 4,
	fk = 5,
	fkse = 6,
}
