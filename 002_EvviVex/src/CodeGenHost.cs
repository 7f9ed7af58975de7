using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Web.Hosting;
using System.Xml;

namespace Mediachase.CodeGen
{
	/// <summary>
	/// Lives in the ASP.NET application domain and renders a template page into a file. The page
	/// reads the object model with CallContext.GetData("ObjectModel") and the spec's parameters
	/// with CallContext.GetData("Params").
	/// </summary>
	public class CodeGenHost: MarshalByRefObject
	{
		public const string ObjectModelKey = "ObjectModel";
		public const string ParamsKey = "Params";

		public CodeGenHost()
		{
		}

		/// <summary>
		/// Loads the object model from the spec, renders the template (a virtual path under the
		/// program's folder) with it and writes the page's output to the file.
		/// </summary>
		public void Generate(string template, string specXml, string outputFile)
		{
			XmlNode node = null;
			IObjectModel model = ObjectModelFactory.LoadObjectModel(specXml, ref node);

			CallContext.SetData(ObjectModelKey, model.Create());
			CallContext.SetData(ParamsKey, model.Params);

			TemplateRequest request;
			using (StreamWriter writer = new StreamWriter(outputFile))
			{
				request = new TemplateRequest(template, writer);
				HttpRuntime.ProcessRequest(request);
				writer.Flush();
			}
			if (request.StatusCode != 200)
				throw new InvalidOperationException(string.Format("The template '{0}' failed with status {1}: {2}. The output file '{3}' holds the error page.", template, request.StatusCode, request.StatusDescription, outputFile));
		}

		/// <summary>
		/// Keeps the status that the page sends, so that a failed template is not taken for output.
		/// </summary>
		private class TemplateRequest: SimpleWorkerRequest
		{
			public int StatusCode = 200;
			public string StatusDescription = string.Empty;

			public TemplateRequest(string page, TextWriter output): base(page, null, output)
			{
			}

			public override void SendStatus(int statusCode, string statusDescription)
			{
				this.StatusCode = statusCode;
				this.StatusDescription = statusDescription;
				base.SendStatus(statusCode, statusDescription);
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
