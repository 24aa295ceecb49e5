/*
 * Loads a comma-separated catalogue at startup and builds a bill of materials from the current
 * scene. Awake fills three things from articles.csv: element data (category, and weight and price
 * per size), article recipes (packs of elements with counts, optionally tied to one size), and a
 * PARAMETER row that sets price visibility and thirteen colours. GenerateArticles counts models
 * per kind and size index, expands each kind through its article's packs into per-category element
 * quantities, and rounds them up. It then formats either a rich-text specification or a plain-text
 * price table. The nested comparers read the static instance, so Awake must have run before
 * GenerateArticles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Globalization;


public class Articles : MonoBehaviour {

	/// <summary>
	/// Set in Awake; CatComparer and ElComparer read their order lists through it.
	/// </summary>
	public static Articles inst;


	/// <summary>
	/// Keyed by element name from column 1; Add throws if a name repeats in the file.
	/// </summary>
	Dictionary<string, ElementData> elements; 
	/// <summary>
	/// Keyed by article name; ModelsPool meshes refer to these names.
	/// </summary>
	public Dictionary<string, Article> articles;

	/// <summary>
	/// Categories in the order they first appear in the file; CatComparer sorts output by this
	/// index.
	/// </summary>
	public List<string> catOrder;
	public List<string> elOrder;

	/// <summary>
	/// Read from the PARAMETER row; when false, the Estimate object is hidden and the specification
	/// omits the price line.
	/// </summary>
	public bool isShowPrices = true;

	private void Awake()
	{
		inst = this;
		elements = new Dictionary<string, ElementData>();
		articles = new Dictionary<string, Article>();
		catOrder = new List<string>();
		// Runs after the collections are created, because ParseString writes into them.
		ReadFile();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void ReadFile()
	{
		string file = Application.dataPath + "/articles.csv";
		var sr = new StreamReader(file);
		while (!sr.EndOfStream)
		{
			string line = sr.ReadLine();
			// Lines are parsed one by one, so file order decides catOrder and elOrder.
			ParseString(line);
		}
		sr.Close();
	}


	void ParseString(string str)
	{
		// Plain comma split, so no field can contain a comma; missing values become empty strings.
		string[] arr = str.Split(new char[] { ',' });
		// Skips the header row and any row with an empty first field.
		if (arr[0] == "Category" || arr[0] == string.Empty)
			return;

		if (arr[0] == "PARAMETER")
		{
			// Lower-casing lets "TRUE" or "True" parse as true.
			isShowPrices = bool.Parse(arr[1].ToLower());
			if (!isShowPrices)
			{
				GameObject.Find("Estimate").SetActive(false);
			}

			// Columns 2 to 14 hold thirteen "r g b" triples in 0–255, stored at colors[1..13];
			// e.g. "255 0 51" gives (1, 0, 0.2).
			for (int i = 1; i <= 13; i++)
			{
				string[] strs = arr[i+1].Split(new char[] { ' ' });
				int r = int.Parse(strs[0]);
				int g = int.Parse(strs[1]);
				int b = int.Parse(strs[2]);
				Color col = new Color((float)r / 255, (float)g / 255, (float)b / 255);
				Global.inst.colors[i] = col;
			}
		}
		else if (arr[0] == "MODEL" || arr[0] == "MODEL GROUP")
		{			
			List<ElementPack> packs = new List<ElementPack>();
			// Packs start at column 2 and stop at the first empty field.
			for (int i=2;arr[i]!=string.Empty;i++)
			{
				ElementPack pack = new ElementPack();

				string s = arr[i];
				// An optional size prefix such as "(240) " is five characters plus a space, hence
				// Remove(0, 6); e.g. "(240) 1.5 X" gives size 2, count 1.5, name "X".
				if (s[0] == '(')
				{
					string part = s.Substring(0, 5);
					if (part == "(180)")
					{
						pack.size = 3;
					}
					else if (part == "(240)")
					{
						pack.size = 2;
					}
					else if (part == "(300)")
					{
						pack.size = 1;
					}
					else if (part == "(360)")
					{
						pack.size = 0;
					}
					else
					{
						Debug.LogError("Unknown size - " + part);
					}
					s = s.Remove(0, 6);
				}
				else
				{
					// Size -1 means the pack applies to every size.
					pack.size = -1;
				}

				string[] strs = s.Split(new char[] { ' ' });
				// Invariant culture keeps '.' as the decimal separator whatever the system locale.
				pack.count = float.Parse(strs[0], CultureInfo.InvariantCulture);
				pack.name = strs[1];
				packs.Add(pack);
			}

			Article art = new Article();
			art.elPacks = packs;
			art.isSingle = arr[0]=="MODEL";

			articles.Add(arr[1], art);
		}
		else
		{
			ElementData el = new ElementData();
			el.cat = arr[0];
			if (!catOrder.Contains(arr[0]))
				catOrder.Add(arr[0]);
			if (!elOrder.Contains(arr[1]))
				elOrder.Add(arr[1]);
			// An empty column 3 marks a single-size element: weight in column 2, price in column
			// 6.
			if (arr[3] == string.Empty)
			{
				el.isSingle = true;

				el.weight = new float[1];
				el.weight[0]= float.Parse(arr[2], CultureInfo.InvariantCulture);

				el.price = new float[1];
				el.price[0] = float.Parse(arr[6], CultureInfo.InvariantCulture);
			}
			else
			{
				el.isSingle = false;

				// Columns 2–5 hold weights and 6–9 prices from size index 3 down to 0, so index 0
				// ("360") comes from columns 5 and 9.
				el.weight = new float[4];
				el.weight[0] = float.Parse(arr[5], CultureInfo.InvariantCulture);
				el.weight[1] = float.Parse(arr[4], CultureInfo.InvariantCulture);
				el.weight[2] = float.Parse(arr[3], CultureInfo.InvariantCulture);
				el.weight[3] = float.Parse(arr[2], CultureInfo.InvariantCulture);

				el.price = new float[4];
				el.price[0] = float.Parse(arr[9], CultureInfo.InvariantCulture);
				el.price[1] = float.Parse(arr[8], CultureInfo.InvariantCulture);
				el.price[2] = float.Parse(arr[7], CultureInfo.InvariantCulture);
				el.price[3] = float.Parse(arr[6], CultureInfo.InvariantCulture);
			}
			elements.Add(arr[1], el);
		}
	}


	/// <summary>
	/// Names missing from catOrder get IndexOf -1 and so sort first.
	/// </summary>
	public class CatComparer : IComparer<string>
	{
		public int Compare(string a, string b)
		{
			return inst.catOrder.IndexOf(a).CompareTo(inst.catOrder.IndexOf(b));
		}
	}

	/// <summary>
	/// Keys are "name" or "name*size"; different names sort by elOrder, and sizes of one name
	/// compare as strings, e.g. "180" before "240".
	/// </summary>
	public class ElComparer : IComparer<string>
	{
		public int Compare(string a, string b)
		{
			string[] arr1 = a.Split(new char[] { '*' });
			string[] arr2 = b.Split(new char[] { '*' });
			if (arr1.Length==1 || arr2.Length==1 || arr1[0]!=arr2[0])
				return inst.elOrder.IndexOf(arr1[0]).CompareTo(inst.elOrder.IndexOf(arr2[0]));
			else
				return arr1[1].CompareTo(arr2[1]);
		}
	}

	public string GenerateArticles(bool isEstimation = false)
	{
		// Counts every present module, including those whose body texKind is off; this is the
		// "Triangles" figure.
		int countModules = 0;
		foreach (var mod in Global.inst.modules)
		{
			if (!mod.IsPresent)
				continue;
			countModules++;
		}


		// The comparer makes categories come out in file order.
		SortedDictionary<string, Dictionary<string, float>> resel = new SortedDictionary<string, Dictionary<string, float>>(new CatComparer());


		float weight = 0;
		float price = 0;

		// Per model kind, counts of present, non-off module bodies by size index; modelSize must
		// lie in 0..3.
		var allParts = new Dictionary<ModelKind, int[]>();

		foreach (var mod in Global.inst.modules)
		{
			if (!mod.IsPresent)
				continue;
			if (mod.GetBody.texKind == TexKinds.off)
				continue;
			if (!allParts.ContainsKey(mod.GetBody.modelKind))
			{
				allParts.Add(mod.GetBody.modelKind, new int[4]);
			}
			allParts[mod.GetBody.modelKind][mod.GetBody.modelSize]++;
		}

		// Kinds beyond the meshes array or with an empty article name contribute nothing.
		foreach (ModelKind mk in System.Enum.GetValues(typeof(ModelKind)))
		{
			if ((int)mk > ModelsPool.inst.meshes.Length - 1)
				continue;
			string artName = ModelsPool.inst.meshes[(int)mk].article;
			if (artName == string.Empty)
				continue;
			int[] sizeCounts = new int[4];
			// The listed body kinds take counts from allParts; SEC and SEB1 count pooled models
			// whose owner is not a ghost; all other kinds count every pooled model.
			switch (mk)
			{
				case ModelKind.M1:
				case ModelKind.M2:
				case ModelKind.M3:
				case ModelKind.M4:
				case ModelKind.M5:
				
				
				case ModelKind.M1H:
				case ModelKind.M2H:
				case ModelKind.M3H:
				case ModelKind.M4H:
				case ModelKind.M5H:

				case ModelKind.M1L_in:
				case ModelKind.M2L_in:
				case ModelKind.M3L_in:
				case ModelKind.M4L_in:
				case ModelKind.M5L_in:
				case ModelKind.M1L_out:
				case ModelKind.M2L_out:
				case ModelKind.M3L_out:
				case ModelKind.M4L_out:
				case ModelKind.M5L_out:

				case ModelKind.MixM1_360:
				case ModelKind.MixM1_300:
				case ModelKind.MixM1_240:
				case ModelKind.MixM1_180:
				case ModelKind.MixM2_360:
				case ModelKind.MixM2_300:
				case ModelKind.MixM2_240:
				case ModelKind.MixM2_180:
				case ModelKind.MixM3_360:
				case ModelKind.MixM3_300:
				case ModelKind.MixM3_240:
				case ModelKind.MixM3_180:
				case ModelKind.MixM4_360:
				case ModelKind.MixM4_300:
				case ModelKind.MixM4_240:
				case ModelKind.MixM4_180:

				case ModelKind.M1FK_in:
				case ModelKind.M2FK_in:
				case ModelKind.M3FK_in:
				case ModelKind.M4FK_in:
				case ModelKind.M5FK_in:
				case ModelKind.M1FK_out:
				case ModelKind.M2FK_out:
				case ModelKind.M3FK_out:
				case ModelKind.M4FK_out:
				case ModelKind.M5FK_out:

				case ModelKind.M1FKSE_in:
				case ModelKind.M2FKSE_in:
				case ModelKind.M3FKSE_in:
				case ModelKind.M4FKSE_in:
				case ModelKind.M5FKSE_in:
				case ModelKind.M1FKSE_out:
				case ModelKind.M2FKSE_out:
				case ModelKind.M3FKSE_out:
				case ModelKind.M4FKSE_out:
				case ModelKind.M5FKSE_out:

					if (allParts.ContainsKey(mk))
						sizeCounts = allParts[mk];
					break;

				case ModelKind.SEC:
					foreach (var m in ModelsPool.inst.GetModels(mk))
					{
						if (!m.owners[0].GetComponent<StatelC>().IsGhost)
						{
							sizeCounts[m.size]++;
						}
					}
					break;

				case ModelKind.SEB1:
					foreach (var m in ModelsPool.inst.GetModels(mk))
					{
						if (!m.owners[0].GetComponent<StatelB1>().IsGhost)
						{
							sizeCounts[m.size]++;
						}
					}
					break;

				default:
					foreach (var m in ModelsPool.inst.GetModels(mk))
					{
						sizeCounts[m.size]++;
					}
					break;

			}
			if (!articles.ContainsKey(artName))
			{
				Debug.LogError("unknown article " + artName);
			}
			Article art = articles[artName];
			// For each size in use, every pack for that size or for all sizes adds count ×
			// pack.count; e.g. 3 models with a 0.5 pack add 1.5.
			for (int i = 0; i < 4; i++)
			{
				if (sizeCounts[i] == 0)
					continue;
				foreach (var pack in art.elPacks)
				{
					if (pack.size != -1 && pack.size != i)
						continue;
					if (!elements.ContainsKey(pack.name))
					{
						Debug.LogError("unknown element "+ pack.name);
						foreach (var key in elements)
						{
							Debug.Log(key.Key);
						}
					}
					ElementData elem = elements[pack.name];
					string nameWithSize = pack.name;
					// Multi-size elements get a "*size" suffix so each size is tallied and priced
					// separately.
					if (!elements[pack.name].isSingle)
					{
						nameWithSize += "*" + Global.inst.SizeToString(i);
					}

					if (!resel.ContainsKey(elem.cat))
					{
						resel.Add(elem.cat, new Dictionary<string, float>());
					}

					if (!resel[elem.cat].ContainsKey(nameWithSize))
					{
						resel[elem.cat].Add(nameWithSize, 0);
					}
					resel[elem.cat][nameWithSize] += sizeCounts[i] * pack.count;

				}
			}

		}

		string resStr = string.Empty;
		foreach (var el in resel)
		{
			if (isEstimation)
			{
				resStr += el.Key + "\n\n";
				resStr += string.Format("| {0,16} | {1,10} | {2,10} | {3,10} | {4,10} |\n", "Article", "Price", "Qty", "Total", "Weight");
			}
			else
				resStr += "<b>" + el.Key + "</b>\n";
			List<string> keys = new List<string>(el.Value.Keys);
			keys.Sort(new ElComparer());
			float fullWE = 0;
			float fullPR = 0;
			foreach (var key in keys)
			{
				// Rounding happens after all contributions are summed, so 1.5 from one kind plus
				// 0.5 from another becomes 2, not 3; the totals use the rounded value.
				el.Value[key] = Mathf.Ceil(el.Value[key]);
				string elName = key;
				int s = 0;

				string[] arr = key.Split(new char[] { '*' });
				// Turns the size text back into the weight and price index, matching the column
				// layout read in ParseString.
				if (arr.Length == 2)
				{
					elName = arr[0];
					switch (arr[1])
					{
						case "360":
							s = 0;
							break;
						case "300":
							s = 1;
							break;
						case "240":
							s = 2;
							break;
						case "180":
							s = 3;
							break;
						default:
							Debug.LogError("Wrong sizeString : " + arr[1]);
							s = -1;
							break;
					}
				}

				// Unsized keys keep s = 0, the only entry of a single-size element.
				float wei = elements[elName].weight[s];
				float pri = elements[elName].price[s];
				weight += wei * el.Value[key];
				price += pri * el.Value[key];
				// e.g. "X*240" is shown as "X-240".
				string displayName = key.Replace('*', '-');
				if (isEstimation)
				{
					fullWE += wei * el.Value[key];
					fullPR += pri * el.Value[key];
					resStr += string.Format("| {0,16} | {1,10:f1} | {2,10:f0} | {3,10:f1} | {4,10:f2} |\n", displayName, pri, el.Value[key], pri * el.Value[key], wei * el.Value[key]);
				}
				else
					resStr += displayName + " : " + el.Value[key].ToString("F0") + " pcs.\n";
			}
			if (isEstimation)
				resStr += "\n   Total : " + fullPR.ToString("F1") + " €\n   Weight : " + fullWE.ToString("F2") + " kg.\n";
			resStr += "\n";
		}
		if (isEstimation)
		{
			resStr += "\nTotal";
			resStr += "\n   Weight : " + weight.ToString("F2") + " kg.";
			resStr += "\n   Price  : " + price.ToString("F1") + " €";
		}
		else
		{
			resStr += "<b>Specifications</b>";
			resStr += "\nTriangles - " + countModules + " pcs.";
			resStr += "\nWeight - " + weight.ToString("F2") + " kg.";
			if (isShowPrices)
				resStr += "\nPrice - " + price.ToString("F1") + " €";
			// Bounds are in grid units; multiplying by 3.6 gives metres, e.g. a width of 2 units
			// prints as 7.2 m.
			float towerSize = 3.6f;
			resStr += "\nSize(LxWxH) - " + (Global.inst.bounds.size.x * towerSize).ToString("F1") + " x " + (Global.inst.bounds.size.z * towerSize).ToString("F1") + " x " + (Global.inst.bounds.size.y * towerSize).ToString("F1") + " m.";
		}

		if (isEstimation)
		{
			// Removes bold tags so the estimate is plain text.
			resStr = resStr.Replace("<b>", string.Empty);
			resStr = resStr.Replace("</b>", string.Empty);
		}		

		return resStr;
	}
}
