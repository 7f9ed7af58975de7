/*
 * Event data naming the meta class and the business object service info involved in a change.
 * ServiceName reads the name from the service info, so it needs a non-null ServiceInfo.
 */
using System;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	public class BusinessObjectServiceChangedEventArgs : EventArgs
	{
		private MetaClass _metaClass;
		private BusinessObjectServiceInfo _serviceInfo;

		public BusinessObjectServiceChangedEventArgs(MetaClass metaClass, BusinessObjectServiceInfo serviceInfo)
		{
			_metaClass = metaClass;
			_serviceInfo = serviceInfo;
		}

		public MetaClass MetaClass
		{
			get { return _metaClass; }
		}

		public BusinessObjectServiceInfo ServiceInfo
		{
			get { return _serviceInfo; }
		}

		public string ServiceName
		{
			get { return ServiceInfo.Name; }
		}
	}
}
