namespace ZalbeLio.Components.CommandLineParser
{
	/// <summary>
	/// The run level a handler is tagged for; All matches every level.
	/// </summary>
	public enum RunLevel
	{
		All,
		Running
	}
}
