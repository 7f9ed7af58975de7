using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Asks handlers for the business object request stored under a template name; a handler that
	/// knows the template sets <see cref="Request"/>.
	/// </summary>
	public class LoadRequestFromTemplateEventArgs : EventArgs
	{
		private string _templateName;
		private BusinessObjectRequest _request;

		/// <summary>
		/// Initializes a new instance of the <see cref="LoadRequestFromTemplateEventArgs"/> class.
		/// </summary>
		/// <param name="templateName">Name of the template.</param>
		public LoadRequestFromTemplateEventArgs(string templateName)
		{
			_templateName = templateName;
		}

		/// <summary>
		/// Gets the name of the template.
		/// </summary>
		/// <value>The name of the template.</value>
		public string TemplateName
		{
			get { return _templateName; }
		}

		/// <summary>
		/// Gets or sets the request loaded from the template; null until a handler sets it.
		/// </summary>
		/// <value>The request.</value>
		public BusinessObjectRequest Request
		{
			get { return _request; }
			set { _request = value; }
		}
	}
}
