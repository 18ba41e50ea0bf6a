/// <summary>
/// How an upload or load finished.
/// </summary>
public enum LoadingStatus
{
	SUCCESS,
}
