using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Xml;

namespace Mediachase.CodeGen
{
	/// <summary>
	/// Base of the object models whose settings (ConnectionString, MetaClass, Table ...) are
	/// attributes of their element in the spec.
	/// </summary>
	public abstract class BaseObjectModel: IObjectModel
	{
		private StringDictionary _params = new StringDictionary();

		protected BaseObjectModel()
		{
		}

		/// <summary>
		/// When implemented in derived class, creates domain object model obejct.
		/// </summary>
		protected abstract object CreateObjectModel();

		/// <summary>
		/// Sets each public string property named by an attribute of the element, then reads the
		/// add, remove and clear entries of its Params child.
		/// </summary>
		public virtual void Init(XmlNode configSection)
		{
			foreach (XmlAttribute attr in configSection.Attributes)
			{
				PropertyInfo property = this.GetType().GetProperty(attr.Name, BindingFlags.Public | BindingFlags.Instance);
				if (property != null && property.CanWrite && property.PropertyType == typeof(string))
					property.SetValue(this, attr.Value, null);
			}

			XmlNode paramsNode = configSection.SelectSingleNode("Params");
			if (paramsNode != null)
			{
				foreach (XmlNode paramNode in paramsNode.ChildNodes)
				{
					if (paramNode.Name == "add")
						_params.Add(paramNode.Attributes["key"].Value, paramNode.Attributes["value"].Value);
					else if (paramNode.Name == "remove")
						_params.Remove(paramNode.Attributes["key"].Value);
					else if (paramNode.Name == "clear")
						_params.Clear();
				}
			}
		}

		public object Create()
		{
			return CreateObjectModel();
		}

		public StringDictionary Params
		{
			get { return _params; }
		}
	}
}
