/*
 * Pairs a meta-model object with the kind of change made to it (insert, update or delete). The
 * generic factory methods only choose the MetaModelUpdateType, and the object is stored as a plain
 * object, so its static type is not kept.
 */
using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Summary description for MetaModelUpdate
	/// </summary>
	public class MetaModelUpdate
	{
		private MetaModelUpdateType _type = MetaModelUpdateType.Empty;
		private object _metaModelObject = null;

		public MetaModelUpdate(MetaModelUpdateType type, Object metaModelObject)
		{
			_type = type;
			_metaModelObject = metaModelObject;
		}

		public MetaModelUpdateType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public object MetaModelObject
		{
			get { return _metaModelObject; }
			set { _metaModelObject = value; }
		}

		#region Factory Methods
		/// <summary>
		/// The type argument adds no check, so any value, null included, is accepted.
		/// </summary>
		public static MetaModelUpdate RegisterCreate<T>(T metaModelObject)
		{
			return new MetaModelUpdate(MetaModelUpdateType.Insert, metaModelObject);
		}

		public static MetaModelUpdate RegisterUpdate<T>(T metaModelObject)
		{
			return new MetaModelUpdate(MetaModelUpdateType.Update, metaModelObject);
		}


		public static MetaModelUpdate RegisterDelete<T>(T metaModelObject)
		{
			return new MetaModelUpdate(MetaModelUpdateType.Delete, metaModelObject);
		}
		#endregion
	}
}
