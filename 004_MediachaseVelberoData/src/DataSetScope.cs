/*
 * Holds a DataSet handed in by a DataContext, fills it through IDataSetLoader instances and
 * disposes it along with the scope.
 */
using System;
using System.Data;

namespace Mediachase.Velbero.Data
{
	[Obsolete]
	public class DataSetScope : IDisposable
	{
		private DataSet _dataset;
		public DataSet Cache
		{
			get { return _dataset; }
			internal set { _dataset = value; }
		}

		private DataContext _owner = null;

		internal DataSetScope(DataSet dataset, DataContext owner)
		{
			_dataset = dataset;
			_owner = owner;
		}

		public void Load(params IDataSetLoader[] loaders)
		{
			foreach (IDataSetLoader loader in loaders)
			{
				// Loaders run in the order passed, all on the same DataSet, so later ones see the
				// tables earlier ones added.
				loader.Load(_dataset);
			}
		}

		public void Save ()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_dataset.Dispose();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
