/*
 * Creates a VariableInstance for each variable in the IODD variable collection, except
 * process-data in/out unions, and subscribes to ValueChanged on each one and its direct
 * subelements. After all variables are added, it marks the variables named in menu conditions
 * across the three role menu sets and finds the variable that conditions process data. The change
 * handler sets three flags, and each flag is cleared when its property is read, so callers poll
 * them.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
	public class VariableInstanceList : List<VariableInstance>
	{
		#region private variables
		/// <summary>
		/// These flags latch until the matching property is read.
		/// </summary>
		private bool variableValueHasChanged;
		private bool pdConditionHasChanged;
		private bool menuConditionHasChanged;

		private VariableInstance pdConditionVariable;

		private IODDTools ioddTools;
		#endregion private variables

		#region properties
		/// <summary>
		/// Read-and-reset: the first read after a change returns true, and later reads return false
		/// until the next change.
		/// </summary>
		public bool VariableValueHasChanged
		{
			get
			{
				bool returnValue = variableValueHasChanged;
				variableValueHasChanged = false;
				return returnValue;
			}
		}

		public bool PDConditionHasChanged
		{
			get
			{
				bool returnValue = pdConditionHasChanged;
				pdConditionHasChanged = false;
				return returnValue;
			}
		}

		public bool MenuConditionHasChanged
		{
			get
			{
				bool returnValue = menuConditionHasChanged;
				menuConditionHasChanged = false;
				return returnValue;
			}
		}

		public VariableInstance PDConditionVariable
		{
			get { return pdConditionVariable; }
		}

		#endregion properties

		public VariableInstanceList(IODDTools ioddTools)
		{
			this.ioddTools = ioddTools;

			Clear();

			VariableCollectionT variableCollection = ioddTools.IODD.ProfileBody.DeviceFunction.VariableCollection;
			foreach (VariableT variable in variableCollection.Variable)
				if (!(variable.Item is ProcessDataInUnionT) && !(variable.Item is ProcessDataOutUnionT))
					Add(variable);

			// Runs after all variables are added, because condition lookups go through GetInstance
			// on this list.
			scanMenuSetForConditions(ioddTools.IODD.ProfileBody.DeviceFunction.UserInterface.ObserverRoleMenuSet);
			scanMenuSetForConditions(ioddTools.IODD.ProfileBody.DeviceFunction.UserInterface.MaintenanceRoleMenuSet);
			scanMenuSetForConditions(ioddTools.IODD.ProfileBody.DeviceFunction.UserInterface.SpecialistRoleMenuSet);

			pdConditionVariable = getPDCondition();
		}

		public void Add(VariableT variable)
		{
			VariableInstance variableInstance = new VariableInstance(variable, 0, ioddTools);
			base.Add(variableInstance);

			// Subelements are subscribed too, because a condition can name a subindex and the
			// handler compares the sender by identity.
			variableInstance.ValueChanged += new EventHandler(ioLinkVariable_ValueChanged);
			foreach (VariableInstance subVariable in variableInstance.Subelements)
				subVariable.ValueChanged += new EventHandler(ioLinkVariable_ValueChanged);
		}

		/// <summary>
		/// Determine if there is a condition on the PD
		/// </summary>
		private VariableInstance getPDCondition()
		{
			// Only the first ProcessData entry is examined: null if it has no condition, otherwise
			// its condition variable, with subindex 0 when none is specified. An empty collection
			// also gives null.
			List<ProcessDataT> processDatas = ioddTools.IODD.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
			foreach (ProcessDataT processData in processDatas)
			{
				if (processData.Condition == null)
					return null;

				byte subindex = processData.Condition.SubindexSpecified ? processData.Condition.Subindex : (byte)0;
				return GetInstance(processData.Condition.VariableId, subindex);
			}
			return null;
		}

		private void scanMenuSetForConditions(MenuSetT menuSet)
		{
			if (menuSet.IdentificationMenu != null)
				scanMenuForConditions(menuSet.IdentificationMenu);
			if (menuSet.ParameterMenu != null)
				scanMenuForConditions(menuSet.ParameterMenu);
			if (menuSet.ObservationMenu != null)
				scanMenuForConditions(menuSet.ObservationMenu);
			if (menuSet.DiagnosisMenu != null)
				scanMenuForConditions(menuSet.DiagnosisMenu);
		}

		/// <summary>
		/// A menu id missing from the menu collection is skipped.
		/// </summary>
		private void scanMenuForConditions(UIMenuRefSimpleT menuRef)
		{
			MenuT submenu;

			submenu = ioddTools.IODD.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.Find(m => m.Id == menuRef.MenuId);
			if (submenu == null)
				return;

			foreach (object menuItem in submenu.Items)
				scanMenuItemForCondition(menuItem);
		}

		/// <summary>
		/// Only UIMenuRefT items are inspected. Their condition variable is marked before the
		/// referenced submenu is searched recursively, and other item kinds are ignored.
		/// </summary>
		private void scanMenuItemForCondition(object item)
		{

			if (item is UIMenuRefT)
			{
				UIMenuRefT menuRef = (UIMenuRefT)item;
				if (menuRef.Condition != null)
				{
					ConditionT condition = menuRef.Condition;
					byte subindex = condition.SubindexSpecified ? condition.Subindex : (byte)0;
					VariableInstance variable = GetInstance(condition.VariableId, subindex);
					if (variable != null)
						variable.IsMenuCondition = true;
				}
				MenuT submenu = ioddTools.IODD.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.Find(m => m.Id == menuRef.MenuId);
				if (submenu == null)
					return;
				foreach (object subitem in submenu.Items)
					scanMenuItemForCondition(subitem);
			}
		}

		/// <summary>
		/// The sender is cast to VariableInstance, so only instances may raise this event.
		/// </summary>
		private void ioLinkVariable_ValueChanged(object sender, EventArgs e)
		{
			variableValueHasChanged = true;
			VariableInstance variable = (VariableInstance)sender;
			if (variable.IsMenuCondition)
				menuConditionHasChanged = true;

			if (variable == pdConditionVariable)
				pdConditionHasChanged = true;
		}

		/// <summary>
		/// Tries an exact top-level match first, then looks among the subelements of the subindex 0
		/// instance with that id. For example, a record "V" added at subindex 0 resolves subindex 3
		/// to its child with subindex 3; null if neither lookup finds it.
		/// </summary>
		internal VariableInstance GetInstance(string id, int subindex)
		{
			VariableInstance variable = Find(v => v.Id == id && v.Subindex == subindex);
			if (variable != null)
				return variable;

			variable = Find(v => v.Id == id && v.Subindex == 0);
			if (variable == null)
				return null;

			return variable.Subelements.Find(sv => sv.Subindex == subindex);
		}			
	}
}
