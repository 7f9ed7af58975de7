using System;
using System.Configuration;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Meta.Configuration;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Provides functionaltiy for loading and creating BusinessObject's
	/// </summary>
	public static class BusinessObjectBuilder
	{
		#region Constructor
		/// <summary>
		/// Runs once per AppDomain. Each builder handler listed in the config section is loaded and
		/// given a chance to register itself, typically by subscribing to the static events below;
		/// without the section no handler runs.
		/// </summary>
		static BusinessObjectBuilder()
		{
			BusinessObjectSection section = (BusinessObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/businessObject");
			if (section != null)
			{
				IBusinessObjectBuilderHandler handler;
				foreach (BuilderHandlerElement element in section.BuilderHandlers)
				{
					handler = (IBusinessObjectBuilderHandler)AssemblyUtil.LoadObject(element.Type);
					handler.Init();
				}
			}
		}
		#endregion

		#region IBusinessObjectBuilderHandler
		private static void IBusinessObjectBuilderHandler(IBusinessObjectBuilderHandler businessObjectBuilderHandler)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion

		#region CreateRequest
		/// <summary>
		/// Creates the request.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <returns></returns>
		public static BusinessObjectRequest CreateRequest(string metaClassName)
		{
			return CreateRequest(metaClassName, String.Empty);
		}

		/// <summary>
		/// Creates the request.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="templateName">Name of the template.</param>
		/// <returns></returns>
		public static BusinessObjectRequest CreateRequest(string metaClassName, string templateName)
		{
			MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
			return CreateRequest(metaClass, templateName);
		}


		/// <summary>
		/// Creates the request.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns></returns>
		public static BusinessObjectRequest CreateRequest(MetaClass metaClass)
		{
			return CreateRequest(metaClass, String.Empty);
		}

		/// <summary>
		/// Creates the request.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="templateName">The name of the template.</param>
		public static BusinessObjectRequest CreateRequest(MetaClass metaClass, string templateName)
		{
			BusinessObjectRequest request = null;
			if (!String.IsNullOrEmpty(templateName))
			{
				request = RaiseLoadRequestFromTemplate(templateName);
				if (request == null)
					throw new ArgumentException(String.Format("Wrong Template Name '{0}'", templateName), "TemplateName");
			}
			else
			{
				request = new BusinessObjectRequest();
				if (metaClass.IsCard)
				{
					MetaClass ownerMetaClass = metaClass.CardOwner;
					request.MetaObject = new MetaObject(ownerMetaClass);
					request.MetaObject.Properties[ownerMetaClass.GetCardField().Name].Value = metaClass.Name;
				}
				else
					request.MetaObject = new MetaObject(metaClass);
			}
			// InitRequest runs for both template and blank requests, after the MetaObject is set.
			RaiseInitRequest(request);
			return request;
		}
		#endregion

		#region RaiseLoadRequestFromTemplate
		/// <summary>
		/// Returns the request from the last handler that set one; returns null when there are no
		/// handlers or no handler set a request.
		/// </summary>
		private static BusinessObjectRequest RaiseLoadRequestFromTemplate(string templateName)
		{
			if (LoadRequestFromTemplate != null)
			{
				LoadRequestFromTemplateEventArgs args = new LoadRequestFromTemplateEventArgs(templateName);
				LoadRequestFromTemplate(DataContext.Current, args);
				if (args.Request != null)
					return args.Request;
			}
			return null;
		}
		#endregion

		#region RaiseInitRequest
		private static void RaiseInitRequest(BusinessObjectRequest request)
		{
			if (InitRequest != null)
			{
				InitRequestEventArgs args = new InitRequestEventArgs(request);
				InitRequest(DataContext.Current, args);
			}
		}
		#endregion

		#region GetRequest
		/// <summary>
		/// Retrieves the BusinessObject request.
		/// </summary>
		/// <param name="requestUid">The request uid.</param>
		/// <returns></returns>
		public static BusinessObjectRequest GetRequest(Guid requestUid)
		{
			return null;
		}
		#endregion

		#region RememberRequest
		/// <summary>
		/// Remembers the request.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns></returns>
		public static Guid RememberRequest(BusinessObjectRequest request)
		{
			return request.Uid;
		}
		#endregion

		#region Build
		/// <summary>
		/// Builds a BusinessObject that is identified by a particular request.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns></returns>
		public static BusinessObject Build(BusinessObjectRequest request)
		{
			using (TransactionScope scope = DataContext.Current.BeginTransaction())
			{
				BusinessObject businessObject = MetaObjectActivator.CreateInstance<BusinessObject>(request.MetaObject.GetMetaType());

				// The card field is copied first and even if it is read-only, so the object's card
				// type is in place before the other properties are set.
				if (request.MetaObject.GetMetaType().SupportsCards)
				{
					string propName = request.MetaObject.GetMetaType().GetCardField().Name;
					businessObject.Properties[propName].Value = request.MetaObject.Properties[propName].Value;
				}

				foreach (MetaObjectProperty prop in request.MetaObject.Properties)
				{
					if (!businessObject.Properties[prop.Name].IsReadOnly)
					{
						// Not Null From Request Is We Want To Set
						if (request.MetaObject.Properties[prop.Name].Value != null || request.MetaObject.Properties[prop.Name].GetMetaType().IsNullable)
							businessObject.Properties[prop.Name].Value = request.MetaObject.Properties[prop.Name].Value;
					}
				}
				// Handlers see the filled object before it is saved and may still change it.
				RaiseInitBusinessObject(request, businessObject);
				businessObject.Save();
				scope.Commit();

				return businessObject;
			}
		}

		/// <summary>
		/// Raises the init business object.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="businessObject">The business object.</param>
		private static void RaiseInitBusinessObject(BusinessObjectRequest request, BusinessObject businessObject)
		{
			if (InitBusinessObject != null)
			{
				InitBusinessObjectEventArgs args = new InitBusinessObjectEventArgs(request, businessObject);
				InitBusinessObject(DataContext.Current, args);
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Called when [load request from template].
		/// </summary>
		public static event EventHandler<LoadRequestFromTemplateEventArgs> LoadRequestFromTemplate;

		/// <summary>
		/// Called when [init request].
		/// </summary>
		public static event EventHandler<InitRequestEventArgs> InitRequest;

		/// <summary>
		/// Called when [init business object].
		/// </summary>
		public static event EventHandler<InitBusinessObjectEventArgs> InitBusinessObject;
		#endregion
	}
}
