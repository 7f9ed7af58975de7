namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Default is an alias of ByRequest and has the same value, zero.
	/// </summary>
	public enum ServiceActivationType
	{
		/// <summary>
		/// By request.
		/// </summary>
		Default = ByRequest,
		/// <summary>
		/// Create an instance of service by request.
		/// </summary>
		ByRequest = 0,
		/// <summary>
		/// Create an instance of service on BusinessObject save.
		/// </summary>
		OnSave = 1,
		/// <summary>
		/// Create an instance of service on BusinessObject load.
		/// </summary>
		OnLoad = 2
	}
}
