using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using OurMallGame.Models.DB;
using OurMallGame.Services;

/// <summary>
/// Moves the furniture list to another mode, with the furniture, slot and empty furniture the mode
/// works on.
/// </summary>
public class FurnitureCollectionViewChangeModeMessage : MvxMessage
{
	private FurnitureCollectionViewChangeModeMessage(object sender, FurnitureCollectionViewMode changeTo) : base(sender)
	{
		ChangeTo = changeTo;
	}

	public FurnitureCollectionViewMode ChangeTo { get; private set; }

	public OmgFurniture Furniture { get; private set; }

	public UserSlot UserSlot { get; private set; }

	public IEnumerable<OmgFurniture> EmptyFurnitures { get; private set; }

	public static FurnitureCollectionViewChangeModeMessage ChangeToNormalMode(object sender)
	{
		return new FurnitureCollectionViewChangeModeMessage(sender, FurnitureCollectionViewMode.Normal);
	}
}
