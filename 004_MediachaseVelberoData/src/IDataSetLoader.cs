using System.Data;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents the base interface used for implementing data set loaders.
	/// </summary>
	public interface IDataSetLoader
	{
		/// <summary>
		/// Loads the specified dataset.
		/// </summary>
		/// <param name="dataset">The dataset.</param>
		void Load(DataSet dataset);
	}
}
