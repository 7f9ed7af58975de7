/*
 * Describes a UI command loaded from layout XML: its name, type, target URL, confirmation text,
 * popup geometry, behaviour flags, refresh method, handler and the update panels to refresh. The
 * static methods find a Commands element through ObjectLayout and turn each child element into an
 * XmlCommand by reading its id attribute and named child elements. They can then find a command by
 * name in the resulting list. Values stay strings except the type, the three flags and the panel
 * list, which are parsed while loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;


namespace Mediachase.Velbero.Core
{
	[Serializable()]
	public class XmlCommand
	{
		#region Private members
		private string _commandName;
		private XmlCommandType _commandType;
		private string _url;
		private string _confirmationText;
		private string _width;
		private string _height;
		private string _left;
		private string _top;
		private bool _scroll;
		private bool _resize;
		private bool _drag;
		private string _popupTitle;
		private string _refreshMethod;
		private string _handler;
		private List<string> _updatePanelIds;
		#endregion

		#region Public Members
		public string CommandName
		{
			get { return _commandName; }
			set { _commandName = value; }
		}

		public XmlCommandType CommandType
		{
			get { return _commandType; }
			set { _commandType = value; }
		}

		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		public string ConfirmationText
		{
			get { return _confirmationText; }
			set { _confirmationText = value; }
		}

		public string Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public string Height
		{
			get { return _height; }
			set { _height = value; }
		}

		public string Left
		{
			get { return _left; }
			set { _left = value; }
		}

		public string Top
		{
			get { return _top; }
			set { _top = value; }
		}

		public bool Scroll
		{
			get { return _scroll; }
			set { _scroll = value; }
		}

		public bool Resize
		{
			get { return _resize; }
			set { _resize = value; }
		}

		public bool Drag
		{
			get { return _drag; }
			set { _drag = value; }
		}

		public string PopupTitle
		{
			get { return _popupTitle; }
			set { _popupTitle = value; }
		}

		public string RefreshMethod
		{
			get { return _refreshMethod; }
			set { _refreshMethod = value; }
		}

		public string Handler
		{
			get { return _handler; }
			set { _handler = value; }
		}

		/// <summary>
		/// Returns the live list typed as IList, so changes made through it alter this command.
		/// </summary>
		public IList<string> UpdatePanelIds
		{
			get { return _updatePanelIds; }
		}
		#endregion

		#region .ctor
		public XmlCommand(
			string commandName,
			XmlCommandType commandType,
			string url,
			string confirmationText,
			string width,
			string height,
			string left,
			string top,
			bool scroll,
			bool resize,
			bool drag,
			string popupTitle,
			string refreshMethod,
			string handler,
			string updatePanelIds
			)
		{
			_commandName = commandName;
			_commandType = commandType;
			_url = url;
			_confirmationText = confirmationText;
			_width = width;
			_height = height;
			_left = left;
			_top = top;
			_scroll = scroll;
			_resize = resize;
			_drag = drag;
			_popupTitle = popupTitle;
			_refreshMethod = refreshMethod;
			_handler = handler;

			// Splits on commas and drops empty pieces without trimming, so "a,,b," gives a and b,
			// and "a, b" gives a and " b". updatePanelIds must not be null.
			_updatePanelIds = new List<string>(updatePanelIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets the list commands.
		/// </summary>
		/// <param name="structureDir">The structure dir.</param>
		/// <param name="className">Name of the class.</param>
		/// <param name="viewName">Name of the view.</param>
		/// <param name="placeName">Name of the place.</param>
		/// <returns></returns>
		public static IList<XmlCommand> GetListCommands(string structureDir, string className, string viewName, string placeName)
		{
			IXPathNavigable commandsXpath = ObjectLayout.GetMetaView(structureDir, className, viewName, placeName);
			// The view XML must contain /MetaView/Commands. If it does not, commandsElement is
			// null and the private overload throws NullReferenceException.
			XPathNavigator commandsElement = commandsXpath.CreateNavigator().SelectSingleNode("/MetaView/Commands");
			return GetListCommands(commandsElement);
		}

		/// <summary>
		/// Gets the command by name.
		/// </summary>
		/// <param name="structureDir">The structure dir.</param>
		/// <param name="className">Name of the class.</param>
		/// <param name="viewName">Name of the view.</param>
		/// <param name="placeName">Name of the place.</param>
		/// <param name="commandName">Name of the command.</param>
		/// <returns></returns>
		public static XmlCommand GetCommandByName(string structureDir, string className, string viewName, string placeName, string commandName)
		{
			// Loads the full list on every call, then searches it.
			return GetCommandByName(GetListCommands(structureDir, className, viewName, placeName), commandName);
		}

		/// <summary>
		/// Gets the command by name.
		/// </summary>
		/// <param name="commands">The commands.</param>
		/// <param name="commandName">Name of the command.</param>
		/// <returns></returns>
		public static XmlCommand GetCommandByName(IList<XmlCommand> commands, string commandName)
		{
			// A linear, case-sensitive search. The first command whose name matches wins, and null
			// means no match.
			foreach (XmlCommand command in commands) if (command.CommandName == commandName) return command;

			return null;
		}

		[Obsolete("Provide additional parameters.")]
		public static IList<XmlCommand> GetListCommands()
		{
			IXPathNavigable commandsXPath = ObjectLayout.GetCommands(Common.GetAppsDir());
			// The path is relative to the document root, so it matches only a top-level Commands
			// element.
			XPathNavigator commandsElement = commandsXPath.CreateNavigator().SelectSingleNode("Commands");
			return GetListCommands(commandsElement);
		}

		[Obsolete("Provide additional parameters.")]
		public static XmlCommand GetCommandByName(string commandName)
		{
			return GetCommandByName(GetListCommands(), commandName);
		}

		private static string GetValue(XPathNavigator node, string name)
		{
			string value = String.Empty;

			// A missing child yields String.Empty rather than null. For an element that exists,
			// Value is the concatenation of all its descendant text.
			XPathNavigator vNode = node.SelectSingleNode(name);
			if (vNode != null) value = vNode.Value;

			return value;
		}

		private static IList<XmlCommand> GetListCommands(XPathNavigator commandsElement)
		{
			List<XmlCommand> list = new List<XmlCommand>();

			// Every child element becomes a command whatever its element name. Only the id
			// attribute and the named children are read.
			foreach (XPathNavigator childNav in commandsElement.SelectChildren(XPathNodeType.Element))
			{
				// GetAttribute returns an empty string when id is absent, so such a command gets
				// an empty name.
				string commandName = childNav.GetAttribute("id", string.Empty);

				string sCommandType = GetValue(childNav, "CommandType");
				// A missing or empty CommandType means Custom. Otherwise Enum.Parse must match a
				// member name exactly or a number, and it throws on anything else.
				XmlCommandType commandType = XmlCommandType.Custom;

				if (!string.IsNullOrEmpty(sCommandType))
					commandType = (XmlCommandType)Enum.Parse(typeof(XmlCommandType), sCommandType);

				string url = GetValue(childNav, "Url");
				string confirmationText = GetValue(childNav, "ConfirmationText");

				string width = GetValue(childNav, "Width");
				string height = GetValue(childNav, "Height");
				string left = GetValue(childNav, "Left");
				string top = GetValue(childNav, "Top");

				string sScroll = GetValue(childNav, "Scroll");
				// Each flag defaults to false when missing. bool.Parse accepts "true" or "false"
				// in any case and throws on other text such as "1".
				bool scroll = false;
				if (!string.IsNullOrEmpty(sScroll)) scroll = bool.Parse(sScroll);

				string sResize = GetValue(childNav, "Resize");
				bool resize = false;
				if (!string.IsNullOrEmpty(sResize)) resize = bool.Parse(sResize);

				string sDrag = GetValue(childNav, "Drag");
				bool drag = false;
				if (!string.IsNullOrEmpty(sDrag)) drag = bool.Parse(sDrag);


				string popupTitle = GetValue(childNav, "PopupTitle");
				string refreshMethod = GetValue(childNav, "RefreshMethod");
				string handler = GetValue(childNav, "Handler");
				string updatePanel = GetValue(childNav, "UpdatePanelIds");

				list.Add(new XmlCommand(commandName, commandType, url, confirmationText,
					width, height, left, top,
					scroll, resize, drag,
					popupTitle, refreshMethod, handler, updatePanel));
			}

			return list;
		}
		#endregion

	}
}
