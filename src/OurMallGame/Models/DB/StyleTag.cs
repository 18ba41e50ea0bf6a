using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A style tag attached to a character, product or furniture row (ObjectType names which).
	/// </summary>
	[Table("style_tag")]
	public class StyleTag : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("style_tag_id")]
		public int StyleTagId { get; set; }

		[Column("object_type")]
		public string ObjectType { get; set; }

		[Column("object_id")]
		public int ObjectId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		public enum ObjectTypeEnum
		{
			Character,
			Product,
			Furniture
		}
	}
}
