using System;
using System.Collections.ObjectModel;
using Microsoft.Win32;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// The time zones that Windows lists in the registry, one <see cref="UserTimeZone"/> per
	/// subkey. A missing key (as on a system without that registry) gives an empty collection.
	/// </summary>
	public class WindowsTimeZoneCollection : ReadOnlyCollection<UserTimeZone>
	{
		public WindowsTimeZoneCollection(RegistryKey key)
			: base(new System.Collections.Generic.List<UserTimeZone>())
		{
			if (key == null)
				return;

			foreach (string name in key.GetSubKeyNames())
			{
				using (RegistryKey data = key.OpenSubKey(name))
				{
					this.Items.Add(UserTimeZone.LoadFromRegistry(name, data));
				}
			}
		}
	}
}
