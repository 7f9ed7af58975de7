using System;
using System.Configuration;

namespace Mediachase.Velbero.Data.Meta.Configuration
{
	/// <summary>
	/// The &lt;services&gt; list of the businessObject section, keyed by service name.
	/// </summary>
	[ConfigurationCollection(typeof(BusinessObjectServiceElement))]
	public class BusinessObjectServiceElementCollection : ConfigurationElementCollection
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BusinessObjectServiceElementCollection"/> class.
		/// </summary>
		public BusinessObjectServiceElementCollection()
		{
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new BusinessObjectServiceElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((BusinessObjectServiceElement)element).Name;
		}
	}
}
