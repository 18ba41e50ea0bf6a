namespace EvdaFen.Data
{
	/// <summary>A batch of data-access work, kept beside the shared connection.</summary>
	public interface IUnitOfWork
	{
	}
}
