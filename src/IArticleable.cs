/*
 * Contract for objects that expose an article's kind, text, position and visibility timing.
 */
using UnityEngine;

public interface IArticleable
{
	bool IsShowArticle();
	bool IsArticleVisible();
	float GetVisChangeTime();
	ArticleKinds GetArticleKind();
	void UpdateArticleVisibility();
	Vector3 GetArticlePos();
	string GetArticle();
}
