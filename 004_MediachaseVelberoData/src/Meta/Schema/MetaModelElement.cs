/*
 * Identifies a schema element by its parent key path, container and name. ToString builds the
 * string form "parent/.../Container::Name", and Parse or TryParse read it back. Equality compares
 * the parent keys one by one, plus the container and name. The hash comes from the same string
 * form, so equal elements hash alike. CreateSelectAll builds an element whose name is "*".
 */
using System;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	public class MetaModelElement
	{
		public const string ParentSeparator = "/";
		public const string Separator = "::";
		public const string SelectAll = "*";

		#region Fields
		/// <summary>
		/// Non-null when set through the parameterized constructors; the parameterless constructor
		/// leaves every part null.
		/// </summary>
		private string[] _parentKeys;
		private string _containerId;
		private string _name;
		private string _fn;
		#endregion

		#region ~ctor
		public MetaModelElement()
		{
		}

		public MetaModelElement(string[] parentKeys, string containerId, string name)
		{
			if (parentKeys == null)
				throw new ArgumentNullException("parentKeys");
			if (containerId == null)
				throw new ArgumentNullException("container");
			if (name == null)
				throw new ArgumentNullException("name");
			this.ParentKeys = parentKeys;
			this.ContainerId = containerId;
			this.Name = name;
		}

		public MetaModelElement( string[] parentKeys, string containerId, string name, string friendlyName)
		{
			if (parentKeys == null)
				throw new ArgumentNullException("parentKeys");
			if (containerId == null)
				throw new ArgumentNullException("container");
			if (name == null)
				throw new ArgumentNullException("name");
			this.ParentKeys = parentKeys;
			this.ContainerId = containerId;
			this.Name = name;
			this.FriendlyName = friendlyName;
		}
		#endregion

		#region Properties
		public string[] ParentKeys
		{
			get
			{
				return _parentKeys;
			}
			set
			{
				_parentKeys = value;
			}
		}

		public string ContainerId
		{
			get
			{
				return _containerId;
			}
			set
			{
				_containerId = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string FriendlyName
		{
			// Falls back to Name when no friendly name was given or it is empty.
			get { if (String.IsNullOrEmpty(_fn)) return Name;else return _fn; }
			set { _fn = value; }
		}
		#endregion

		public override string ToString()
		{
			// Keys a and b with container Orders and name Total give "a/b/Orders::Total". If any
			// part is null, the default object text is returned.
			if (ParentKeys != null && ContainerId != null && Name != null)
				return string.Join(MetaModelElement.ParentSeparator, ParentKeys) + MetaModelElement.ParentSeparator + ContainerId + Separator + Name;
			return base.ToString();
		}

		public override bool Equals(object obj)
		{
			MetaModelElement me = obj as MetaModelElement;
			if (me != null)
			{
				// Keys are compared in order, so ["a","b"] and ["b","a"] differ.
				if (this.ParentKeys.Length != me.ParentKeys.Length || this.Name != me.Name || this.ContainerId != me.ContainerId)
					return false;
				for (int i = 0; i < this.ParentKeys.Length; i++)
				{
					if (this.ParentKeys[i] != me.ParentKeys[i])
						return false;
				}
				return true;
			}
			else
				return false;
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public static MetaModelElement Parse(string str)
		{
			MetaModelElement retVal;
			if(!TryParse(str, out retVal))
				throw new ArgumentException("Wrong string format. Should be \"[ContainerName]::[Name]\" format.", "str");
			return retVal;
		}

		public static bool TryParse(string str, out MetaModelElement element)
		{
			element = null;
			if (string.IsNullOrEmpty(str))
				return false;
			// The last "/" splits the parent keys from "Container::Name", so a string with no "/"
			// fails. "a/b/Orders::Total" gives keys a and b, container Orders and name Total.
			// "/Orders::X" gives one empty key, which ToString writes back as "/Orders::X".
			int idxLstSep = str.LastIndexOf(MetaModelElement.ParentSeparator);
			if (idxLstSep == -1)
				return false;
			string pKeys = str.Substring(0, idxLstSep);
			string[] parentKeys = pKeys.Split(new string[] { MetaModelElement.ParentSeparator }, StringSplitOptions.None);

			// The search for "::" starts at the last "/", so a "::" inside the parent keys is not
			// used.
			int idxSep = str.IndexOf(Separator, idxLstSep);
			if (idxSep == -1)
				return false;
			element = new MetaModelElement(parentKeys, str.Substring(idxLstSep+1, idxSep - idxLstSep - 1), str.Substring(idxSep + Separator.Length));
			return true;
		}

		public static MetaModelElement CreateSelectAll(string[] parentKeys, string containerName)
		{
			if (parentKeys == null)
				throw new ArgumentNullException("parentKeys");
			if (containerName == null)
				throw new ArgumentNullException("containerName");
			// The name is set to SelectAll, "*".
			return new MetaModelElement(parentKeys, containerName, SelectAll);
		}

		public static MetaModelElement CreateSelectAll(string[] parentKeys, SchemaContainer container)
		{
			if (parentKeys == null)
				throw new ArgumentNullException("parentKeys");
			if (container == null)
				throw new ArgumentNullException("container");
			return new MetaModelElement(parentKeys, container.Id, SelectAll);
		}
	}
}
