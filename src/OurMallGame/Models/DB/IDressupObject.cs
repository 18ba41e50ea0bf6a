using System;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Something shown in the dress-up lists: products, look items, poses, expressions and worn or
	/// contest-reward items.
	/// </summary>
	public interface IDressupObject : IUnlockableElement, IAssetTag
	{
		int GetQuestEventId();

		int GetMinVipLevel();

		int GetUnlockLevel();

		int GetUnlockQuestId();

		bool IsProduct();

		int GetProductId();

		string GetName();

		int GetItemId();

		string GetThumbnail();

		DateTime GetDailyLimitedDate();

		bool IsObjectDownloaded { get; }

		bool RequiresPurchaseInDressup { get; }

		int SortId { get; }

		bool IsHidden { get; }

		bool IsShowingInfo { get; set; }
	}
}
