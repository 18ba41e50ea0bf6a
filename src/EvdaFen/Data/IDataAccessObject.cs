namespace EvdaFen.Data
{
	/// <summary>Marks a row the extension methods in IDataAccessObjectExtensionMethods can write.</summary>
	public interface IDataAccessObject
	{
	}
}
