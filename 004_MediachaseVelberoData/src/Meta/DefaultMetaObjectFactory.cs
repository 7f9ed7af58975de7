using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Default implementation of <see cref="IMetaObjectFactory"/> interface that is capable of creating instances of <see cref="MetaObject"/> class.
	/// </summary>
	public class DefaultMetaObjectFactory : IMetaObjectFactory
	{
		Dictionary<string, Type> _instances = new Dictionary<string, Type>();

		/// <summary>
		/// Gets or sets instances registered.
		/// </summary>
		/// <value>The instances registered.</value>
		public Dictionary<string, Type> Instances
		{
			get { return _instances; }
			protected set { _instances = value; }
		}

		/// <summary>
		/// Loads the type for the <see cref="MetaObject"/> instance.
		/// </summary>
		/// <param name="name">Name of the meta class which instances are to be created with the factory.</param>
		/// <param name="typeName">Assembly qualified name of the class for instances of the metaclass.</param>
		public void AddInstance(string name, string typeName)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (typeName == null)
				throw new ArgumentNullException("typeName");

			AddInstance(name, AssemblyUtil.LoadType(typeName));
		}

		/// <summary>
		/// Adds the <see cref="MetaObject"/> instance.
		/// </summary>
		/// <param name="name">Name of the meta class which instances are to be created with the factory.</param>
		/// <param name="instanceType">The instance type.</param>
		public void AddInstance(string name, Type instanceType)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (instanceType == null)
				throw new ArgumentNullException("instanceType");

			// Dictionary.Add throws if the name is already registered. Call RemoveInstance first
			// to replace an entry.
			Instances.Add(name, instanceType);
		}

		/// <summary>
		/// Removes the instance.
		/// </summary>
		/// <param name="name">The name.</param>
		public void RemoveInstance(string name)
		{
			// The key check skips removal when the name is absent. A null name still throws inside
			// ContainsKey.
			if (Instances.ContainsKey(name))
				Instances.Remove(name);
		}

		/// <summary>
		/// Clears the instances.
		/// </summary>
		public void ClearInstances()
		{
			Instances.Clear();
		}

		/// <summary>
		/// Determines whether this instance can create <see cref="MetaObject"/>s of the specified meta class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can create the specified meta class; otherwise, <c>false</c>.
		/// </returns>
		public bool CanCreate(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			return Instances.ContainsKey(metaClass.Name);
		}

		/// <summary>
		/// Creates an instance of default subclass of <see cref="MetaObject"/> for specified meta class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns>Instance of subclass of <see cref="MetaObject"/> for the specified meta class</returns>
		/// <exception cref="ArgumentNullException"><c>metaClass</c> is null.</exception>
		public MetaObject CreateInstance(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// Only registered class names use the custom type. Any other class gets a plain
			// MetaObject.
			if (Instances.ContainsKey(metaClass.Name))
			{
				Type instanceType = Instances[metaClass.Name];

				// The registered type must have a public constructor that takes just
				// MetaObjectOptions, or Activator throws. The metaClass argument is not passed to
				// it.
				return (MetaObject)Activator.CreateInstance(instanceType, new object[] { MetaObjectOptions.Default });
			}
			else
				return new MetaObject(metaClass, MetaObjectOptions.Default);
		}

		/// <summary>
		/// Creates an instance of default subclass of <see cref="MetaObject"/> for specified meta class and primary key id.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <returns>
		/// Instance of subclass of <see cref="MetaObject"/> for the specified meta class and primary key id
		/// </returns>
		/// <exception cref="ArgumentNullException"><c>metaClass</c> is null.</exception>
		public MetaObject CreateInstance(MetaClass metaClass, int primaryKeyId)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			if (Instances.ContainsKey(metaClass.Name))
			{
				Type instanceType = Instances[metaClass.Name];

				// The registered type needs a constructor of (int, MetaObjectOptions). The id is
				// passed as an int here, but as PrimaryKeyId in the fallback below.
				return (MetaObject)Activator.CreateInstance(instanceType, new object[] { primaryKeyId, MetaObjectOptions.Default });
			}
			else
				return new MetaObject(metaClass, (PrimaryKeyId)primaryKeyId, MetaObjectOptions.Default);
		}

		/// <summary>
		/// Creates an instance of default subclass of <see cref="MetaObject"/> for specified meta class and custom table row.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="row">The row.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"><c>metaClass</c> is null.</exception>
		public MetaObject CreateInstance(MetaClass metaClass, CustomTableRow row)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			if (Instances.ContainsKey(metaClass.Name))
			{
				Type instanceType = Instances[metaClass.Name];

				// The registered type needs a constructor that takes the row and
				// MetaObjectOptions.
				return (MetaObject)Activator.CreateInstance(instanceType, new object[] { row, MetaObjectOptions.Default });
			}
			else
				return new MetaObject(metaClass, row, MetaObjectOptions.Default);
		}
	}
}
