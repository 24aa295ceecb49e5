/// <summary>
/// Lists four article kinds, numbered zero to three, that IArticleable reports.
/// </summary>
public enum ArticleKinds
{
	text = 0,
	circle = 1,
	capsule = 2,
	module = 3,
}
