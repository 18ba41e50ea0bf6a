using System.Collections.Generic;

/// <summary>
/// A filter over listed items: the colour and feature tags chosen. With no tag of a kind chosen,
/// that kind does not narrow the list.
/// </summary>
public class FilterParm
{
	public enum FilterTypeEnum
	{
		DRESS_UP,
		DECO,
	}

	public FilterParm(FilterTypeEnum filterType)
	{
		FilterType = filterType;
		ColorTagIds = new List<int>();
		FeatureTagIds = new List<int>();
	}

	public FilterTypeEnum FilterType { get; private set; }

	public List<int> ColorTagIds { get; private set; }

	public List<int> FeatureTagIds { get; private set; }
}
