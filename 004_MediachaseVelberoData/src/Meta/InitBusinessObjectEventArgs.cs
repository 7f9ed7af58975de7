/*
 * Event arguments that pair a BusinessObjectRequest with a BusinessObject. The constructor sets
 * both, and both stay writable through properties, so a handler can replace either one.
 */
using System;


namespace Mediachase.Velbero.Data.Meta
{
	public class InitBusinessObjectEventArgs : EventArgs
	{
		private BusinessObjectRequest _request;
		private BusinessObject _businessObject;

		public InitBusinessObjectEventArgs(BusinessObjectRequest request, BusinessObject businessObject)
		{
			_request = request;
			_businessObject = businessObject;
		}

		public BusinessObjectRequest Request
		{
			get { return _request; }
			set { _request = value; }
		}

		public BusinessObject BusinessObject
		{
			get { return _businessObject; }
			set { _businessObject = value; }
		}
	}
}
