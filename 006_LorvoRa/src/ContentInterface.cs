namespace LorvoRa
{
	/// <summary>
	/// The interface BaseContent declares. The homepage reads its content through BaseContent
	/// itself, so the interface names no members.
	/// </summary>
	public interface ContentInterface
	{
	}
}
