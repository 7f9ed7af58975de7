namespace Mediachase.Velbero.Data.Meta
{
    using System;

    /// <summary>
    /// Carries the business object that an event concerns. It is set once in the constructor and
    /// exposed read-only.
    /// </summary>
    public class BusinessObjectEventArgs : EventArgs
    {
        private BusinessObject _businessObject;

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <value>The object.</value>
        public BusinessObject Object { get { return _businessObject; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="BusinessObjectEventArgs"/> class.
        /// </summary>
        /// <param name="businessObject">The business object.</param>
        public BusinessObjectEventArgs(BusinessObject businessObject)
        {
            _businessObject = businessObject;
        }
    }
}
