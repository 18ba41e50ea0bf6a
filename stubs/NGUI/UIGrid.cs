// Stand-in for NGUI (UIGrid): lays its children out in cells, a line at a time, in their order
// under it. The first cell is at the grid's origin; rows go down (-y), columns go right (+x).
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;

	/// <summary>Cells in a line before the next one starts; 0 keeps every child in one line.</summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>Places the children: Horizontal fills rows left to right, Vertical fills columns
	/// top to bottom.</summary>
	public void Reposition()
	{
		int inLine = 0;
		int line = 0;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * inLine, -cellHeight * line, z)
				: new Vector3(cellWidth * line, -cellHeight * inLine, z);
			if (++inLine >= maxPerLine && maxPerLine > 0)
			{
				inLine = 0;
				++line;
			}
		}
	}

	public static int SortByName(Transform a, Transform b)
	{
		return string.Compare(a.name, b.name, System.StringComparison.Ordinal);
	}

	/// <summary>Left to right.</summary>
	public static int SortHorizontal(Transform a, Transform b)
	{
		return a.localPosition.x.CompareTo(b.localPosition.x);
	}

	/// <summary>Top to bottom.</summary>
	public static int SortVertical(Transform a, Transform b)
	{
		return b.localPosition.y.CompareTo(a.localPosition.y);
	}
}
