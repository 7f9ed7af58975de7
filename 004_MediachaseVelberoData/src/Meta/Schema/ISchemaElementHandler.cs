using System;
using System.Xml;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// This is the base interface for implementing handler of schema elements.
	/// </summary>
	public interface ISchemaElementHandler
	{
		/// <summary>
		/// Executes a synchronization command.
		/// </summary>
		/// <param name="cmd">The command object.</param>
		void ExecuteCommand(SyncCommand cmd); // executes synchronization command

		/// <summary>
		/// Gets the order ID of the specified <see cref="SyncCommand"/> object.
		/// </summary>
		/// <param name="cmd">The sync command object.</param>
		/// <returns>The order ID of the specified sync command.</returns>
		int GetSyncCommandOrderId(SyncCommand cmd);

		/// <summary>
		/// Gets the available elements.
		/// </summary>
		/// <param name="parentKeys">The parent keys.</param>
		/// <param name="containerName">Name of the container.</param>
		/// <param name="outputLevel">The output level.</param>
		/// <returns>The list of available schema elements that regard to the specified parent keys and output level.</returns>
		MetaModelElement[] GetAvailableElements(string[] parentKeys, string containerName, MetaModelElementOutputLevel outputLevel);

		/// <summary>
		/// Writes a schema element to XML document.
		/// </summary>
		/// <param name="writer">Instance of <c>XmlWriter</c> that is used to export schema.</param>
		/// <param name="parentKeys">Array of keys of parent elements in the whole schema tree.</param>
		/// <param name="containerName">Name of container element.</param>
		void BeforeWriteElements(XmlWriter writer, string[] parentKeys, string containerName);

		/// <summary>
		/// Writes the start element.
		/// </summary>
		/// <param name="writer">The writer object.</param>
		/// <param name="element">The element.</param>
		void WriteStartElement(XmlWriter writer, MetaModelElement element);

		/// <summary>
		/// Writes the end element.
		/// </summary>
		/// <param name="writer">The writer object.</param>
		/// <param name="element">The element.</param>
		void WriteEndElement(XmlWriter writer, MetaModelElement element);

		/// <summary>
		/// Writes the start deferred element.
		/// </summary>
		/// <param name="writer">The writer object.</param>
		/// <param name="element">The element.</param>
		void WriteStartDeferredElement(XmlWriter writer, MetaModelElement element);

		/// <summary>
		/// Writes the end deferred element.
		/// </summary>
		/// <param name="writer">The writer object.</param>
		/// <param name="element">The element.</param>
		void WriteEndDeferredElement(XmlWriter writer, MetaModelElement element);

		/// <summary>
		/// Writes a schema element to XML document.
		/// </summary>
		/// <param name="writer">Instance of <c>XmlWriter</c> that is used to export schema.</param>
		/// <param name="parentKeys">Array of keys of parent elements in the whole schema tree.</param>
		/// <param name="containerName">Name of container element.</param>
		void AfterWriteElements(XmlWriter writer, string[] parentKeys, string containerName);
	}
}
