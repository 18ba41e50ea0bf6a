/*
 * Loads the game's static tables (items, products, behaviours, props, characters, animations,
 * occasions, furniture, customer names) from the SQLite connection and keeps them in fields on
 * first access. Lookups are then answered from those cached dictionaries and lists.
 * CharacterItemList is built from the character_item query together with the ItemList and
 * CharacterList caches, so reading it also fills those caches. Category checks classify items by
 * category tree or meta-category. The worn-item methods read and write the UserCharacterWornItem
 * table directly rather than any cache. GetMaxCharacter combines device memory with the level
 * config to cap customer count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using SQLite;
using UnityEngine;
using UnityExtensions;
using Animation = OurMallGame.Models.DB.Animation;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
    /// <summary>
    /// Filled from the YouCustomization table on first read and keyed by ItemId, so ToDictionary
    /// throws if two rows share an ItemId.
    /// </summary>
    public IDictionary<int, YouCustomization> YouCustomizationByIdDict
    {
        get
        {
			if ( _youCustomizationByIdDict == null )
			{
                // The profiler scope covers only the one-time table load, so later reads served
                // from the field are not measured.
                using (new UnityAutoProfiler("DB-YouCustomizationByID-Dict", true)) {
                    _youCustomizationByIdDict = this.GetYouCustomizationTable().ToDictionary(x => x.ItemId);
                }
			}

			return _youCustomizationByIdDict;
        }
    }

    /// <summary>
    /// Despite the name, this is a dictionary keyed by ProductId, loaded once and reused.
    /// </summary>
    public IDictionary<int, Product> ProductList
    {
        get
        {
			if ( _ProductList == null )
			{
                using (new UnityAutoProfiler("DB-ProductListToDict", true)) {
                    _ProductList = this.GetProductTable().ToDictionary(x => x.ProductId);
                }
			}

			return _ProductList;
        }
    }

    /// <summary>
    /// True when the category is 20 itself or has 20 as its direct parent; only one level of parent
    /// is checked. A key not present in CategoryList gives false.
    /// </summary>
    public bool IsAccessory(int category) {
        // FirstOrDefault yields null when no entry has this key, which the null check below relies
        // on.
        var cat = CategoryList.Where(x => x.Key == category).Select(x => x.Value).FirstOrDefault();
        if (cat != null) {
            if (cat.ParentCategoryId == 20 || cat.CategoryId == 20) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// True only for categories 6 and 9; IsPurse below accepts only 9.
    /// </summary>
    public bool IsBagOrPurse(int category) {
        var cat = CategoryList.Where(x => x.Key == category).Select(x => x.Value).FirstOrDefault();
        if (cat != null) {
            if (cat.CategoryId == 6 || cat.CategoryId == 9) {
                return true;
            }
        }
        return false;
    }

    public bool IsPurse(int category) {
        var cat = CategoryList.Where(x => x.Key == category).Select(x => x.Value).FirstOrDefault();
        if (cat != null && cat.CategoryId == 9) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the item's MetaCategoryId rather than the category tree, so it applies a different rule
    /// from IsAccessory(int).
    /// </summary>
    public bool IsAccessory(Item item)
    {
        if (item.MetaCategoryId == 6)
            return true;

        return false;
    }

    /// <summary>
    /// The item is resolved through GetItem, so an id missing from ItemList gives false instead of
    /// throwing.
    /// </summary>
    public bool IsAccessory(IDressupObject dObj) {
        Item item = GetItem(dObj.GetItemId());
        if (item == null) {
            return false;
        }
        if (item.MetaCategoryId == 6)  {
            return true;
        }
        return false;
    }

    public ITableQuery<ProductBehaviour> GetProductBehaviourTable()
    {
        return Connection.Table<ProductBehaviour>();
    }

    /// <summary>
    /// Keyed by ProductBehaviourId and built once from the full table on first read.
    /// </summary>
    public IDictionary<int, ProductBehaviour> ProductBehaviourList
    {
        get
        {
            if (_ProductBehaviourList == null)
            {
                _ProductBehaviourList = (from x in GetProductBehaviourTable()
                                         select x).ToDictionary(x => x.ProductBehaviourId);
            }
            return _ProductBehaviourList;
        }
    }

    /// <summary>
    /// Returns null when the id has no entry.
    /// </summary>
    public ProductBehaviour GetProductBehaviour(int ProductBehaviourId)
    {
        ProductBehaviour productBehaviour;
        return this.ProductBehaviourList.TryGetValue(ProductBehaviourId, out productBehaviour) ? productBehaviour : null;
    }

    /// <summary>
    /// Same lookup by the product's ProductBehaviourId, but a miss is logged with the product id;
    /// null is still returned, so callers must handle it.
    /// </summary>
    public ProductBehaviour GetProductBehaviour(Product product)
    {
        var productBehaviour = this.GetProductBehaviour(product.ProductBehaviourId);
        
        if (productBehaviour == null)
            Debug.LogErrorFormat("Product {0} does not have ProductBehaviour", product.ProductId);
        
        return productBehaviour;
    }

    public ITableQuery<Item> GetItemTable()
    {
        return Connection.Table<Item>();
    }

    /// <summary>
    /// Shared cache keyed by ItemId; GetItem, IsAccessory and CharacterItemList all read through
    /// it.
    /// </summary>
    public IDictionary<int, Item> ItemList
    {
        get
        {
            if (_ItemList == null)
            {
                using (new UnityAutoProfiler("DB-ItemList", true))
                {
                    _ItemList = (from x in GetItemTable()
                                 select x).ToDictionary(x => x.ItemId);
                }
            }
            return _ItemList;
        }
    }

    /// <summary>
    /// Returns null for an unknown item id rather than throwing.
    /// </summary>
    public Item GetItem(int itemId)
    {
        Item item;
        return this.ItemList.TryGetValue(itemId, out item) ? item : null;
    }

    public ITableQuery<Props> GetPropsTable()
    {
        return Connection.Table<Props>();
    }

    /// <summary>
    /// Keyed by PropsId, loaded on first read.
    /// </summary>
    public IDictionary<int, Props> PropsList
    {
        get
        {
            if (_PropsList == null)
            {
                _PropsList = GetPropsTable().ToDictionary(x => x.PropsId);
            }
            return _PropsList;
        }
    }

    public Props GetProps(int propsId)
    {
        Props props;
        return this.PropsList.TryGetValue(propsId, out props) ? props : null;
    }

    /// <summary>
    /// The null-coalescing assignment loads the table into a list once and returns the cached list
    /// afterwards.
    /// </summary>
    public IList<AppLibrary3DLayerConflict> AppLibrary3DLayerConflictList
    {
        get
        {
            return _AppLibrary3DLayerConflictList ?? (_AppLibrary3DLayerConflictList = GetAppLibrary3DLayerConflictTable().ToList());
        }
    }

    public ITableQuery<StyleTag> GetStyleTagTable()
    {
        return Connection.Table<StyleTag>();
    }

    /// <summary>
    /// The enum value is mapped to the lowercase string stored in the ObjectType column, and rows
    /// are matched on both object id and that string.
    /// </summary>
    public IEnumerable<StyleTag> GetAssetTagList(StyleTag.ObjectTypeEnum type, int objectId)
    {
        var typeStr = String.Empty;

        switch (type)
        {
            case StyleTag.ObjectTypeEnum.Character:
                typeStr = "character";
                break;
            case StyleTag.ObjectTypeEnum.Product:
                typeStr = "product";
                break;
            case StyleTag.ObjectTypeEnum.Furniture:
                typeStr = "furniture";
                break;
        }
        // The table query is returned unevaluated, so it runs against the database each time the
        // result is enumerated.
        return GetStyleTagTable().Where(x => x.ObjectId == objectId && x.ObjectType == typeStr);
    }

    /// <summary>
    /// For character 1, users in group "B" of an enabled NUXNewYou test get character 190's items
    /// instead; for example, characterId 1 in group B returns CharacterItemList[190]. An id with no
    /// entry gets a new empty list that is not cached.
    /// </summary>
    public IList<Item> GetItemListForCharacter(int characterId)
    {
        // Both test values are read on every call, even when characterId is not 1.
        bool nuxNewYouEnabled = GameController.Instance.ABTestService.IsABTestEnable(ABTestGroup.NUXNewYou);
        string userTestGroup = GameController.Instance.ABTestService.GetUserTestGroup(ABTestGroup.NUXNewYou);

        if (characterId == 1)
        {
            if (nuxNewYouEnabled && userTestGroup == "B")
            {
                characterId = 190;
            }
        }

        if (CharacterItemList.ContainsKey(characterId))
            return CharacterItemList[characterId];
        else
            return new List<Item>();
    }

    public ITableQuery<CharacterItem> GetCharacterItemTable()
    {
        return Connection.Table<CharacterItem>();
    }

    public List<CharacterItem> GetFullCharacterItemList ()
    {
        // The subquery limits rows to character ids that exist in the character table, so rows for
        // unknown characters are left out.
        var fullCharacterItemList = Connection.Query<CharacterItem>("SELECT * FROM character_item WHERE character_id IN (SELECT character_id FROM character);");
        return fullCharacterItemList;
    }

    /// <summary>
    /// Built once by grouping items per character id. The key is added before the item lookup, so a
    /// character whose items are all unknown still gets an empty list.
    /// </summary>
    public IDictionary<int, IList<Item>> CharacterItemList {
        get {
            if (_CharacterItemList == null) {
                var pool = new Dictionary<int, IList<Item>>();

                var fullCharacterItemList = GetFullCharacterItemList();
                foreach (var characterItem in fullCharacterItemList) {
                    if (!pool.ContainsKey(characterItem.CharacterId)) {
                        pool.Add(characterItem.CharacterId, new List<Item>());
                    }
                    var item = GetItem(characterItem.ItemId);
                    if (item != null) {
                        // The && chain runs left to right, so GetCharacter is called only for json
                        // face_shape items; such items are dropped for characters of type
                        // "customer".
                        if (item.AssetType == "json" && item.JsonType == "face_shape" && GetCharacter(characterItem.CharacterId).CharacterType == "customer") {
                            continue;
                        }
                        pool[characterItem.CharacterId].Add(item);
                    } else {
                        // A row whose item id is not in ItemList is logged and skipped.
                        Debug.Log("asset.ItemId is null: " + characterItem.ItemId);
                    }
                }
                _CharacterItemList = pool;
            }
            return _CharacterItemList;
        }
    }

    public ITableQuery<Animation> GetAnimationTable()
    {
        return Connection.Table<Animation>();
    }

    /// <summary>
    /// Copied into a list from the Animation table on first read.
    /// </summary>
    public IList<Animation> AnimationList
    {
        get {
            if (_animationList == null) {
                _animationList = new List<Animation>(GetAnimationTable());
            }
            return _animationList;
        }
    }

    /// <summary>
    /// Linear scan of the cached list; returns null when no character has this id.
    /// </summary>
    public Character GetCharacter(int characterId)
    {
        return CharacterList.FirstOrDefault(x => x.CharacterId == characterId);
    }

    /// <summary>
    /// The first character with a matching name wins if names repeat.
    /// </summary>
    public Character GetCharacterByName(string characterName)
    {
        return CharacterList.FirstOrDefault(x => x.Name == characterName);
    }

    public ITableQuery<Character> GetCharacterTable()
    {
        return Connection.Table<Character>();
    }

    public IList<Character> CharacterList
    {
        get
        {
            if (_CharacterList == null)
            {
                _CharacterList = new List<Character>(GetCharacterTable());
            }
            return _CharacterList;
        }
    }

    public UserCharacter GetUserCharacter(int userCharacterId)
    {
        return this.UserCharacterList.FirstOrDefault(x => x.UserCharacterId == userCharacterId);
    }

    public UserCharacter GetUserCharacterByCharacterId(int characterId)
    {
        return this.UserCharacterList.FirstOrDefault(x => x.CharacterId == characterId);
    }

    private ITableQuery<UserCharacter> GetUserCharacterTable()
    {
        return Connection.Table<UserCharacter>();
    }

    /// <summary>
    /// Held as an ObservableCollection so changes to the collection can be observed. As rows are
    /// copied in, each one's Character is set from GetCharacter, which loads CharacterList if it is
    /// not yet cached.
    /// </summary>
    public ObservableCollection<UserCharacter> UserCharacterList
    {
        get
        {
            if (_UserCharacterList == null)
            {
                using (new UnityAutoProfiler("DB-UserCharacterList", true))
                {
                    _UserCharacterList = new ObservableCollection<UserCharacter>(
                        GetUserCharacterTable()
                            .Do(x => x.Character = GetCharacter(x.CharacterId))
                    );
                }
            }
            return _UserCharacterList;
        }
    }

    /// <summary>
    /// Example: with saved rows {A, B} and newOutfit {B, C}, row A is removed, a row for C is
    /// created and B is left untouched.
    /// </summary>
    public void SaveUserCharacterWornItems(UserCharacter userCharacter, IEnumerable<Item> newOutfit)
    {
        // ToArray fixes the saved rows before the transaction, so the diff is computed against the
        // table as it was before any removal.
        var currentSavedOutfit = this.GetUserCharacterWornItemTable()
            .Where(x => x.UserCharacterId == userCharacter.UserCharacterId).ToArray();

        // Saved rows whose item is absent from newOutfit are removed, and items of newOutfit that
        // have no saved row are added.
        var removeItems = currentSavedOutfit.Where(x => !newOutfit.Select(y => y.ItemId).Contains(x.ItemId)).ToArray();

        // All changes run in one transaction, so they are committed together.
        this.Connection.RunInTransaction(() =>
            {
                foreach (var item in removeItems)
                {
                    item.Remove();
                }
                foreach (var item in newOutfit.Where(x => !currentSavedOutfit.Any(y => y.ItemId == x.ItemId)))
                {
                    AddUserWormItem(userCharacter.UserCharacterId, item.ItemId);
                }
            }
        );
    }

    /// <summary>
    /// Removes worn rows of every user character whose item has CategoryId 6, all in one
    /// transaction. Any exception, including one raised while a worn row's item is looked up, is
    /// logged and swallowed, and the caller is not told.
    /// </summary>
    public void RemoveUserCharacterWornBags()
    {
        try
        {
            {
                // The filter runs before the transaction starts, so an exception there leaves
                // every row in place.
                var removeItems = this.GetUserCharacterWornItemTable().ToArray()
                    .Where(x => this.GetItem(x.ItemId).CategoryId == 6).ToArray();

                this.Connection.RunInTransaction(() =>
                    {
                        foreach (var item in removeItems)
                        {
                            item.Remove();
                        }
                    }
                );
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Removes this item's worn rows for all user characters, one at a time and outside a
    /// transaction. Returns true if at least one row was removed.
    /// </summary>
    public bool RemoveUserWornItem(int itemId)
    {

        var currentSavedOutfit = this.GetUserCharacterWornItemTable()
            .Where(x => x.ItemId == itemId).ToList();
        // ToList never returns null, so in practice only the count decides the result.
        if (currentSavedOutfit != null && currentSavedOutfit.Count > 0)
        {
            foreach (var item in currentSavedOutfit)
            {
                item.Remove();
            }
            return true;
        }
        return false;
 
    }

    /// <summary>
    /// Creates a new worn-item row without checking whether the same pair is already saved.
    /// </summary>
    public void AddUserWormItem(int userCharacterId, int itemId)
    {
        UserCharacterWornItem wornItem = new UserCharacterWornItem();
        wornItem.UserCharacterId = userCharacterId;
        wornItem.ItemId = itemId;
        wornItem.Create();
    }

    private ITableQuery<UserCharacterWornItem> GetUserCharacterWornItemTable()
    {
        return Connection.Table<UserCharacterWornItem>();
    }

    /// <summary>
    /// Returns a deferred query, so it reflects the table at the time the result is enumerated.
    /// </summary>
    public IEnumerable<UserCharacterWornItem> GetUserCharacterWornItemList(UserCharacter userCharacter)
    {
        return GetUserCharacterWornItemTable().Where(x => x.UserCharacterId == userCharacter.UserCharacterId);
    }

    /// <summary>
    /// Customer names are loaded once into a list and then reused.
    /// </summary>
    public IList<CustomerName> CustomerNameList
	{
		get {
			if (_CustomerNameList == null) {
				_CustomerNameList = new List<CustomerName> (Connection.Table<CustomerName> ());
			}
			return _CustomerNameList;
		}
	}

	/// <summary>
	/// Takes the Name of a randomly chosen row from the cached list.
	/// </summary>
	public string GetRandomCustomerName()
	{
		return CustomerNameList.GetRandomElement().Name;
	}

	/// <summary>
	/// Created on first use and given this service as its data source.
	/// </summary>
	protected AssetTagListGenerator AssetTagListGenerator {
		get {
			if (_AssetTagListGenerator == null) {
				_AssetTagListGenerator = new AssetTagListGenerator (this);
			}
			return _AssetTagListGenerator;
		}
	}

	public virtual IEnumerable<StyleTag> GetRandomAssetTags()
	{
		return this.AssetTagListGenerator.GenerateAssetTagList();
	}

    /// <summary>
    /// systemMemorySize is in megabytes. The tiers are checked from largest to smallest, and each
    /// smaller threshold overwrites the one before. For example, 3000 MB passes the 4500 and 3500
    /// checks and ends at 15. A device with 4500 MB or more keeps 12, which is below the 18 allowed
    /// under 4500.
    /// </summary>
    public int GetMaxCharacter()
    {
        // If there is no config for the user's level, only the memory tier applies. Otherwise the
        // cap is the lower of the memory tier and the level's CustomersPerMinute.
        var config = GetLevelConfig(UserData.UserLevel);
        int maxCharacter = 12;
        if (SystemInfo.systemMemorySize < 4500)
        {
            maxCharacter = 18;
        }
        if (SystemInfo.systemMemorySize < 3500)
        {
            maxCharacter = 15;
        }
        if (SystemInfo.systemMemorySize < 2500)
        {
            maxCharacter = 12;
        }
        if (SystemInfo.systemMemorySize < 1500)
        {
            maxCharacter = 9;
        }
        if (SystemInfo.systemMemorySize < 600)
        {
            maxCharacter = 6;
        }

        if (config != null)
        {
            maxCharacter = Math.Min(maxCharacter, config.CustomersPerMinute);
        }

        return maxCharacter;
    }

    private ITableQuery<Occasions> GetOccasionTable()
    {
        return Connection.Table<Occasions>();
    }

	/// <summary>
	/// Keyed by OccasionId, so duplicate ids in the table make ToDictionary throw.
	/// </summary>
	private Dictionary<int, Occasions> OccasionDictionary {
		get {
			if (_occasionDictionary == null) {
				_occasionDictionary = GetOccasionTable().ToDictionary(x => x.OccasionId);
			}
			return _occasionDictionary;
		}
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for an unknown id, unlike the getters
	/// above that return null.
	/// </summary>
	public Occasions GetOccasion(int occasionId)
	{
		return OccasionDictionary[occasionId];
	}

	/// <summary>
	/// Filled by its own query of the Occasions table, separately from OccasionDictionary.
	/// </summary>
	public IList<Occasions> OccasionList
	{
		get {
			if (_OccasionList == null) {
				_OccasionList = new List<Occasions>(GetOccasionTable());
			}
			return _OccasionList;
		}
	}

	/// <summary>
	/// A miss is logged as an error, and null is returned.
	/// </summary>
	public Furniture GetFurniture(int furnitureId)
	{
		Furniture furniture = FurnitureList.FirstOrDefault(x => x.FurnitureId == furnitureId);
		if (furniture == null) {
			Debug.LogError(string.Format("Could not find Furniture Id {0}.", furnitureId));
		}
		return furniture;
	}

	/// <summary>
	/// A miss is logged and then thrown as InvalidOperationException, so this method never returns
	/// null.
	/// </summary>
	public Furniture GetFurnitureByName(string furnitureName)
	{
		var furniture = FurnitureList.FirstOrDefault(x => x.FurnitureName == furnitureName);
		if (furniture == null) {
			var msg = String.Format ("Couldn't find Furniture object with FurnitureName = {0}", furnitureName);
			var ex = new InvalidOperationException (msg);
			Debug.LogException (ex);
			throw ex;
		}
		return furniture;
	}

	public ITableQuery<Furniture> GetFurnitureTable()
	{
		return Connection.Table<Furniture>();
	}
}
