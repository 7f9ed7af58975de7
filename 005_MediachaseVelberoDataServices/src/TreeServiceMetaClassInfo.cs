using System;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Tree settings of a meta class, kept in the class attribute "McTreeRelationInfo"
	/// (see <see cref="TreeManager.GetTreeInfo(Mediachase.Velbero.Data.Meta.Management.MetaClass)"/>).
	/// The attribute is stored as XML, so the settings are public read/write properties.
	/// </summary>
	[Serializable]
	public class TreeServiceMetaClassInfo
	{
		#region Fields
		private string _scopeField = String.Empty;
		private bool _useScopeIndex = false;
		private StringCollection _contextMetaFields = new StringCollection();
		#endregion

		#region .ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="TreeServiceMetaClassInfo"/> class: no scope
		/// field, no scope index, no context fields.
		/// </summary>
		public TreeServiceMetaClassInfo()
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the name of the integer field whose value splits the nodes into separate
		/// trees (scopes); empty when all nodes are one tree.
		/// </summary>
		/// <value>The scope field.</value>
		public string ScopeField
		{
			get { return _scopeField; }
			set { _scopeField = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the nodes keep a ScopeIndex: their position in
		/// depth-first order within the scope, starting at 1.
		/// </summary>
		/// <value><c>true</c> if the scope index is used; otherwise, <c>false</c>.</value>
		public bool UseScopeIndex
		{
			get { return _useScopeIndex; }
			set { _useScopeIndex = value; }
		}

		/// <summary>
		/// Gets the names of the fields that a child node copies from its parent object.
		/// </summary>
		/// <value>The context meta fields.</value>
		public StringCollection ContextMetaFields
		{
			get { return _contextMetaFields; }
		}
		#endregion
	}
}
