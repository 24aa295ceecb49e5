using System.Collections.Generic;

/// <summary>
/// One element row of articles.csv: its category, and its weight and price, one value for a single
/// element or one per size index (0 is 360, 3 is 180) for a sized one.
/// </summary>
public class ElementData
{
	public string cat;
	public bool isSingle;
	public float[] weight;
	public float[] price;
}

/// <summary>
/// A count of one element, for one size index or, with size -1, for every size.
/// </summary>
public class ElementPack
{
	public int size;
	public float count;
	public string name;
}

/// <summary>
/// A MODEL or MODEL GROUP row: the elements one model of an article is made of.
/// </summary>
public class Article
{
	public List<ElementPack> elPacks;
	public bool isSingle;
}
