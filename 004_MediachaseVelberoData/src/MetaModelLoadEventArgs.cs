/*
 * Event data that hands a loaded MetaClassManager to handlers; the constructor rejects null, so
 * MetaModel is never null.
 */
using System;

namespace Mediachase.Velbero.Data
{
	using Data.Meta.Management;

	public class MetaModelLoadEventArgs : EventArgs
	{
		private MetaClassManager _metaModel;

		public MetaModelLoadEventArgs(MetaClassManager metaModel)
		{
			if (metaModel == null)
				throw new ArgumentNullException("metaModel");
			this._metaModel = metaModel;
		}

		public MetaClassManager MetaModel
		{
			get
			{
				return this._metaModel;
			}
		}
	}
}
