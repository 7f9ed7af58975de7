using System;
using System.Collections.Generic;
using System.Data;

using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Registers identifier field types and issues their stored values.
	/// </summary>
	public static class MetaIdentifier
	{
		#region Create(string Name, string FriendlyName, MetaIdentifierType Type, MetaIdentifierPeriodType PeriodType, string IdentifierMask, bool ReadOnly)

		/// <summary>
		/// Creates a new identifier type.
		/// </summary>
		/// <param name="Name">The name.</param>
		/// <param name="FriendlyName">The name of the friendly.</param>
		/// <param name="Type">The type.</param>
		/// <param name="PeriodType">Type of the period.</param>
		/// <param name="IdentifierMask">The identifier mask. Uses # sign for number placeholder. It can be only one group.</param>
		/// <param name="ReadOnly">if set to <c>true</c> [read only].</param>
		/// <returns></returns>
		public static MetaFieldType Create(string Name, string FriendlyName, MetaIdentifierType Type, MetaIdentifierPeriodType PeriodType, string IdentifierMask, bool ReadOnly)
		{
			// Defaults to a 5-digit number placeholder.
			return Create(Name, FriendlyName, Type, PeriodType, IdentifierMask, 5, ReadOnly);
		}

		#endregion

		#region Create(string Name, string FriendlyName, MetaIdentifierType Type, MetaIdentifierPeriodType PeriodType, string IdentifierMask, int MaskDigitLength, bool ReadOnly)


		/// <summary>
		/// Creates a new identifier type.
		/// </summary>
		/// <param name="Name">The name.</param>
		/// <param name="FriendlyName">The name of the friendly.</param>
		/// <param name="Type">The type.</param>
		/// <param name="PeriodType">Type of the period.</param>
		/// <param name="IdentifierMask">The identifier mask. Uses # sign for number placeholder. It can be only one group.</param>
		/// <param name="ReadOnly">if set to <c>true</c> [read only].</param>
		/// <returns></returns>
		public static MetaFieldType Create(string Name, string FriendlyName, MetaIdentifierType Type, MetaIdentifierPeriodType PeriodType, string IdentifierMask, int MaskDigitLength, bool ReadOnly)
		{
			if (Name == null)
				throw new ArgumentNullException("Name");

			if (FriendlyName == null)
				FriendlyName = Name;

			if (MaskDigitLength < 1)
				throw new ArgumentOutOfRangeException("MaskDigitLength");

			// An empty mask is reported with the same ArgumentNullException as a null mask.
			if (IdentifierMask == null || IdentifierMask == String.Empty)
				throw new ArgumentNullException("IdentifierMask");

			if (IdentifierMask.IndexOf('#') == -1)
				throw new ArgumentException("IdentifierMask should include digit placeholder (#) char.", "IdentifierMask");

			// The type is registered only once SaveChanges runs. Leaving the scope early is
			// expected to discard the change.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				MetaFieldType metaType = new MetaFieldType(Name, FriendlyName, McDataType.Identifier);
				metaType.Attributes.Add("Type", Type);
				metaType.Attributes.Add("Mask", IdentifierMask);
				metaType.Attributes.Add("MaskDigitLength", MaskDigitLength);
				metaType.Attributes.Add("PeriodType", PeriodType);
				metaType.Attributes.Add("ReadOnly", ReadOnly);
				DataContext.Current.MetaModel.RegisteredTypes.Add(metaType);

				scope.SaveChanges();

				return metaType;
			}
		}

		#endregion

		#region IsUsed

		public static bool IsUsed(MetaFieldType type)
		{
			foreach (MetaClass metaClass in DataContext.Current.MetaModel.MetaClasses)
			{
				foreach (MetaField field in metaClass.Fields)
				{
					// Compares by reference, so this relies on registered types being single
					// instances.
					if (field.GetMetaType() == type)
						return true;
				}
			}

			return false;
		}

		#endregion

		#region Remove

		public static void Remove(MetaFieldType type)
		{
			if (type.McDataType != McDataType.Identifier)
				throw new InvalidOperationException();

			// Refuses to remove a type that any field still uses.
			if (IsUsed(type))
				throw new InvalidOperationException("Type is used");

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				DataContext.Current.MetaModel.RegisteredTypes.Remove(type);
				scope.SaveChanges();
			}
		}

		#endregion

		#region CreateItem

		/// <summary>
		/// Creates the item.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <returns></returns>
		public static MetaIdentifierValue CreateItem(MetaField field)
		{
			// Date tokens are replaced with unpadded numbers. For example, on 5 March 2024 the
			// mask "YYYY-MM-#" becomes "2024-3-#", and QQ becomes 1.
			string mask = field.Attributes.GetValue<string>("Mask");

            // replace 
            mask = mask.Replace("YYYY", DateTime.Now.Year.ToString());
            // MM is replaced before DD and QQ. A mask needing a literal "MM" would be altered
            // here.
            mask = mask.Replace("MM", DateTime.Now.Month.ToString());
            mask = mask.Replace("DD", DateTime.Now.Day.ToString());
            int quarter = ((DateTime.Now.Month - 1) / 3) + 1;
            mask = mask.Replace("QQ", quarter.ToString());

			return CreateItem(field, mask);
		}

		/// <summary>
		/// Creates the item.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <param name="userValue">The user value.</param>
		/// <returns></returns>
		public static MetaIdentifierValue CreateItem(MetaField field, string userValue)
		{

			if (field.GetOriginalMetaType().McDataType != McDataType.Identifier)
				throw new InvalidCastException();

            mcmd_MetaIdentifierRow row = new mcmd_MetaIdentifierRow();
            row.TypeName = field.TypeName;
            row.MaskLength = (int)field.Attributes["MaskDigitLength"];
            row.MetaClassName = field.Owner.Name;
            row.MetaFieldName = field.Name;
            // The period key scopes numbering. For example, Month gives "2024-03" and Quarter
            // gives "2024-1". Other types give an empty key, so a single sequence is used.
            row.PeriodKey = GetPeriodKey((MetaIdentifierPeriodType)field.Attributes["PeriodType"]);
            row.Value = userValue;

            // Saving the row assigns IdentifierId, which must happen before it is returned.
            using (TransactionScope scope = DataContext.Current.BeginTransaction())
            {
                row.Update();
                scope.Commit();
            }

			return new MetaIdentifierValue(row.IdentifierId, row.Value);
		}

        private static string GetPeriodKey(MetaIdentifierPeriodType periodType)
        {
            DateTime now = DateTime.Now;
            switch (periodType)
            {
                case MetaIdentifierPeriodType.Year:
                    return now.Year.ToString();
                case MetaIdentifierPeriodType.Quarter:
                    return String.Format("{0}-{1}", now.Year, ((now.Month - 1) / 3) + 1);
                case MetaIdentifierPeriodType.Month:
                    return String.Format("{0}-{1:00}", now.Year, now.Month);
                case MetaIdentifierPeriodType.Day:
                    return String.Format("{0}-{1:00}-{2:00}", now.Year, now.Month, now.Day);
                default:
                    return String.Empty;
            }
        }

		#endregion

		#region UpdateItem

		/// <summary>
		/// Updates the item.
		/// </summary>
		/// <param name="value">The value.</param>
		public static void UpdateItem(MetaIdentifierValue value)
		{
            // Loads by handle and rewrites only the stored text value.
            mcmd_MetaIdentifierRow row = new mcmd_MetaIdentifierRow(value.Handle);
            row.Value = value.Value;
            row.Update();
		}
		#endregion

		#region GetItem

		/// <summary>
		/// Gets the item.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public static MetaIdentifierValue GetItem(int id)
		{
            // Loads the row by id. Only its stored text value is returned alongside the id.
            mcmd_MetaIdentifierRow row = new mcmd_MetaIdentifierRow(id);
            return new MetaIdentifierValue(id, row.Value);
		}
		#endregion

		#region DeleteItem

		/// <summary>
		/// Deletes the item.
		/// </summary>
		/// <param name="id">The id.</param>
		public static void DeleteItem(int id)
		{
            mcmd_MetaIdentifierRow.Delete(id);
		}
		#endregion
	}
}
