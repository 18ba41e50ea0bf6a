using System;
using System.Collections.Generic;
using System.Linq;

using OurMallGame.Models.DB;

/// <summary>
/// Draws a few style tags at random from the catalogue's style tags.
/// </summary>
public class AssetTagListGenerator
{
	const int TagCount = 3;

	readonly UserDataService _userDataService;
	readonly Random _random = new Random();

	public AssetTagListGenerator(UserDataService userDataService)
	{
		_userDataService = userDataService;
	}

	/// <summary>
	/// Up to three different tags; fewer when the catalogue has fewer.
	/// </summary>
	public IEnumerable<StyleTag> GenerateAssetTagList()
	{
		var pool = _userDataService.GetStyleTagTable().ToList();
		var result = new List<StyleTag>();
		while (result.Count < TagCount && pool.Count > 0)
		{
			var index = _random.Next(pool.Count);
			result.Add(pool[index]);
			pool.RemoveAt(index);
		}
		return result;
	}
}
