/*
 * Reads action definitions from an XML document and turns them into MCAction objects that can be
 * looked up by id. GetListActions gets the apps directory by mapping the "AppsDir" app setting
 * through the hosting environment. It then asks ObjectLayout.GetActions for the merged "Actions"
 * document and turns each child element of its root into one MCAction. The element's id attribute
 * becomes ActionName, and the element's named children supply the six handler strings. Lookups by
 * name scan the list in order and return the first match.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace Mediachase.Velbero.Core
{
	/// <summary>
	/// Holds seven strings exactly as they were read from the action XML. An absent child element
	/// is stored as an empty string, not null.
	/// </summary>
	[Serializable]
	public class MCAction
	{
		#region Public Properties

		private string _actionName;
		private string _clientHandler;
		private string _embeddedHandlerType;
		private string _clientScript;
		private string _serverHandler;
		private string _registerHandler;
		private string _serverEnableHandler;

		public string ActionName
		{
			get { return _actionName; }
			set { _actionName = value; }
		}

		public string ClientHandler
		{
			get { return _clientHandler; }
			set { _clientHandler = value; }
		}

		public string EmbeddedHandlerType
		{
			get { return _embeddedHandlerType; }
			set { _embeddedHandlerType = value; }
		}

		public string ClientScript
		{
			get { return _clientScript; }
			set { _clientScript = value; }
		}

		public string ServerHandler
		{
			get { return _serverHandler; }
			set { _serverHandler = value; }
		}
		
		public string RegisterHandler
		{
			get { return _registerHandler; }
			set { _registerHandler = value; }
		}
		
		public string ServerEnableHandler
		{
			get { return _serverEnableHandler; }
			set { _serverEnableHandler = value; }
		}

		#endregion


		/// <summary>
		/// MCAction
		/// </summary>
		/// <param name="actionName"></param>
		/// <param name="clientHandler"></param>
		/// <param name="embeddedHandlerType"></param>
		/// <param name="clientScript"></param>
		/// <param name="serverHandler"></param>
		/// <param name="registerHandler"></param>
		/// <param name="serverEnableHandler"></param>
		public MCAction(string actionName, string clientHandler, string embeddedHandlerType, string clientScript, string serverHandler, string registerHandler, string serverEnableHandler)
		{
			_actionName = actionName;
			_clientHandler = clientHandler;
			_embeddedHandlerType = embeddedHandlerType;
			_clientScript = clientScript;
			_serverHandler = serverHandler;
			_registerHandler = registerHandler;
			_serverEnableHandler = serverEnableHandler;
		}

		#region GetListActions()
		/// <summary>
		/// Gets the list actions.
		/// </summary>
		/// <returns></returns>
		public static List<MCAction> GetListActions()
		{
			List<MCAction> actions = new List<MCAction>();

			// The hosting environment's MapPath is used, so this needs an ASP.NET hosting context
			// and an app-relative "AppsDir" setting.
			IXPathNavigable xmlActions = ObjectLayout.GetActions(System.Web.Hosting.HostingEnvironment.MapPath(System.Configuration.ConfigurationManager.AppSettings["AppsDir"]));

			XPathNavigator navigator = xmlActions.CreateNavigator();
			// ObjectLayout.GetXml names the root after the structure, so "Actions" picked from the
			// document node is that root; with no patch files it is an empty element and the list
			// stays empty.
			XPathNavigator metaNav = navigator.SelectSingleNode("Actions");

			// Get Actions
			foreach (XPathNavigator action in metaNav.SelectChildren(XPathNodeType.Element))
			{
				// Get Meta attributes here
				string sActionName = action.GetAttribute("id", String.Empty);
				// GetAttribute returns an empty string, not null, when the id attribute is absent,
				// so ActionName is never null here.
				string sClientHandler = GetValue(action, "ClientHandler");
				string sEmbeddedHandlerType = GetValue(action, "EmbeddedHandlerType");
				string sClientScript = GetValue(action, "ClientScript");
				string sServerHandler = GetValue(action, "ServerHandler");
				string sRegisterHandler = GetValue(action, "RegisterHandler");
				string sServerEnableHandler = GetValue(action, "ServerEnableHandler");

				actions.Add(new MCAction(sActionName, sClientHandler, 
					sEmbeddedHandlerType, sClientScript, sServerHandler, sRegisterHandler, sServerEnableHandler));
			}

			return actions;
		}
		#endregion

		#region GetActionByName
		/// <summary>
		/// Gets the action by name.
		/// </summary>
		/// <param name="actions">The actions.</param>
		/// <param name="actionName">Name of the action.</param>
		/// <returns></returns>
		public static MCAction GetActionByName(List<MCAction> actions, string actionName)
		{
			// Ordinal equality, first match wins; with duplicate ids the earlier element in merged
			// document order is returned, and null means no match.
			foreach (MCAction action in actions)
				if (action.ActionName == actionName)
					return action;

			return null;
		}

		public static MCAction GetActionByName(string actionName)
		{
			// Reloads and re-merges every actions file on each call; callers doing many lookups
			// can load the list once and use the list overload.
			List<MCAction> actions = GetListActions();

			foreach (MCAction action in actions)
				if (action.ActionName == actionName)
					return action;

			return null;
		}
		#endregion

		#region private static string GetValue(XPathNavigator node, string name)
		/// <summary>
		/// Treats name as a relative XPath and returns the first match's Value, which is the
		/// concatenated text of that element; no match gives String.Empty.
		/// </summary>
		private static string GetValue(XPathNavigator node, string name)
		{
			string ret = String.Empty;
			XPathNavigator valueNode = node.SelectSingleNode(name);
			if (valueNode != null)
				ret = valueNode.Value;
			return ret;
		}
		#endregion
	}
}
