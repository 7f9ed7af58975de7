using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using EvviVex;
using Mediachase.CodeGen;
using Mediachase.Velbero.ObjectModel;
using Xunit;

namespace Tests
{
	public class ProgramTests: IDisposable
	{
		private const string XmlObjectType = "Mediachase.Velbero.ObjectModel.XmlObject, Mediachase.Velbero.ObjectModel";

		private string _template;

		// Templates are pages in the program's folder; each test writes its own and removes it.
		private string WriteTemplate(string body)
		{
			// A fresh name for each call keeps the templates of different tests apart.
			string name = "T" + Guid.NewGuid().ToString("N") + ".aspx";
			_template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
			// The page imports the namespaces the template bodies use for StringDictionary and
			// CallContext.
			File.WriteAllText(_template,
				"<%@ Page Language=\"C#\" %><%@ Import Namespace=\"System.Collections.Specialized\" %><%@ Import Namespace=\"System.Runtime.Remoting.Messaging\" %>" + body);
			return name;
		}

		public void Dispose()
		{
			if (_template != null)
				File.Delete(_template);
		}

		private static string WriteSpec(string dir, string generatorAttributes, string template)
		{
			string spec = Path.Combine(dir, "spec.mcgen");
			File.WriteAllText(spec, "<McGen><Generator template=\"" + template + "\" " + generatorAttributes + ">" +
				"<ObjectModel type=\"" + XmlObjectType + "\" ><Params><add key=\"Name\" value=\"Widget\" /></Params></ObjectModel>" +
				"</Generator></McGen>");
			return spec;
		}

		private static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "evvivex-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void RendersTemplateWithModelIntoOutputNamedBySpec()
		{
			string dir = NewDir();
			// The template reads the spec's Params and the model from CallContext. For XmlObject
			// the model is the ObjectModel element itself, so its Name prints as "ObjectModel".
			string template = WriteTemplate("class <%= ((StringDictionary)CallContext.GetData(\"Params\"))[\"Name\"] %> : <%= ((System.Xml.XmlNode)CallContext.GetData(\"ObjectModel\")).Name %> {}");
			string spec = WriteSpec(dir, "extension=\".txt\" output=\"Named.autoext\"", template);

			// The spec's output name takes the place of -out, and ".autoext" becomes the spec's
			// extension ".txt"; the relative name ends up in the -out folder.
			Program.Main(new string[] { "-mcgen:" + spec, "-out:" + Path.Combine(dir, "ignored.cs") });

			Assert.Equal(new[] { Path.Combine(dir, "Named.txt") }, Directory.GetFiles(dir, "Named*"));
			Assert.False(File.Exists(Path.Combine(dir, "ignored.cs")));
			Assert.Equal("class Widget : ObjectModel {}", File.ReadAllText(Path.Combine(dir, "Named.txt")));

			// Without -out, the spec's output alone names the file.
			File.Delete(Path.Combine(dir, "Named.txt"));
			// Without -out, the spec gives the output as a full path.
			spec = WriteSpec(dir, "extension=\".txt\" output=\"" + Path.Combine(dir, "Named.autoext") + "\"", template);
			Program.Main(new string[] { "-mcgen:" + spec });
			Assert.Equal("class Widget : ObjectModel {}", File.ReadAllText(Path.Combine(dir, "Named.txt")));
		}

		[Fact]
		public void AutoExtTakesDefaultExtensionInAnyCase()
		{
			string dir = NewDir();
			string spec = WriteSpec(dir, "", WriteTemplate("x"));

			// ".AUTOEXT" is matched in any case, and without an extension attribute it becomes
			// ".cs".
			Program.Main(new string[] { "-mcgen:" + spec, "-out:" + Path.Combine(dir, "Gen.AUTOEXT") });

			Assert.Equal("x", File.ReadAllText(Path.Combine(dir, "Gen.cs")));
		}

		[Fact]
		public void FailingTemplateIsReported()
		{
			string dir = NewDir();
			string spec = WriteSpec(dir, "", WriteTemplate("<% throw new System.Exception(\"boom\"); %>"));

			// An exception thrown inside the template comes out of Main as
			// InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => Program.Main(new string[] { "-mcgen:" + spec, "-out:" + Path.Combine(dir, "Gen.cs") }));
		}

		[Theory]
		[InlineData(new object[] { new string[0] })]
		[InlineData(new object[] { new string[] { "-?" } })]
		[InlineData(new object[] { new string[] { "/help", "-mcgen:x.mcgen" } })]
		public void HelpPrintsUsage(string[] args)
		{
			// Console.Out is restored in finally so that later output is not captured. Help is
			// printed even when -mcgen is also given.
			TextWriter saved = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Program.Main(args);
			}
			finally
			{
				Console.SetOut(saved);
			}
			Assert.Contains("-mcgen:", output.ToString());
			Assert.Contains("-out:", output.ToString());
			Assert.Contains(".autoext", output.ToString());
		}

		[Fact]
		public void SpecWithoutObjectModelIsRejected()
		{
			XmlNode node = null;
			Assert.Throws<ArgumentException>(() => ObjectModelFactory.LoadObjectModel("<McGen><Generator template=\"a.aspx\" /></McGen>", ref node));
		}
	}

	public class CodeGenParamsTests
	{
		[Fact]
		public void QuotesAreTakenOffAndNameIsCaseInsensitive()
		{
			// Both '/' and '-' prefixes work, names ignore case, and double or single quotes are
			// removed.
			CodeGenParams p = CodeGenParams.Load(new string[] { "/OUT:\"a b.cs\"", "-mcgen:'spec.mcgen'" });
			Assert.Equal("a b.cs", p.OutputFile);
			Assert.Equal("spec.mcgen", p.McGenFile);
			Assert.False(p.ShowHelp);
		}

		[Fact]
		public void EmptyOrQuotesOnlyValueBecomesNull()
		{
			// An empty value and a value of quotes only both become null.
			CodeGenParams p = CodeGenParams.Load(new string[] { "-out:", "-mcgen:\"\"" });
			Assert.Null(p.OutputFile);
			Assert.Null(p.McGenFile);
		}

		[Fact]
		public void UnknownNamelessAndPlainArgumentsAreIgnoredAndLastRepeatWins()
		{
			// McGenFile that was never given stays an empty string, unlike an empty value, which
			// becomes null.
			CodeGenParams p = CodeGenParams.Load(new string[] { "-x:1", "-", "-:y", "plain", "-out:a.cs", "-out:b.cs" });
			Assert.Equal("b.cs", p.OutputFile);
			Assert.Equal(string.Empty, p.McGenFile);
			Assert.False(p.ShowHelp);
		}
	}

	public class XmlObjectTests
	{
		[Fact]
		public void ParamsAreAppliedInDocumentOrder()
		{
			XmlDocument doc = new XmlDocument();
			// add, clear and remove run in document order across every Params element: clear drops
			// a and b, and remove drops c, which leaves only d.
			doc.LoadXml("<ObjectModel>" +
				"<Params><add key=\"a\" value=\"1\" /><add key=\"b\" value=\"2\" /><clear /><add key=\"c\" value=\"3\" /></Params>" +
				"<Params><add key=\"d\" value=\"4\" /><remove key=\"c\" /></Params></ObjectModel>");
			IObjectModel model = new XmlObject();

			model.Init(doc.DocumentElement);

			Assert.Equal(1, model.Params.Count);
			Assert.Equal("4", model.Params["d"]);
			// Create hands back the ObjectModel element itself.
			Assert.Same(doc.DocumentElement, model.Create());
		}

		[Fact]
		public void RepeatedAddFails()
		{
			XmlDocument doc = new XmlDocument();
			// Keys are compared without case, so "A" repeats "a" and Init throws.
			doc.LoadXml("<ObjectModel><Params><add key=\"a\" value=\"1\" /><add key=\"A\" value=\"2\" /></Params></ObjectModel>");
			Assert.Throws<ArgumentException>(() => ((IObjectModel)new XmlObject()).Init(doc.DocumentElement));
		}
	}
}
