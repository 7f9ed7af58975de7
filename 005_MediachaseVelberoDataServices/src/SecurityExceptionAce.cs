/*
 * Wraps the exception ACL objects of a security owner meta class as typed objects. Every static
 * method and all but the last two constructors first pass the given class through
 * GetAssignedMetaClass, so callers may pass either the owner class or its exception ACL class.
 * Typed properties read and write named entries of the Properties collection. ExtendedProperties
 * exposes every other property, built once and cached.
 */
using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	public class SecurityExceptionAce : AssignedWithServiceMetaObject
	{
		/// <summary>
		/// Returns the class unchanged when its name already ends with "_ExceptionACL"; otherwise
		/// it asks Security for the exception ACL class of that name. For example,
		/// "Project_ExceptionACL" comes back as is, while "Project" is looked up.
		/// </summary>
		public static MetaClass GetAssignedMetaClass(MetaClass securityOwnerMetaClass)
		{
			// A null class throws here, before Name is read.
			if(securityOwnerMetaClass == null)
				throw new ArgumentNullException();

			if (securityOwnerMetaClass.Name.EndsWith("_ExceptionACL"))
				return securityOwnerMetaClass;
			else
				return Security.GetExceptionAclMetaClass(securityOwnerMetaClass.Name);
		}

		#region Constructors
		public SecurityExceptionAce(MetaClass securityOwnerMetaClass)
			: base(GetAssignedMetaClass(securityOwnerMetaClass))
		{
		}

		public SecurityExceptionAce(MetaClass securityOwnerMetaClass, MetaObjectOptions options)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), options)
		{
		}

		public SecurityExceptionAce(MetaClass securityOwnerMetaClass, int primaryKeyId)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), primaryKeyId)
		{
		}

		public SecurityExceptionAce(MetaClass securityOwnerMetaClass, int primaryKeyId, MetaObjectOptions options)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), primaryKeyId, options)
		{
		}

		public SecurityExceptionAce(MetaClass securityOwnerMetaClass, CustomTableRow row)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), row)
		{
		}

		public SecurityExceptionAce(MetaClass securityOwnerMetaClass, CustomTableRow row, MetaObjectOptions options)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), row, options)
		{
		}

		/// <summary>
		/// These two overloads skip the mapping: metaType goes to the base as given, and
		/// securityOwnerMetaClass is not used.
		/// </summary>
		public SecurityExceptionAce(MetaClass securityOwnerMetaClass, MetaClass metaType, int primaryKeyId, MetaObjectOptions options)
			: base(metaType, primaryKeyId, options)
		{
		}

		public SecurityExceptionAce(MetaClass securityOwnerMetaClass, MetaClass metaType, CustomTableRow row, MetaObjectOptions options)
			: base(metaType, row, options)
		{
		}
		#endregion

		/// <summary>
		/// Null until the first read of ExtendedProperties; nothing in this class resets it
		/// afterwards.
		/// </summary>
		MetaObjectProperty[] _exProperies = null;
		public MetaObjectProperty[] ExtendedProperties
		{
			get
			{
				// An empty result is stored as an empty array, not null, so the list is built only
				// once even when there are no extra properties.
				if (_exProperies == null)
				{
					List<MetaObjectProperty> properties = new List<MetaObjectProperty>();
					// Keeps, in the order Properties yields them, each property whose name is not
					// one of the twelve fixed ACE fields, including the SecurityExceptionAceId
					// key.
					foreach (MetaObjectProperty p in Properties)
					{
						switch (p.Name)
						{
							case "Admin":
							case "ContainerName":
							case "ContainerObjectId":
							case "Create":
							case "Delete":
							case "SecurityExceptionAceId":
							case "Object":
							case "ObjectId":
							case "Principal":
							case "PrincipalId":
							case "Read":
							case "Write":
								break;
							default:
								properties.Add(p);
								break;
						}
					}

					_exProperies = properties.ToArray();
				}
				return _exProperies;
			}
		}

		public static SecurityExceptionAce[] List(MetaClass securityOwnerMetaClass)
		{
			return List<SecurityExceptionAce>(GetAssignedMetaClass(securityOwnerMetaClass));
		}

		public static SecurityExceptionAce[] List(MetaClass securityOwnerMetaClass, params FilterElement[] filters)
		{
			return List<SecurityExceptionAce>(GetAssignedMetaClass(securityOwnerMetaClass), filters);
		}

		public static SecurityExceptionAce[] List(MetaClass securityOwnerMetaClass, params SortingElement[] sorting)
		{
			return List<SecurityExceptionAce>(GetAssignedMetaClass(securityOwnerMetaClass), sorting);
		}

		public static SecurityExceptionAce[] List(MetaClass securityOwnerMetaClass, FilterElementCollection filters, SortingElementCollection sorting)
		{
			return List<SecurityExceptionAce>(GetAssignedMetaClass(securityOwnerMetaClass), filters, sorting);
		}

		/// <summary>
		/// start and count are handed to the base List unchanged, for paging after filtering and
		/// sorting.
		/// </summary>
		public static SecurityExceptionAce[] List(MetaClass securityOwnerMetaClass, FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			return List<SecurityExceptionAce>(GetAssignedMetaClass(securityOwnerMetaClass), filters, sorting, start, count);
		}

		/// <summary>
		/// Counts objects of the mapped class that match the filters; with no filters, it counts
		/// all of them.
		/// </summary>
		public static int GetTotalCount(MetaClass securityOwnerMetaClass, params FilterElement[] filters)
		{
			return MetaObject.GetTotalCount(GetAssignedMetaClass(securityOwnerMetaClass), filters);
		}

		public int Admin
		{
			// The (int) cast throws when the stored value is null; Create, Delete, Read and Write
			// behave the same way.
			get { return (int)Properties["Admin"].Value; }
			set { Properties["Admin"].Value = value; }
		}

		public string ContainerName
		{
			get { return (string)Properties["ContainerName"].Value; }
			set { Properties["ContainerName"].Value = value; }
		}

		public int? ContainerObjectId
		{
			get { return (int?)Properties["ContainerObjectId"].Value; }
			set { Properties["ContainerObjectId"].Value = value; }
		}

		public int Create
		{
			get { return (int)Properties["Create"].Value; }
			set { Properties["Create"].Value = value; }
		}

		public int Delete
		{
			get { return (int)Properties["Delete"].Value; }
			set { Properties["Delete"].Value = value; }
		}

		/// <summary>
		/// Object and Principal have only getters here; they are set through ObjectId and
		/// PrincipalId.
		/// </summary>
		public string Object
		{
			get { return (string)Properties["Object"].Value; }
		}

		public int? ObjectId
		{
			// The value is first cast to a nullable PrimaryKeyId and then converted to int?, so a
			// null value stays null.
			get { return (int?)(PrimaryKeyId?)Properties["ObjectId"].Value; }
			set { Properties["ObjectId"].Value = value; }
		}

		public string Principal
		{
			get { return (string)Properties["Principal"].Value; }
		}

		public int? PrincipalId
		{
			get { return (int?)(PrimaryKeyId?)Properties["PrincipalId"].Value; }
			set { Properties["PrincipalId"].Value = value; }
		}

		public int Read
		{
			get { return (int)Properties["Read"].Value; }
			set { Properties["Read"].Value = value; }
		}

		public int Write
		{
			get { return (int)Properties["Write"].Value; }
			set { Properties["Write"].Value = value; }
		}
	}
}
