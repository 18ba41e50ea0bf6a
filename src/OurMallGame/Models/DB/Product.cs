/*
 * Maps one row of the product table onto an object through SQLite attributes, and can also be
 * filled column by column through typed setters keyed by property name. A product points either at
 * an item (ItemId > 0) or at a prop. Most derived members, such as thumbnail, asset tag, unlock
 * type and id, and the colour and feature tags, pick their source with that same test and fetch
 * records from GameController.Instance.UserDataService. IsObjectDownloaded asks the bundle
 * download controller for status records, falls back to files under the streaming assets path, and
 * remembers a positive answer. The remaining members compute selling figures and build Vector3
 * placement values from the stored float columns.
 */
using System;
using System.IO;
using SQLite;
using UnityEngine;
using EvdaFen.IO;
using EvdaFen.Data;
using OurMallGame.Models.DB;

namespace OurMallGame.Models.DB 
{
	/// <summary>
	/// Each property with a Column attribute is one column of the product table. ProductId is the
	/// primary key, and the Indexed properties get database indexes for lookups by brand, item,
	/// category, props, behaviour, furniture type and boutique.
	/// </summary>
	[Table("product")]
	public class Product : IDataAccessObject, IDataSetter, IDressupObject, IUnlockableElement
	{
		/// <summary>
		/// Cache for the Item property, filled on first successful read and kept for the object's
		/// lifetime.
		/// </summary>
		private Item _Item;
		/// <summary>
		/// Cache for the Props property, filled the same way as _Item.
		/// </summary>
		private Props _Props;
		/// <summary>
		/// Sticky result of IsObjectDownloaded: once it is true, every later check stops early. A
		/// false answer is never cached, so the download checks run again on each read until they
		/// succeed.
		/// </summary>
		private bool _IsOjectDownloaded = false;
		public System.String ProductType = string.Empty;
		[PrimaryKey]
		[Column("product_id")]
		public int ProductId {get;set;}
		[Indexed]
		[Column("brand_id")]
		public int BrandId {get;set;}
		[Indexed]
		[Column("item_id")]
		public int ItemId {get;set;}
		[Indexed]
		[Column("category_id")]
		public int CategoryId {get;set;}
		[Indexed]
		[Column("props_id")]
		public int PropsId {get;set;}
		[Indexed]
		[Column("product_behaviour_id")]
		public int ProductBehaviourId {get;set;}
		[Column("name")]
		public string Name {get;set;}
		[Indexed]
		[Column("furniture_type_id")]
		public int FurnitureTypeId {get;set;}
		[Indexed]
		[Column("furniture_type")]
		public string FurnitureType {get;set;}
		[Column("min_vip_level")]
		public int MinVipLevel {get;set;}
		[Column("unlock_level")]
		public int UnlockLevel {get;set;}
		[Column("unlock_quest_id")]
		public int UnlockQuestId {get;set;}
		[Column("order_time")]
		public int OrderTime {get;set;}
		[Column("sell_price_per_piece")]
		public int SellPricePerPiece {get;set;}
		[Column("quantity")]
		public int Quantity {get;set;}
		[Column("clean_up_coin_gain")]
		public int CleanUpCoinGain {get;set;}
		[Column("clean_up_xp_gain")]
		public int CleanUpXpGain {get;set;}
		[Column("order_cost")]
		public int OrderCost {get;set;}
		[Column("gem_order_cost")]
		public int GemOrderCost {get;set;}
		[Column("order_xp_gain")]
		public int OrderXpGain {get;set;}
		[Column("customers_per_hour")]
		public int CustomersPerHour {get;set;}
		[Column("offset_x")]
		public float OffsetX {get;set;}
		[Column("offset_y")]
		public float OffsetY {get;set;}
		[Column("offset_z")]
		public float OffsetZ {get;set;}
		[Column("rotation_x")]
		public float RotationX {get;set;}
		[Column("rotation_y")]
		public float RotationY {get;set;}
		[Column("rotation_z")]
		public float RotationZ {get;set;}
		[Column("close_up_offset_x")]
		public float CloseUpOffsetX {get;set;}
		[Column("close_up_offset_y")]
		public float CloseUpOffsetY {get;set;}
		[Column("close_up_offset_z")]
		public float CloseUpOffsetZ {get;set;}
		[Column("close_up_rotation_x")]
		public float CloseUpRotationX {get;set;}
		[Column("close_up_rotation_y")]
		public float CloseUpRotationY {get;set;}
		[Column("close_up_rotation_z")]
		public float CloseUpRotationZ {get;set;}
		[Indexed]
		[Column("boutique_id")]
		public int BoutiqueId {get;set;}
		[Column("design_cost")]
		public int DesignCost {get;set;}
		[Column("gem_design_cost")]
		public int GemDesignCost {get;set;}
		[Column("is_hidden")]
		public bool IsHidden {get;set;}
		[Column("is_nux_early_item")]
		public bool IsNUXEarlyItem {get;set;}
		[Column("quest_event_id")]
		public int QuestEventId {get;set;}
		[Column("daily_limited_date")]
		public DateTime DailyLimitedDate{get;set;}
		[Column("expiry")]
		public DateTime Expiry { get; set; }

		/// <summary>
		/// Sets an integer property by its property name, not the snake_case column name; for
		/// example SetInt("Quantity", 3) sets Quantity to 3. Any name not listed throws
		/// InvalidOperationException, so a caller feeding rows must send each column to the setter
		/// of its own type.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			switch(columnName)
			{
				case "ProductId" : ProductId = value; break;
				case "QuestEventId" : QuestEventId = value; break;
				case "BrandId" : BrandId = value; break;
				case "ItemId" : ItemId = value; break;
				case "CategoryId" : CategoryId = value; break;
				case "PropsId" : PropsId = value; break;
				case "ProductBehaviourId" : ProductBehaviourId = value; break;
				case "FurnitureTypeId" : FurnitureTypeId = value; break;
				case "MinVipLevel" : MinVipLevel = value; break;
				case "UnlockLevel" : UnlockLevel = value; break;
				case "UnlockQuestId" : UnlockQuestId = value; break;
				case "OrderTime" : OrderTime = value; break;
				case "SellPricePerPiece" : SellPricePerPiece = value; break;
				case "Quantity" : Quantity = value; break;
				case "CleanUpCoinGain" : CleanUpCoinGain = value; break;
				case "CleanUpXpGain" : CleanUpXpGain = value; break;
				case "OrderCost" : OrderCost = value; break;
				case "GemOrderCost" : GemOrderCost = value; break;
				case "OrderXpGain" : OrderXpGain = value; break;
				case "CustomersPerHour" : CustomersPerHour = value; break;
				case "BoutiqueId" : BoutiqueId = value; break;
				case "DesignCost" : DesignCost = value; break;
				case "GemDesignCost" : GemDesignCost = value; break;
				default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

	    /// <summary>
	    /// Same contract for the twelve float placement columns: listed names are assigned, and any
	    /// other name throws InvalidOperationException.
	    /// </summary>
	    public virtual void SetFloat(string columnName, float value)
		{
			switch(columnName)
			{
				case "OffsetX" : OffsetX = value; break;
				case "OffsetY" : OffsetY = value; break;
				case "OffsetZ" : OffsetZ = value; break;
				case "RotationX" : RotationX = value; break;
				case "RotationY" : RotationY = value; break;
				case "RotationZ" : RotationZ = value; break;
				case "CloseUpOffsetX" : CloseUpOffsetX = value; break;
				case "CloseUpOffsetY" : CloseUpOffsetY = value; break;
				case "CloseUpOffsetZ" : CloseUpOffsetZ = value; break;
				case "CloseUpRotationX" : CloseUpRotationX = value; break;
				case "CloseUpRotationY" : CloseUpRotationY = value; break;
				case "CloseUpRotationZ" : CloseUpRotationZ = value; break;
				default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

	    /// <summary>
	    /// No double property is mapped here, so every call throws InvalidOperationException,
	    /// whatever name is passed.
	    /// </summary>
	    public virtual void SetDouble(string columnName, double value)
		{
			switch(columnName)
			{
				default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

	    /// <summary>
	    /// Only the two flag columns are accepted; any other name throws, as in SetInt.
	    /// </summary>
	    public virtual void SetBool(string columnName, bool value)
		{
			switch(columnName)
			{
				case "IsHidden" : IsHidden = value; break;
				case "IsNUXEarlyItem" : IsNUXEarlyItem = value; break;
				default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

	    /// <summary>
	    /// Accepts Name and FurnitureType; a null value is stored as given, and unknown names
	    /// throw.
	    /// </summary>
	    public virtual void SetString(string columnName, string value)
		{
			switch(columnName)
			{
				case "Name" : Name = value; break;
				case "FurnitureType" : FurnitureType = value; break;
				default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

	    /// <summary>
	    /// Unlike the other typed setters, an unknown name here is ignored without an exception. A
	    /// misspelt date column therefore leaves the property at its previous value.
	    /// </summary>
	    public virtual void SetDateTime(string columnName, DateTime value)
		{
			switch(columnName)
			{
				case "DailyLimitedDate" : DailyLimitedDate = value; break;
				case "Expiry" : Expiry = value; break;
				default: break;
			}
		}

	    /// <summary>
	    /// This setter and the ones for sbyte, Int16, UInt16, UInt32, long, decimal and byte array
	    /// have empty bodies. They discard the value for every name and never throw.
	    /// </summary>
	    public virtual void SetByte(string columnName, byte value)
		{
		}

	    public virtual void SetSByte(string columnName, SByte value)
		{
		}

		public virtual void SetInt16(string columnName, Int16 value)
		{
		}

		public virtual void SetUInt16(string columnName, UInt16 value)
		{
		}

		public virtual void SetUInt32(string columnName, UInt32 value)
		{
		}

		public virtual void SetLong(string columnName, long value)
		{
		}

		public virtual void SetDecimal(string columnName, decimal value)
		{
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}
		#region Miscellaneous Getter
		
		public int GetQuestEventId()
		{
			return QuestEventId;
		}
		#endregion
		
		/// <summary>
		/// Gets the Item that this Product is referring to.
		/// </summary>
		/// <value>The item.</value>
		public Item Item
		{
			// Looks the item up by ItemId on first read. If the lookup gives null, the field stays
			// null and the next read queries the service again.
			get
			{
				if(_Item == null)
				{
					_Item = GameController.Instance.UserDataService.GetItem(this.GetItemId());
				}
				
				return _Item;
			}
		}
		
		public Props Props
		{
			get
			{
				if(_Props == null)
				{
					// Same lazy lookup as Item, keyed by PropsId; a null result is not cached.
					_Props = GameController.Instance.UserDataService.GetProps(this.PropsId);
				}
				return _Props;
			}
		}
		
		/// <summary>
		/// Chooses between item and prop with the same ItemId &gt; 0 rule as UnlockType, so both
		/// record types must be assignable to IAssetTag. It queries the service on every call and
		/// does not use or fill the Item and Props caches.
		/// </summary>
		public IAssetTag GetIAssetTag()
		{
			IAssetTag tag;
			
			if(ItemId > 0)
			{
				tag = GameController.Instance.UserDataService.GetItem(ItemId);
			}
			else
			{
				tag = GameController.Instance.UserDataService.GetProps(PropsId);
			}
			
			return tag;
		}
		
		public string GetThumbnail()
		{
			// With ItemId > 0 only the item is consulted: a missing item yields null, and the
			// props lookup is not tried. Otherwise the prop's thumbnail is returned, or null when
			// no prop is found.
			if(this.ItemId > 0)
			{
				Item item = GameController.Instance.UserDataService.GetItem(ItemId);
				if(item != null)
					return item.Thumbnail;
				else
					return null;
			}
			
			Props prop = GameController.Instance.UserDataService.GetProps(PropsId);
			if(prop != null)
			{
				return prop.Thumbnail;
			}
			return null;
		}
		
		/// <summary>
		/// Checks whether the object is downloaded already
		/// </summary>
		public bool IsObjectDownloaded
		{
			get
			{
				if(this._IsOjectDownloaded)
					return true;
				
				//Item
				if(ItemId > 0)
				{
					// JSON asset: the product counts as downloaded when the bundle record named by
					// the thumbnail reports Downloaded, or else when a file with that name exists
					// under the streaming assets path.
					if(this.Item.IsJsonAsset)
					{
						var bundleInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(this.GetThumbnail());
						// Status is kept as text, so it is compared with the enum member's name
						// using ordinal string equality.
						if(System.String.Equals(bundleInfo.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()))
							this._IsOjectDownloaded = true;
						else if(System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.GetThumbnail())))
							this._IsOjectDownloaded = true;
						
						return this._IsOjectDownloaded;
					}
					else if(this.Item.IsEfaAsset)
					{
						// EFA asset needs two parts, the thumbnail bundle and the bundle named by
						// EfaFileName. Either both records must report Downloaded or both files
						// must exist. One part found by status and the other by file does not
						// count.
						var bundleInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(this.GetThumbnail());
						var bundleInfoEfa = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(this.Item.EfaFileName);
						
						if(System.String.Equals(bundleInfo.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
						   System.String.Equals(bundleInfoEfa.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()))
							this._IsOjectDownloaded = true;
						else if( System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.GetThumbnail())) &&
						        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.Item.EfaFileName)))
							this._IsOjectDownloaded = true;
						
						// An item that is neither a JSON nor an EFA asset leaves this branch
						// without returning and goes on to the props check below when PropsId > 0.
						return this._IsOjectDownloaded;
					}
				}
				//Prop
				if(PropsId > 0)
				{
					// This lookup bypasses the Props cache. If it finds nothing, the result stays
					// false and the method returns below.
					var props = GameController.Instance.UserDataService.GetProps(PropsId);
					if(props != null)
					{
						var bundleInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(props.Thumbnail);
						
						// Extra bundle names are expanded with this pattern: for example,
						// PropsBundleName1 "chair" becomes "chair.ggl.assetbundle". The thumbnail
						// is used without expansion.
						string format = "{0}." + "ggl" + ".assetbundle"; //Standard bundle name format when building assetbundle that is called 0.ggl.assetbundle

						// The first empty slot among PropsBundleName1 to PropsBundleName4 decides
						// how many extra bundles are checked, and names after it are ignored. For
						// example, with PropsBundleName1 empty only the thumbnail is checked, even
						// if PropsBundleName3 is set.
						if(string.IsNullOrEmpty(props.PropsBundleName1))
						{
							if(System.String.Equals(bundleInfo.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()))
							{
								this._IsOjectDownloaded = true;
							}
							else if( System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.Props.Thumbnail)))
							{
								this._IsOjectDownloaded = true;
							}
						}
						else if(string.IsNullOrEmpty(props.PropsBundleName2))
						{
							// One extra bundle: the thumbnail and the expanded PropsBundleName1
							// must both report Downloaded, or both files must exist.
							var bundleInfo1 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName1));
							
							if(System.String.Equals(bundleInfo.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo1.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()))
							{
								this._IsOjectDownloaded = true;
							}
							else if( System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.Props.Thumbnail)) &&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName1))))
							{
								this._IsOjectDownloaded = true;
							}
						}
						else if(string.IsNullOrEmpty(props.PropsBundleName3))
						{
							// Two extra bundles, with the same rule: all status records report
							// Downloaded, or all files exist.
							var bundleInfo1 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName1));
							var bundleInfo2 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName2));
							
							if(System.String.Equals(bundleInfo.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo1.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo2.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()))
							{
								this._IsOjectDownloaded = true;
							}
							else if( System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.Props.Thumbnail))&&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName1))) &&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName2))))
							{
								this._IsOjectDownloaded = true;
							}
						}
						else if(string.IsNullOrEmpty(props.PropsBundleName4))
						{
							
							// Three extra bundles, checked with the same all-or-nothing rule.
							var bundleInfo1 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName1));
							var bundleInfo2 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName2));
							var bundleInfo3 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName3));
							
							if(System.String.Equals(bundleInfo.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo1.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo2.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo3.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()))
							{
								this._IsOjectDownloaded = true;
							}
							else if( System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.Props.Thumbnail))&&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName1))) &&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName2))) &&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName3))))
							{
								this._IsOjectDownloaded = true;
							}
						}
						else
						{
							// All four names are set, so the thumbnail plus four expanded bundles
							// must all be downloaded or all be present as files.
							var bundleInfo1 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName1));
							var bundleInfo2 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName2));
							var bundleInfo3 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName3));
							var bundleInfo4 = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(string.Format(format, props.PropsBundleName4));
							
							if(System.String.Equals(bundleInfo.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo1.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo2.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo3.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()) &&
							   System.String.Equals(bundleInfo4.Status, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()))
							{
								this._IsOjectDownloaded = true;
							}
							else if( System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.Props.Thumbnail))&&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName1))) &&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName2))) &&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName3))) &&
							        System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(string.Format(format, props.PropsBundleName4))))
							{
								this._IsOjectDownloaded = true;
							}
						}
					}
					
					return this._IsOjectDownloaded;
				}
				
				// Reached when neither id is positive, or when an item is neither a JSON nor an
				// EFA asset and PropsId is not positive. The cached flag is still false here.
				return this._IsOjectDownloaded;
			}
		}
		
		/// <summary>
		/// How many in-game seconds are required until a customer appears and buys the item.
		/// 
		/// Customers per Hour eg. 10 means that every 6 mins, a customer will walk in and buy the item.
		/// 6 mins = 360 seconds = 10 customers per 1 hour = 3600 seconds
		/// </summary>
		public float UnitSellOutTimeInSeconds
		{
			get
			{
				// CustomersPerHour is converted to float before dividing, so 10 gives 360 seconds.
				// Zero gives positive infinity instead of an exception, and a negative rate gives
				// a negative time.
				return 3600.0f / this.CustomersPerHour;
			}
		}
		
		public int TotalSellPrice
		{
			get
			{
				// Example: Quantity 5 at SellPricePerPiece 20 gives 100.
				return this.Quantity * this.SellPricePerPiece;
			}
		}
		
		public int TotalCoinsGain
		{
			get
			{
				// Example: with TotalSellPrice 100 and CleanUpCoinGain 15, the result is 115
				// coins.
				return TotalSellPrice + this.CleanUpCoinGain;
			}
		}
		
		public int GetUnlockLevel()
		{
			return this.UnlockLevel;
		}

		public int GetMinVipLevel()
		{
			return this.MinVipLevel;
		}
		
		/// <summary>
		/// Always true for this type.
		/// </summary>
		public bool IsProduct()
		{
			return true;
		}
		
		public string GetName()
		{
			return this.Name;
		}
		
		public int GetItemId()
		{
			return this.ItemId;
		}
		
		public int GetProductId()
		{
			return this.ProductId;
		}
		
		public int GetUnlockQuestId()
		{
			return this.UnlockQuestId;
		}

		public Vector3 Offset
		{
			get
			{
				// A new struct is built on each read, so changing the returned Vector3 does not
				// change OffsetX, OffsetY or OffsetZ. The same applies to Rotation and the two
				// close-up vectors.
				return new Vector3(OffsetX, OffsetY, OffsetZ);
			}
		}
		
		public Vector3 Rotation
		{
			get
			{
				return new Vector3(RotationX, RotationY, RotationZ);
			}
		}

		public Vector3 CloseUpOffset
		{
			get
			{
				return new Vector3(CloseUpOffsetX, CloseUpOffsetY, CloseUpOffsetZ);
			}
		}
		
		public Vector3 CloseUpRotation
		{
			get
			{
				return new Vector3(CloseUpRotationX, CloseUpRotationY, CloseUpRotationZ);
			}
		}

		/// <summary>
		/// Returns the unique id to identify this IDressupObject.
		/// </summary>
		/// <returns>The identifier.</returns>
		public int GetId()
		{
			// Returns the same value as SortId and GetProductId.
			return ProductId;
		}

		public UnlockTypeEnum UnlockType
		{
			get
			{
				// An ItemId of zero or below selects Prop, whatever PropsId holds.
				if(ItemId > 0)
				{
					return UnlockTypeEnum.Item;
				}
				else
				{
					return UnlockTypeEnum.Prop;
				}
			}
		}

		public int UnlockId
		{
			get
			{
				// Mirrors UnlockType: for example, ItemId 0 and PropsId 7 give 7 together with
				// UnlockTypeEnum.Prop.
				if(ItemId > 0)
				{
					return ItemId;
				}
				else
				{
					return PropsId;
				}
			}
		}

		/// <summary>
		/// True if it required to be purchased in Dressup Shop
		/// </summary>
		public bool RequiresPurchaseInDressup
		{
			// Constant false for every product.
			get { return false; }
		}

		public int SortId
		{
			get { return ProductId; }
		}
		
		/// <summary>
		/// The Ignore attribute keeps this flag out of the product table, so it lives only in
		/// memory and starts false for each loaded object.
		/// </summary>
		[Ignore]
		public bool IsShowingInfo
		{
			get; 
			set;
		}

		public int ColorTagId1
		{
			get
			{
				// The colour and feature tag properties all read through the cached Item or Props,
				// chosen by ItemId > 0. The chosen lookup must find a record, because its result
				// is dereferenced directly.
				if(ItemId > 0)
				{
					return this.Item.ColorTagId1;
				}
				else
				{
					return this.Props.ColorTagId1;
				}
			}
		}
		
		public int ColorTagId2
		{
			get
			{
				if(ItemId > 0)
				{
					return this.Item.ColorTagId2;
				}
				else
				{
					return this.Props.ColorTagId2;
				}
			}
		}
		
		public int ColorTagId3
		{
			get
			{
				if(ItemId > 0)
				{
					return this.Item.ColorTagId3;
				}
				else
				{
					return this.Props.ColorTagId3;
				}
			}
		}
		
		public int FeatureTagId1
		{
			get
			{
				if(ItemId > 0)
				{
					return this.Item.FeatureTagId1;
				}
				else
				{
					return this.Props.FeatureTagId1;
				}
			}
		}
		
		public int FeatureTagId2
		{
			get
			{
				if(ItemId > 0)
				{
					return this.Item.FeatureTagId2;
				}
				else
				{
					return this.Props.FeatureTagId2;
				}
			}
		}
		
		public int FeatureTagId3
		{
			get
			{
				if(ItemId > 0)
				{
					return this.Item.FeatureTagId3;
				}
				else
				{
					return this.Props.FeatureTagId3;
				}
			}
		}
		
		public int FeatureTagId4
		{
			get
			{
				if(ItemId > 0)
				{
					return this.Item.FeatureTagId4;
				}
				else
				{
					return this.Props.FeatureTagId4;
				}
			}
		}
		
		public int FeatureTagId5
		{
			get
			{
				if(ItemId > 0)
				{
					return this.Item.FeatureTagId5;
				}
				else
				{
					return this.Props.FeatureTagId5;
				}
			}
		}
		
		public int FeatureTagId6
		{
			get
			{
				if(ItemId > 0)
				{
					return this.Item.FeatureTagId6;
				}
				else
				{
					return this.Props.FeatureTagId6;
				}
			}
		}
		
		public DateTime GetDailyLimitedDate()
		{
			// Returns the stored value unchanged; if it was never set, this is DateTime's default
			// value.
			return this.DailyLimitedDate;
		}
	}
}
