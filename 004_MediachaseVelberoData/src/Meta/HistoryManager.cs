using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta.Management;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace Mediachase.Velbero.Data.Meta
{
	public static class HistoryManager
	{
		#region History Meta Class Info

		public const string InfoAttribute = "McHistoryInfo";

		public static string GetHistoryMetaClassName(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			// For a class named "Order" this gives "Order_History". MetaClassIsHistory relies on
			// this same suffix.
			return string.Format(CultureInfo.InvariantCulture, "{0}_History", metaClassName);
		}

		public static MetaClass GetHistoryMetaClass(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			return DataContext.Current.GetMetaClass(GetHistoryMetaClassName(metaClass.Name));
		}

		/// <summary>
		/// Checks whether the field could be included in the history. System, datetime, and store fields will 
		/// cause failure because MetaObject will try to update the history record's value after the creation
		/// and as these values cannot be changed, the operation will fail.
		/// </summary>
		/// <param name="metaClassName"></param>
		/// <param name="metaFieldName"></param>
		/// <returns></returns>
		public static bool IsSupportedField(string metaClassName, string metaFieldName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");
			if (metaFieldName == null)
				throw new ArgumentNullException("metaFieldName");

			return IsSupportedField(DataContext.Current.GetMetaClass(metaClassName).Fields[metaFieldName]);
		}

		/// <summary>
		/// Checks whether the field could be included in the history. System, datetime, and store fields will 
		/// cause failure because MetaObject will try to update the history record's value after the creation
		/// and as these values cannot be changed, the operation will fail.
		/// </summary>
		/// <param name="srcMetaField"></param>
		/// <returns></returns>
		public static bool IsSupportedField(MetaField srcMetaField)
		{
			if (srcMetaField == null)
				throw new ArgumentNullException("srcMetaField");

			if (srcMetaField.GetMetaType().McDataType == McDataType.Aggregation)
				return false;

			if (srcMetaField.IsBackReference)
				return false;

			if (srcMetaField.IsReferencedField)
				return false;

			if (srcMetaField.GetMetaType().McDataType == McDataType.File)
				return false;

			if (srcMetaField.GetMetaType().McDataType == McDataType.Complex)
				return false;

			if (srcMetaField.DataSource.InPrimaryKey)
				return false;

			if (srcMetaField.GetMetaType().McDataType == McDataType.Card)
				return false;

			return true;
		}

		public static HistoryMetaClassInfo GetInfo(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return GetInfo(DataContext.Current.GetMetaClass(metaClassName));
		}

		public static HistoryMetaClassInfo GetInfo(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// When the attribute is missing, a fresh default info is returned. Saved names are
			// then checked against the class's current fields.
			HistoryMetaClassInfo info = metaClass.Attributes.GetValue<HistoryMetaClassInfo>(InfoAttribute, new HistoryMetaClassInfo());

			// Now check the list of saved field names and remove the ones that are not in the metaclass
			for (int i = info.SelectedFields.Count - 1; i >= 0; i--)
			{
				string fieldName = info.SelectedFields[i];

				if (!metaClass.Fields.Contains(fieldName))
				{
					// Remove it, invalid field
					info.SelectedFields.RemoveAt(i);
				}
			}

			return info;
		}

		public static void SetInfo(string metaClassName, HistoryMetaClassInfo info)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			SetInfo(DataContext.Current.GetMetaClass(metaClassName), info);
		}

		public static void SetInfo(MetaClass metaClass, HistoryMetaClassInfo info)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");
			if (info == null)
				throw new ArgumentNullException("info");

			// The attribute is written inside a model edit scope, and the change is kept only when
			// SaveChanges runs before the scope is disposed.
			using (MetaClassManagerEditScope editScope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Store the value
				metaClass.Attributes.Set(InfoAttribute, info);
				editScope.SaveChanges();
			}
		}
		#endregion

		#region Version Search

		public static MetaObject[] GetVersions(string metaClassName, int objectId)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return GetVersions(DataContext.Current.GetMetaClass(metaClassName), objectId);
		}

		public static MetaObject[] GetVersions(MetaClass metaClass, int objectId)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			MetaClass historyMetaClass = GetHistoryMetaClass(metaClass);
			// A class without a history companion is reported as an ArgumentNullException that
			// names "historyMetaClass".
			if (historyMetaClass == null)
				throw new ArgumentNullException("historyMetaClass");

			return MetaObject.List(historyMetaClass, FilterElement.EqualElement("ObjectId", objectId));
		}

		public static MetaObject[] GetVersions(MetaObject ownerObject)
		{
			if (ownerObject == null)
				throw new ArgumentNullException("ownerObject");

			// An object that has not been saved has no key and so no history, so an empty array is
			// returned instead of running a query.
			if (!ownerObject.PrimaryKeyId.HasValue)
				return new MetaObject[0];

			return GetVersions(ownerObject.GetMetaType(), (int)ownerObject.PrimaryKeyId.Value);
		}
		#endregion

		#region History Management

		static bool isInit = false;

		/// <summary>
		/// The method is synchronized and checks the flag first, so the handlers are attached only
		/// once even when several threads call Init.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void Init()
		{
			if (isInit) return;

			MetaClassManager.MetaFieldCreated += new EventHandler<MetaFieldEventArgs>(MetaClassManager_MetaFieldCreated);
			MetaClassManager.MetaFieldDeleting += new EventHandler<MetaFieldEventArgs>(MetaClassManager_MetaFieldDeleting);

			isInit = true;
		}

		static void MetaClassManager_MetaFieldCreated(object sender, MetaFieldEventArgs e)
		{
			// The history class mirrors the owner's fields: every supported field added to a class
			// that has the "McHistory" service gets a matching field, marked as a system field.
			if (BusinessObjectServiceManager.IsServiceInstalled(e.MetaClass, "McHistory"))
				CreateHistoryField(GetHistoryMetaClass(e.MetaClass), e.MetaField);
		}

		/// <summary>
		/// Copies a supported field to the history class as a system field. HistoryServiceInstaller
		/// copies the fields that the class already has with it.
		/// </summary>
		internal static void CreateHistoryField(MetaClass historyMetaClass, MetaField srcMetaField)
		{
			if (IsSupportedField(srcMetaField))
			{
				MetaField historyField = historyMetaClass.CreateMetaField(srcMetaField);
				historyField.Attributes.Add("IsSystem", true);
			}
		}

		static void MetaClassManager_MetaFieldDeleting(object sender, MetaFieldEventArgs e)
		{
			if (BusinessObjectServiceManager.IsServiceInstalled(e.MetaClass, "McHistory") &&
				IsSupportedField(e.MetaField))
			{
				MetaClass historyMetaClass = GetHistoryMetaClass(e.MetaClass);
				// The history column is dropped first, and the field name is then removed from the
				// saved selection so that the stored info does not keep a dead name.
				historyMetaClass.DeleteMetaField(e.MetaField.Name);

				// Now remove from field list
				HistoryMetaClassInfo info = GetInfo(e.MetaClass);

				if (info.SelectedFields.Contains(e.MetaField.Name))
				{
					info.SelectedFields.Remove(e.MetaField.Name);
					SetInfo(e.MetaClass, info);
				}
			}
		}
		#endregion


		public static bool MetaClassIsHistory(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return MetaClassIsHistory(DataContext.Current.GetMetaClass(metaClassName));
		}

		public static bool MetaClassIsHistory(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// The check uses only the suffix that GetHistoryMetaClassName adds, so any class whose
			// own name ends in "_History" also counts.
			return metaClass.Name.EndsWith("_History");
		}
	}
}
