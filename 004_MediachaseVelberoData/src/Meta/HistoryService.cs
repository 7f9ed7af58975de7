using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Writes a version of the owner to its history class (see HistoryManager): an object whose
	/// ObjectId is the owner's key and whose fields hold the values of the selected fields
	/// (HistoryMetaClassInfo.SelectedFields) as saved.
	/// </summary>
	public class HistoryService : BaseBusinessObjectService
	{
		#region Constructor

		public HistoryService()
		{
		}

		#endregion

		#region Fields

		public const string ServiceName = "McHistory";

		/// <summary>
		/// Name of the history field that holds the owner's key: ObjectId
		/// </summary>
		public const string ObjectIdFieldName = "ObjectId";

		/// <summary>
		/// Indicates whether a selected field changed, so that the save writes a version
		/// </summary>
		bool _versionChanged = false;

		#endregion

		#region Overrides

		/// <summary>
		/// Occurs before the changes are saved into the database. The owner's changes are accepted
		/// by the save, so they are looked at here.
		/// </summary>
		protected override void PreSave()
		{
			base.PreSave();

			_versionChanged = false;
			foreach (string fieldName in HistoryManager.GetInfo(Owner.GetMetaType()).SelectedFields)
			{
				if (Owner.Properties[fieldName].IsChanged)
					_versionChanged = true;
			}
		}

		/// <summary>
		/// Writes the version after base.Save, when a new owner has its key.
		/// </summary>
		protected override void Save()
		{
			base.Save();

			if (!_versionChanged)
				return;

			MetaObject version = MetaObjectActivator.CreateInstance(HistoryManager.GetHistoryMetaClass(Owner.GetMetaType()));
			version.Properties[ObjectIdFieldName].Value = (int)Owner.PrimaryKeyId.Value;

			foreach (string fieldName in HistoryManager.GetInfo(Owner.GetMetaType()).SelectedFields)
				version.Properties[fieldName].Value = Owner.Properties[fieldName].Value;

			version.Save();
		}
		#endregion
	}
}
