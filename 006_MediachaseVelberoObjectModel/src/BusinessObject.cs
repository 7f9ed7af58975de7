/*
 * Provides a code-generation object model built from a Velbero meta class. CreateObjectModel opens
 * a DataContext on ConnectionString, installs it as DataContext.Current and returns the meta class
 * named by MetaClass, so both properties must be set before it runs. GetNetTypeByMetaField turns a
 * meta field's data type into a .NET type name string.
 */
using System;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data;

namespace Mediachase.Velbero.ObjectModel {
	public class BusinessObject: Mediachase.CodeGen.BaseObjectModel {

		#region private string _connectionString = string.Empty;
		/// <summary>
		/// Connection string
		/// </summary>
		private string _connectionString = string.Empty;

		/// <summary>
		/// Gets or sets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		public string ConnectionString {
			get { return _connectionString; }
			set { _connectionString = value; }
		}
		#endregion

		#region private string _metaClass = string.Empty;
		/// <summary>
		/// Meta class
		/// </summary>
		private string _metaClass = string.Empty;

		/// <summary>
		/// Gets or sets the class.
		/// </summary>
		/// <value>The class.</value>
		public string MetaClass {
			get { return _metaClass; }
			set { _metaClass = value; }
		}
		#endregion

		public BusinessObject() {
		}

		#region protected override object CreateObjectModel()
		/// <summary>
		/// Creates the object model.
		/// </summary>
		/// <returns></returns>
		protected override object CreateObjectModel() {

			// Replaces the shared DataContext.Current, so later code reading Current sees this
			// connection; the lookup on the next line goes through it.
			DataContext.Current = new DataContext(ConnectionString);
			return DataContext.Current.MetaModel.MetaClasses[this.MetaClass];
		}
		#endregion

		/// <summary>
		/// Returns the full type name as text; value types are wrapped as "Nullable&lt;...&gt;"
		/// when IsNullable is true, e.g. a nullable Integer field gives
		/// "Nullable&lt;System.Int32&gt;" and a non-nullable one gives "System.Int32".
		/// </summary>
		public static string GetNetTypeByMetaField(MetaField field) {
			string netType = null;

			switch (field.GetMetaType().McDataType) {
				case McDataType.Boolean:
					netType = typeof(bool).FullName;
					if (field.IsNullable)
						netType = string.Format("Nullable<{0}>", netType);
				break;
				case McDataType.DateTime:
					netType = typeof(DateTime).FullName;
					if (field.IsNullable)
						netType = string.Format("Nullable<{0}>", netType);
				break;
				case McDataType.Guid:
					netType = typeof(Guid).FullName;
					if (field.IsNullable)
						netType = string.Format("Nullable<{0}>", netType);
				break;
				case McDataType.Integer:
					netType = typeof(int).FullName;
					if (field.IsNullable)
						netType = string.Format("Nullable<{0}>", netType);
				break;
				case McDataType.Double:
					netType = typeof(double).FullName;
					if (field.IsNullable)
						netType = string.Format("Nullable<{0}>", netType);
				break;
				case McDataType.Currency:
					netType = typeof(decimal).FullName;
					if (field.IsNullable)
						netType = string.Format("Nullable<{0}>", netType);
				break;
				case McDataType.Reference:
					// Only the presence of the "MultiValue" key matters, not its value; such a
					// field becomes "System.Int32[]" whatever its nullability.
					if (field.Attributes.ContainsKey("MultiValue"))
						netType = typeof(int[]).FullName;
					else {
						netType = typeof(int).FullName;
						if (field.IsNullable)
							netType = string.Format("Nullable<{0}>", netType);
					}
					break;
				// This and the following reference-typed cases take FullName with no nullable
				// wrapping.
				case McDataType.BackReference:
					netType = typeof(MetaObject[]).FullName;
					break;
				case McDataType.File:
					netType = typeof(FileInfo).FullName;
					break;
				// String produces System.String, with no nullable handling since it is a
				// reference type.
				case McDataType.String:
					netType = typeof(string).FullName;
					break;
				case McDataType.Link:
					netType = typeof(MetaLink).FullName;
					break;
				case McDataType.MultiReference:
					netType = typeof(MultiReferenceObject).FullName;
					break;
				// Any data type not listed above falls back to "System.Object".
				default:
					netType = typeof(object).FullName;
					break;
			}

			return netType;
		}
	}
}
