/// <summary>Where NewBundleUpdateService's check for update stands.</summary>
public enum BundleUpdateProgressState
{
}
