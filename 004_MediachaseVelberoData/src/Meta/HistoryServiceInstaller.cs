using System;
using System.Globalization;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Creates the history class of a meta class (HistoryManager.GetHistoryMetaClassName) with an
	/// ObjectId field for the owner's key and a copy of each supported field. Register hooks
	/// HistoryManager to the model, so that fields added or deleted later follow.
	/// </summary>
	public class HistoryServiceInstaller : IBusinessObjectServiceInstaller
	{
		public HistoryServiceInstaller()
		{ }

		public string Name
		{
			get
			{
				return HistoryService.ServiceName;
			}
		}

		public string Description
		{
			get
			{
				return "Keeps the versions of the selected fields.";
			}
		}

		#region IBusinessObjectServiceInstaller Members

		public void Register()
		{
			HistoryManager.Init();
		}

		/// <summary>
		/// Any non-null meta class can take this service.
		/// </summary>
		public bool CanInstall(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			return true;
		}

		public void Install(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			using (MetaClassManagerEditScope editScope = DataContext.Current.MetaModel.BeginEdit())
			{
				string className = HistoryManager.GetHistoryMetaClassName(metaClass.Name);
				MetaClass historyMetaClass = DataContext.Current.MetaModel.CreateMetaClass(className, className, className, String.Format(CultureInfo.InvariantCulture, "cls_{0}", className));

				using (MetaFieldBuilder builder = new MetaFieldBuilder(historyMetaClass))
				{
					builder.SetIsSystem(builder.CreateInteger(HistoryService.ObjectIdFieldName, "Object", false, 0));
					builder.SaveChanges();
				}

				foreach (MetaField field in metaClass.Fields)
					HistoryManager.CreateHistoryField(historyMetaClass, field);

				editScope.SaveChanges();
			}
		}

		/// <summary>
		/// Deletes the history class with all the versions.
		/// </summary>
		public void Uninstall(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			DataContext.Current.MetaModel.DeleteMetaClass(HistoryManager.GetHistoryMetaClassName(metaClass.Name));
		}

		#endregion
	}
}
