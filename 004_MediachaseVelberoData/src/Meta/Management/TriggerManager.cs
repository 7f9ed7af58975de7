using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta.Management;
using System.Reflection;
using Mediachase.Velbero.Data.Sql;
using System.Collections;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Provides methods to calls triggers on entity change.
	/// </summary>
	public static class TriggerManager
	{
		/// <summary>
		/// Name of the meta class attribute that stores the trigger array; GetTriggers and
		/// SetTriggers must use the same key or stored triggers are no longer found.
		/// </summary>
		private const string MetaClassAttrName = "Triggers";

		#region Static constructor
		private static Dictionary<string, TriggerMethodInfo> _conditionMethodDic;
		private static Dictionary<string, TriggerMethodInfo> _actionMethodDic;

		/// <summary>
		/// Scans every assembly already loaded, then listens for later loads, so trigger methods in
		/// assemblies loaded after this class is first touched are still found.
		/// </summary>
		static TriggerManager()
		{
			_conditionMethodDic = new Dictionary<string, TriggerMethodInfo>();
			_actionMethodDic = new Dictionary<string, TriggerMethodInfo>();

			// An assembly whose types fail to load throws here, which makes the type initializer
			// fail and leaves TriggerManager unusable.
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				LoadTriggerMethods(asm);

			AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);
		}

		private static void CurrentDomain_AssemblyLoad(Object sender, AssemblyLoadEventArgs args)
		{
			LoadTriggerMethods(args.LoadedAssembly);
		}
		#endregion

		#region Regitration methods
		/// <summary>
		/// Registers the specified meta object to execute triggers for it on the <see cref="TransactionScope.Commit"/>.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		public static void Register(MetaObject metaObject)
		{
			if (metaObject == null)
				throw new ArgumentNullException("metaObject");

			// A meta object is queued at most once per data context; equality is decided by
			// Object.Equals on the meta object.
			if (!IsRegistered(metaObject))
			{
				TriggerParameter tp = new TriggerParameter(metaObject);
				RegisterTriggerParameter(tp);
			}
		}

		public static bool IsRegistered(MetaObject metaObject)
		{
			foreach (TriggerParameter parameter in TriggerParameters)
			{
				if (Object.Equals(parameter.MetaObject, metaObject))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The pending list lives in the current DataContext attributes, so each context has its
		/// own queue; it is created on first access.
		/// </summary>
		private static List<TriggerParameter> TriggerParameters
		{
			get
			{
				List<TriggerParameter> parameters = DataContext.Current.Attributes.GetValue<List<TriggerParameter>>("McTriggerParameterList");
				if (parameters == null)
				{
					parameters = new List<TriggerParameter>();
					DataContext.Current.Attributes.Set("McTriggerParameterList", parameters);
				}

				return parameters;
			}
		}

		/// <summary>
		/// Keys are meta object strings currently being processed by CallTriggers; a key seen again
		/// before its triggers finish means a trigger caused itself to run.
		/// </summary>
		private static Hashtable ProcessedParameters
		{
			get
			{
				Hashtable hash = DataContext.Current.Attributes.GetValue<Hashtable>("McTriggerProcessedParameters");
				if (hash == null)
				{
					hash = new Hashtable();
					DataContext.Current.Attributes.Set("McTriggerProcessedParameters", hash);
				}

				return hash;
			}
		}

		private static void RegisterTriggerParameter(TriggerParameter param)
		{
			TriggerParameters.Add(param);
		}
		#endregion

		#region Methods for triggers & action configuration
		#region ConditionMethods
		/// <summary>
		/// Gets the condition methods.
		/// </summary>
		/// <value>The condition methods.</value>
		public static TriggerMethodInfo[] ConditionMethods
		{
			get
			{
				List<TriggerMethodInfo> triggers = new List<TriggerMethodInfo>(_conditionMethodDic.Values);
				return triggers.ToArray();
			}
		}
		#endregion

		#region ActionMethods
		/// <summary>
		/// Gets the action methods.
		/// </summary>
		/// <value>The action methods.</value>
		public static TriggerMethodInfo[] ActionMethods
		{
			get
			{
				List<TriggerMethodInfo> triggers = new List<TriggerMethodInfo>(_actionMethodDic.Values);
				return triggers.ToArray();
			}
		}
		#endregion
		#endregion

		#region Trigger execution
		/// <summary>
		/// Assigns the transaction scope.
		/// </summary>
		internal static void AssignTransactionScope(TransactionScope tran)
		{
			if (tran == null)
				throw new ArgumentNullException("tran");

			// The transaction id is passed as callback state and cast back to a Guid in
			// SaveCompleted, so the two must stay the same type.
			tran.AddCallback(new TransactionCallback(SaveCompleted), tran.SqlTransactionScope.TransactionId);
		}

		/// <summary>
		/// Triggers run only after a successful commit; on rollback the queued parameters stay in
		/// the list and run with the next successful commit.
		/// </summary>
		private static void SaveCompleted(bool isSuccessful, object state)
		{
			if (isSuccessful)
			{
				Object oldUser = DataContext.Current.CurrentUserId;
				try
				{
					// Set system as user, to prevent set fields like modified by
					DataContext.Current.CurrentUserId = DataContext.SystemUser;

					Guid transactionId = (Guid)state;
					TriggerManager.CallTriggers(transactionId);
				}
				finally
				{
					// Restored in finally so a failing trigger does not leave the context running
					// as the system user.
					DataContext.Current.CurrentUserId = oldUser;
				}
			}
		}

		/// <summary>
		/// Calls the triggers.
		/// </summary>
		/// <param name="transactionUid">The transaction UID.</param>
		public static void CallTriggers(Guid transactionUid)
		{
			// Need to store and restore context, because we call trigger for 2 saves. One for create and other for update.
			TriggerContext triggerContext = TriggerContext.Current;
			TriggerContext.Current = new TriggerContext(transactionUid);

			try
			{
				// Copies and clears the queue first, so objects saved by trigger actions queue
				// themselves again for their own commit callback instead of changing this loop.
				TriggerParameter[] tries = TriggerParameters.ToArray();
				TriggerParameters.Clear();

				foreach (TriggerParameter tryParam in tries)
				{
					string metaObjectKey = tryParam.MetaObject.ToString();
					// Re-entry for an object whose triggers are still running throws
					// RecursionException. The key is removed once its triggers end, also when one
					// throws.
					if (ProcessedParameters.ContainsKey(metaObjectKey))
						throw new RecursionException();

					ProcessedParameters.Add(metaObjectKey, null);

					TriggerContext.Current.Parameter = tryParam;
					try
					{
						Trigger[] triggers = GetTriggers(tryParam.MetaObject.GetMetaType());

						foreach (Trigger trigger in triggers)
						{
							TriggerContext.Current.Trigger = trigger;
							try
							{
								if (CheckCondition())
								{
									// Each action runs in its own transaction, so its commit fires
									// SaveCompleted again and triggers for objects it changed run
									// nested inside this call.
									using (TransactionScope tran = DataContext.Current.BeginTransaction())
									{
										ExecuteAction();
										tran.Commit();
									}
								}
							}
							finally
							{
								TriggerContext.Current.Trigger = null;
							}
						}
					}
					finally
					{
						TriggerContext.Current.Parameter = null;
						ProcessedParameters.Remove(metaObjectKey);
					}
				}
			}
			finally
			{
				TriggerContext.Current = triggerContext;
			}
		}

		/// <summary>
		/// A trigger fires when its Create, Update or Delete flag matches the object state; with no
		/// condition name it fires on state alone, an unknown condition name or a non-bool return
		/// means false.
		/// </summary>
		private static bool CheckCondition()
		{
			TriggerParameter param = TriggerContext.Current.Parameter;
			Trigger trigger = TriggerContext.Current.Trigger;

			// Check state of object
			if ((!(trigger.Create && param.State == MetaObjectState.Created))
				&& (!(trigger.Update && param.State == MetaObjectState.Modified))
				&& (!(trigger.Delete && param.MetaObject.ObjectState == MetaObjectState.Deleted)))
				return false;

			if (!String.IsNullOrEmpty(trigger.ConditionName))
			{
				TriggerMethodInfo info = GetConditionMethod(trigger.ConditionName);
				if (info == null)
					return false;

				Object returnObject = info.MethodInfo.Invoke(null, GetInParemeterAsObject(info, trigger.ConditionInParameters));
				if (returnObject is bool)
					return (bool)returnObject;
			}
			else
				return true;

			return false;
		}

		private static void ExecuteAction()
		{
			Trigger trigger = TriggerContext.Current.Trigger;
			if (String.IsNullOrEmpty(trigger.ActionName))
				return;

			TriggerMethodInfo info = GetActionMethod(trigger.ActionName);
			if (info == null)
				return;

			Object returnObject = info.MethodInfo.Invoke(null, GetInParemeterAsObject(info, trigger.ActionInParameters));
		}

		/// <summary>
		/// Converts the stored string arguments by position to the method's parameter types; more
		/// stored strings than method parameters throws IndexOutOfRangeException.
		/// </summary>
		private static object[] GetInParemeterAsObject(TriggerMethodInfo jobMethodInfo, List<string> inParameters)
		{
			Object[] objects = new Object[inParameters.Count];
			for (int i = 0; i < inParameters.Count; i++)
			{
				objects[i] = AssemblyUtil.GetValueFromString(jobMethodInfo.InParameters[i].ParameterType, inParameters[i]);
			}
			return objects;
		}
		#endregion

		#region Data Methods
		#region GetTrigger
		/// <summary>
		/// Gets the trigger.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public static Trigger GetTrigger(string metaClassName, string name)
		{
			if (metaClassName == null)
				throw new System.ArgumentNullException("metaClassName");

			if (name == null)
				throw new ArgumentNullException("name");

			MetaClass mc = DataContext.Current.GetMetaClass(metaClassName);

			return GetTrigger(mc, name);
		}

		/// <summary>
		/// Gets the trigger.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public static Trigger GetTrigger(MetaClass metaClass, string name)
		{
			if (metaClass == null)
				throw new System.ArgumentNullException("metaClass");

			if (name == null)
				throw new System.ArgumentNullException("name");

			foreach (Trigger _trigger in GetTriggers(metaClass))
			{
				if (_trigger.Name == name)
					return _trigger;
			}

			return null;
		}
		#endregion GetTrigger

		#region GetTriggers
		/// <summary>
		/// Gets the triggers.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <returns></returns>
		public static Trigger[] GetTriggers(string metaClassName)
		{
			if (metaClassName == null)
				throw new System.ArgumentNullException("metaClassName");

			MetaClass mc = DataContext.Current.GetMetaClass(metaClassName);

			return GetTriggers(mc);
		}

		/// <summary>
		/// Gets the triggers.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns></returns>
		public static Trigger[] GetTriggers(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new System.ArgumentNullException("metaClass");

			List<Trigger> result = new List<Trigger>();

			// Add from meta class
			result.AddRange(metaClass.Attributes.GetValue<Trigger[]>(MetaClassAttrName, new Trigger[0]));

			// Returns a new array each call, so changing it does not change the meta class until
			// SetTriggers is called.
			return result.ToArray();
		}
		#endregion GetTriggers

		#region SetTriggers
		/// <summary>
		/// Sets the triggers.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="triggers">The triggers.</param>
		public static void SetTriggers(string metaClassName, Trigger[] triggers)
		{
			if (metaClassName == null)
				throw new System.ArgumentNullException("metaClassName");

			MetaClass mc = DataContext.Current.GetMetaClass(metaClassName);

			SetTriggers(mc, triggers);
		}

		/// <summary>
		/// Sets the triggers.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="triggers">The triggers.</param>
		public static void SetTriggers(MetaClass metaClass, Trigger[] triggers)
		{
			if (metaClass == null)
				throw new System.ArgumentNullException("metaClass");
			if (triggers == null)
				throw new System.ArgumentNullException("triggers");

			// Storing triggers touches only a meta class attribute, so saving the edit scope makes
			// no schema change.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				metaClass.Attributes.Set(MetaClassAttrName, triggers);

				// Save changes, in this case no schema change
				scope.SaveChanges();
			}
		}
		#endregion SetTriggers

		#region AddTrigger
		/// <summary>
		/// Adds the trigger.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="newItem">The new item.</param>
		public static void AddTrigger(string metaClassName, Trigger newItem)
		{
			if (metaClassName == null)
				throw new System.ArgumentNullException("metaClassName");

			MetaClass mc = DataContext.Current.GetMetaClass(metaClassName);

			AddTrigger(mc, newItem);
		}

		/// <summary>
		/// Adds the trigger.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="newItem">The new item.</param>
		public static void AddTrigger(MetaClass metaClass, Trigger newItem)
		{
			if (metaClass == null)
				throw new System.ArgumentNullException("metaClass");
			if (newItem == null)
				throw new System.ArgumentNullException("newItem");

			// Reads, extends and writes back the whole array inside one edit scope; SetTriggers
			// opens its own nested scope.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Create temp list
				List<Trigger> tmpList = new List<Trigger>(GetTriggers(metaClass));
				tmpList.Add(newItem);
				SetTriggers(metaClass, tmpList.ToArray());

				// Save changes, in this case no schema change
				scope.SaveChanges();
			}

		}
		#endregion AddTrigger

		#region RemoveTrigger
		/// <summary>
		/// Removes the trigger.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="oldItem">The old item.</param>
		public static void RemoveTrigger(string metaClassName, Trigger oldItem)
		{
			if (metaClassName == null)
				throw new System.ArgumentNullException("metaClassName");

			MetaClass mc = DataContext.Current.GetMetaClass(metaClassName);

			RemoveTrigger(mc, oldItem);
		}

		/// <summary>
		/// Removes the trigger.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="oldItem">The old item.</param>
		public static void RemoveTrigger(MetaClass metaClass, Trigger oldItem)
		{
			if (metaClass == null)
				throw new System.ArgumentNullException("metaClass");
			if (oldItem == null)
				throw new System.ArgumentNullException("oldItem");

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Create temp list
				List<Trigger> tmpList = new List<Trigger>(GetTriggers(metaClass));
				// Removal uses Trigger equality; an item not found leaves the list unchanged and
				// is still written back.
				tmpList.Remove(oldItem);
				SetTriggers(metaClass, tmpList.ToArray());

				// Save changes, in this case no schema change
				scope.SaveChanges();
			}
		}
		#endregion RemoveTrigger

		#region RemoveTriggerAt
		/// <summary>
		/// Removes the trigger at.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="index">The index.</param>
		public static void RemoveTriggerAt(string metaClassName, int index)
		{
			if (metaClassName == null)
				throw new System.ArgumentNullException("metaClassName");

			MetaClass mc = DataContext.Current.GetMetaClass(metaClassName);

			RemoveTriggerAt(mc, index);
		}

		/// <summary>
		/// Removes the trigger at.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="index">The index.</param>
		public static void RemoveTriggerAt(MetaClass metaClass, int index)
		{
			if (metaClass == null)
				throw new System.ArgumentNullException("metaClass");

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Create temp list
				List<Trigger> tmpList = new List<Trigger>(GetTriggers(metaClass));
				// An index out of range throws ArgumentOutOfRangeException before anything is
				// written.
				tmpList.RemoveAt(index);
				SetTriggers(metaClass, tmpList.ToArray());

				// Save changes, in this case no schema change
				scope.SaveChanges();
			}
		}
		#endregion RemoveTriggerAt
		#endregion

		#region HelperMethods
		public static TriggerMethodInfo GetActionMethod(String methodName)
		{
			if (_actionMethodDic.ContainsKey(methodName))
				return _actionMethodDic[methodName];
			else
				return null;
		}

		public static TriggerMethodInfo GetConditionMethod(String methodName)
		{
			if (_conditionMethodDic.ContainsKey(methodName))
				return _conditionMethodDic[methodName];
			else
				return null;
		}

		public static void LoadTriggerMethods(String assemblyString)
		{
			if (assemblyString == null)
				throw new ArgumentNullException("assemblyString");

			LoadTriggerMethods(Assembly.Load(assemblyString));
		}

		public static void LoadTriggerMethods(Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException("assembly");

			String asmFullName = assembly.GetName().Name;

			// Skips framework assemblies by name prefix to save reflection work on every load.
			if (asmFullName.StartsWith("System") || asmFullName.StartsWith("Microsoft") || asmFullName == "mscorlib")
				return;


			try
			{
				Type[] types = assembly.GetTypes();

				foreach (Type type in types)
				{
					MethodInfo[] mInfoArray = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod);
					foreach (MethodInfo mInfo in mInfoArray)
					{
						Object[] attrs = mInfo.GetCustomAttributes(typeof(TriggerActionAttribute), false);
						if (attrs.Length > 0)
						{
							TriggerActionAttribute attr = (TriggerActionAttribute)attrs[0];
							TriggerMethodInfo tmInfo = new TriggerMethodInfo(mInfo, TriggerMethodType.Action, attr.Name, attr.Description);

							// The first method found under a name wins; later methods with the
							// same attribute name are silently ignored, so order of assembly
							// loading decides.
							if (!_actionMethodDic.ContainsKey(tmInfo.Name))
								_actionMethodDic.Add(tmInfo.Name, tmInfo);
						}
						else
						{
							attrs = mInfo.GetCustomAttributes(typeof(TriggerConditionAttribute), false);
							if (attrs.Length > 0)
							{
								TriggerConditionAttribute attr = (TriggerConditionAttribute)attrs[0];
								TriggerMethodInfo tmInfo = new TriggerMethodInfo(mInfo, TriggerMethodType.Condition, attr.Name, attr.Description);

								if (!_conditionMethodDic.ContainsKey(tmInfo.Name))
									_conditionMethodDic.Add(tmInfo.Name, tmInfo);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Wraps every failure, including ReflectionTypeLoadException from GetTypes, with
				// the assembly name.
				throw new Exception("Unable to load one or more of the requested types from '" + assembly.ToString() + "'", ex);
			}
		}
		#endregion
	}
}
