/*
 * A loader known by an identifier, which can be unloaded.
 */
namespace EvdaFen.Loader
{
	public interface ILoader
	{
		string Identifier { get; set; }
		void Unload();
		void UnloadAll();
	}
}
