using Mediachase.Velbero.Data.Meta.Management.SqlSerialization;

namespace Mediachase.Velbero.Data.Meta.Schema
{
    /// <summary>
    /// Pairs a schema element with the container and parent keys it belongs to. Generation uses
    /// these while processing the model.
    /// </summary>
    internal class MetaModelGeneratorElement
    {
        #region Container
        private SchemaContainer _container;
        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        /// <value>The container.</value>
        public SchemaContainer Container
        {
            get { return _container; }
            set { _container = value; }
        }
        #endregion

        #region ParentKeys
        private string[] _parentKeys;
        /// <summary>
        /// Gets or sets the parent keys.
        /// </summary>
        /// <value>The parent keys.</value>
        public string[] ParentKeys
        {
            get { return _parentKeys; }
            set { _parentKeys = value; }
        }
        #endregion

        #region Element
        private MetaModelElement _element;
        /// <summary>
        /// Gets or sets the element.
        /// </summary>
        /// <value>The element.</value>
        public MetaModelElement Element
        {
            get { return _element; }
            set { _element = value; }
        }
        #endregion

        #region IsDeferred
        /// <summary>
        /// Starts as true, so an element is treated as deferred unless this is cleared.
        /// </summary>
        private bool _isDeferred = true;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is deferred.
        /// </summary>
        /// <value><c>true</c> if this instance is deferred; otherwise, <c>false</c>.</value>
        public bool IsDeferred
        {
            get { return _isDeferred; }
            set { _isDeferred = value; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaModelGeneratorElement"/> class.
        /// </summary>
        public MetaModelGeneratorElement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaModelGeneratorElement"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="parentKeys">The parent keys.</param>
        /// <param name="element">The element.</param>
        public MetaModelGeneratorElement(SchemaContainer container, string[] parentKeys, MetaModelElement element)
        {
            Container = container;
            ParentKeys = parentKeys;
            Element = element;
        }
    }
}
