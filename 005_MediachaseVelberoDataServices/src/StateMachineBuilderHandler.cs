using System;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Built in builder handler. 
	/// Work with <see cref="BusinessObjectBuilder"/> to catch create and update process.
	/// If service is present and designed, this handler set StateMachine id for catched object.
	/// </summary>
	public class StateMachineBuilderHandler : IBusinessObjectBuilderHandler
	{
		#region .ctor()
		/// <summary>
		/// Initializes a new instance of the <see cref="StateMachineBuilderHandler"/> class.
		/// </summary>
		public StateMachineBuilderHandler()
		{
		}
		#endregion

		#region IBusinessObjectBuilderHandler Members
		void IBusinessObjectBuilderHandler.Init()
		{
			// InitRequest is subscribed with an empty handler, so only InitBusinessObject has an
			// effect.
			BusinessObjectBuilder.InitRequest += new EventHandler<InitRequestEventArgs>(BusinessObjectBuilder_InitRequest);
			BusinessObjectBuilder.InitBusinessObject += new EventHandler<InitBusinessObjectEventArgs>(BusinessObjectBuilder_InitBusinessObject);
		}
		#endregion

		private void BusinessObjectBuilder_InitRequest(object sender, InitRequestEventArgs e)
		{

		}

		private void BusinessObjectBuilder_InitBusinessObject(object sender, InitBusinessObjectEventArgs e)
		{
			StateMachineService stateMachineService = e.BusinessObject.GetService<StateMachineService>();
			// No null check is made on the form block. If a request lacks it, the access on the
			// next line throws, unless stateMachineService is already null.
			StateMachineFormBlock sm_formBlock = e.Request.GetFormBlock<StateMachineFormBlock>();
			// Ids of zero or less mean no workflow was chosen, so the object keeps whatever
			// default the field has.
			if (stateMachineService == null || sm_formBlock.StateMachineId <= 0)
				return;

			// The object must have the "mc_StateMachineId" field, which the presence of
			// StateMachineService is expected to ensure.
			e.BusinessObject.Properties["mc_StateMachineId"].Value = sm_formBlock.StateMachineId;
		}
	}
}
