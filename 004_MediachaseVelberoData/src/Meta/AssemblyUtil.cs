using System;
using System.ComponentModel;
using System.Reflection;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Loads types and objects named by type strings in configuration and meta data, and converts
	/// stored strings to typed values.
	/// </summary>
	public static class AssemblyUtil
	{
		#region LoadType
		/// <summary>
		/// Loads the type named by an assembly-qualified name, for example
		/// "Ns.MyType, MyAssembly". A name without an assembly part is also searched in the
		/// assemblies already loaded into the application domain.
		/// </summary>
		/// <param name="typeName">Name of the type.</param>
		/// <returns>The type.</returns>
		public static Type LoadType(string typeName)
		{
			if (typeName == null)
				throw new ArgumentNullException("typeName");

			Type type = Type.GetType(typeName, false);
			if (type != null)
				return type;

			if (typeName.IndexOf(',') == -1)
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = assembly.GetType(typeName, false);
					if (type != null)
						return type;
				}
			}

			// Not found: load again with throwing on, so the caller gets the loader's reason.
			return Type.GetType(typeName, true);
		}
		#endregion

		#region LoadObject
		/// <summary>
		/// Creates an instance of the named type with its parameterless constructor.
		/// </summary>
		/// <param name="typeName">Name of the type.</param>
		/// <returns>The new object.</returns>
		public static object LoadObject(string typeName)
		{
			return Activator.CreateInstance(LoadType(typeName));
		}

		/// <summary>
		/// Creates an instance of the named type with its parameterless constructor.
		/// </summary>
		/// <typeparam name="T">The type the object is returned as.</typeparam>
		/// <param name="typeName">Name of the type.</param>
		/// <returns>The new object.</returns>
		public static T LoadObject<T>(string typeName)
		{
			return (T)LoadObject(typeName);
		}
		#endregion

		#region GetTypeString
		/// <summary>
		/// Gets the type string that <see cref="LoadType"/> reads back: the full type name and the
		/// short assembly name, for example "System.String, mscorlib".
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns>The type string.</returns>
		public static string GetTypeString(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			return string.Format("{0}, {1}", type.FullName, type.Assembly.GetName().Name);
		}
		#endregion

		#region GetValueFromString
		/// <summary>
		/// Converts a stored string to a value of the given type with the type's converter. The
		/// strings are written with the current culture (for example validator parameters), so
		/// they are read with it. A null string gives null.
		/// </summary>
		/// <param name="type">The target type.</param>
		/// <param name="value">The string.</param>
		/// <returns>The converted value.</returns>
		public static object GetValueFromString(Type type, string value)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			if (value == null || type == typeof(string))
				return value;

			return TypeDescriptor.GetConverter(type).ConvertFromString(value);
		}
		#endregion
	}
}
