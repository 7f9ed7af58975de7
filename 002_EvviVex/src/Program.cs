/*
 * Runs one generation, unless help was asked for or no arguments were given. ObjectModelFactory is
 * handed the spec XML and sets mcGenNode. The parent of that node supplies the template, an
 * optional extension and an optional output name. From these the output path is worked out before
 * a CodeGenHost, hosted in the base directory, renders the template to it.
 */
using System;
using Mediachase.CodeGen;
using System.Xml;
using System.IO;
using System.Web;
using System.Runtime.Remoting.Messaging;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.UI;

namespace EvviVex
{
	public class Program
	{
		public static void Main(string[] args)
		{
			CodeGenParams codeGenParams = CodeGenParams.Load(args);

			if (codeGenParams.ShowHelp)
			{
				ShowHelp();
				return;
			}


			XmlDocument doc = new XmlDocument(); doc.Load(codeGenParams.McGenFile);

			XmlNode mcGenNode = null;
			ObjectModelFactory.LoadObjectModel(doc.InnerXml, ref mcGenNode);

			// Calculate extension for the Output File
			XmlNode generateNode = mcGenNode.ParentNode;

			string extension = ".cs"; // default extension
			if (generateNode.Attributes["extension"] != null)
			{
				// overload the extension if the Generator node has an extension setting
				extension = generateNode.Attributes["extension"].Value;
			}
			// The template attribute is required: when it is missing the indexer returns null and
			// reading Value throws.
			string template = generateNode.Attributes["template"].Value;

			// An output attribute keeps only the directory of -out. So -out:C:\gen\x.cs with
			// output="Foo.autoext" and extension=".vb" gives C:\gen\Foo.autoext, which then
			// becomes C:\gen\Foo.vb.
			if (generateNode.Attributes["output"] != null)
				codeGenParams.OutputFile = Path.Combine(string.IsNullOrEmpty(codeGenParams.OutputFile) ? string.Empty : (Path.GetDirectoryName(codeGenParams.OutputFile) ?? string.Empty),generateNode.Attributes["output"].Value);
			// if output file was set to auto ext name, then replace it with the calculated extension
			if (string.Compare(Path.GetExtension(codeGenParams.OutputFile),".autoext", true) == 0)
			{
				codeGenParams.OutputFile = Path.ChangeExtension(codeGenParams.OutputFile, extension);
			}
			
			// general codegen
			CodeGenHost host = ApplicationHost.CreateApplicationHost(typeof(CodeGenHost),"/",AppDomain.CurrentDomain.BaseDirectory) as CodeGenHost;
			host.Generate(template,doc.InnerXml,codeGenParams.OutputFile);
		}

		private static void ShowHelp()
		{
			Console.WriteLine("EvviVex renders a code template with the object model that a spec file names.");
			Console.WriteLine();
			Console.WriteLine("Usage: EvviVex -mcgen:<spec file> -out:<output file>");
			Console.WriteLine();
			Console.WriteLine("  -mcgen:<file>  the spec file (XML) that names the template and the object model");
			Console.WriteLine("  -out:<file>    the file to write; an output attribute in the spec replaces its name,");
			Console.WriteLine("                 and an .autoext extension becomes the spec's extension (.cs by default)");
			Console.WriteLine("  -?, -help      prints this help");
			Console.WriteLine();
			Console.WriteLine("Switches start with - or /; a value may be quoted with ' or \".");
		}
	}
}
