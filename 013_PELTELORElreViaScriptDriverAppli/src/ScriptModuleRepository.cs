/*
 * Exposes the primary project's modules and module instances to scripts as wrapped script objects,
 * and lets scripts create top-level, submodule and reference instances. The module-listing
 * properties call ScanIfNecessary first. That method runs the read-module-declarations command
 * only when the project has no top-level module instance objects and the module repository is
 * empty. The add methods check the slot type and primary project, then resolve the slot's module
 * instance object, its stub and the matching slot object. They then delegate to the module helpers
 * and wrap the returned guid, returning null for an empty guid.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
	public class ScriptModuleRepository : IScriptModuleRepository
	{
		public IList<ScriptEngine.IExtendedObject<IScriptObject>> toplevel_instances
		{
			// Keeps only instances whose ToplevelInfo is set; unlike the module properties, this
			// does not trigger a scan first.
			get { return SDH.GetAllModuleInstanceScriptObjects(new SDH.Predicate<IModuleInstance>(delegate(IModuleInstance mi) { return mi.ToplevelInfo != null; })); }
		}
		
		public IList<ScriptEngine.IExtendedObject<IScriptObject>> all_instances
		{
			// The predicate accepts every instance, so the result holds all module instance script
			// objects.
			get { return SDH.GetAllModuleInstanceScriptObjects(new SDH.Predicate<IModuleInstance>(delegate(IModuleInstance mi) { return true; })); }
		}
	
		public IList<ScriptEngine.IExtendedObject<IScriptModule>> toplevel_modules
		{
			get {
				// Scanning first lets a project whose repository is still empty have its
				// declarations read before the list is built.
				ScanIfNecessary();
				// Each IModule in ToplevelModules is wrapped by ScriptModule.CreateScriptModule,
				// and the results are collected into a list created by SDH.
				return SDH.CreatePythonListOfTpye<ScriptEngine.IExtendedObject<IScriptModule>>(Fun.Map(new Fun1<IModule, ScriptEngine.IExtendedObject<IScriptModule>>(delegate (IModule md) {return ScriptModule.CreateScriptModule(md);}), SDH.CH.ModuleHelpers.GetModuleRepository().ToplevelModules));
			}
		}
	
		public void ScanIfNecessary()
		{
			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			// Both sides must be empty: if the repository already holds even one module, no scan
			// runs, even with zero top-level instances.
			if (Fun.IsEmpty(SDH.GetAllObjectsOfType<IModuleInstanceObject>(handle, new SDH.Predicate<IModuleInstanceObject>(delegate(IModuleInstanceObject mi) { return ((IModuleInstance)mi).ToplevelInfo != null; }))) && 
				Fun.IsEmpty(SDH.CH.ModuleHelpers.GetModuleRepository().AllModules))
			{
				ICommandManager cm = SystemInstances.Engine.CommandManager;
				ICommandManager2 cm2 = cm as ICommandManager2;
				// The cast yields null when the command is missing or not a standard command, and
				// then nothing is executed.
				Core.Commands.IStandardCommand cmd = cm.GetCommand(SDH.GUID_READ_MODULE_DECLS) as Core.Commands.IStandardCommand;
				if (null != cmd)  // spec of CB scan modules
				{
					if (null != cm2)
					{
						// use given command manager: execute command with existing user data
						cm2.ExecuteStandardCommand(SDH.GUID_READ_MODULE_DECLS, false); // synchronous and not forced
						// The synchronous execution has finished here, so the batch fallback below
						// is skipped.
						return;
					}
					else
					{
						// Used only when the command manager lacks ICommandManager2; null
						// arguments mean the batch run is skipped.
						string[] args = cmd.CreateBatchArguments();
						if (null != args)
							cmd.ExecuteBatch(args);
					}
				}
			}
		}
		public IList<ScriptEngine.IExtendedObject<IScriptModule>> all_modules
		{
			get {
				ScanIfNecessary();
				return SDH.CreatePythonListOfTpye<ScriptEngine.IExtendedObject<IScriptModule>>(Fun.Map(new Fun1<IModule, ScriptEngine.IExtendedObject<IScriptModule>>(delegate (IModule md) {return ScriptModule.CreateScriptModule(md);}), SDH.CH.ModuleHelpers.GetModuleRepository().AllModules));
			}
		}
	
		public ScriptEngine.IExtendedObject<IScriptModule> find_module(string stQualifiedName)
		{
			return ScriptModule.CreateScriptModule(SDH.CH.ModuleHelpers.GetModuleRepository().Find(stQualifiedName));
		}
		
		public ScriptEngine.IExtendedObject<IScriptObject> add_toplevel_instance(string stInstanceName, ScriptEngine.IExtendedObject<IScriptModule> scriptMd)
		{
			// Needs both helpers implementing IModuleHelpers2 and an open primary project;
			// otherwise the MemberAccessException below is thrown.
			if (SDH.CH.ModuleHelpers is Composer.IModuleHelpers2 && SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				// A module without top-level info cannot be instantiated at top level.
				if (scriptMd.BaseObject.toplevel_info == null)
				    throw new Exception(string.Format(ScriptStrings.Exception_WrongToplevelType, scriptMd.BaseObject.name));
				
				Guid guid = (SDH.CH.ModuleHelpers as Composer.IModuleHelpers2).AddToplevelModule(stInstanceName, (scriptMd.BaseObject as ScriptModule).Module);
				// An empty guid means no instance was created, and the caller gets null instead of
				// an exception.
				if (guid != Guid.Empty)
				    return SDH.CreateScriptObject(guid, null);
				else
				    return null;
			}
				
			throw new System.MemberAccessException();
		}
	
		public IList<ScriptEngine.IExtendedObject<IScriptModule>> get_compatible_modules(IScriptModuleSlot slot)
		{
			// Starts from an empty list and adds only the modules that pass the interface test
			// below.
			IList<ScriptEngine.IExtendedObject<IScriptModule>> res = SDH.CreatePythonListOfTpye<ScriptEngine.IExtendedObject<IScriptModule>>(null);
			Composer.IModuleSlotDecl slot_decl = (slot as ScriptModuleSlot).ComposerSlotDecl;
			// Resolves the slot's declared type by the project handle and object guid of its
			// position plus its name.
			Composer.IDecl decl = ((Composer.ICompileInfo)SDH.CH.CompileHelpers.GetCompileInfo()).FindDeclaration(slot_decl.Type.Pos.ProjectHandle, slot_decl.Type.Pos.ObjectGuid, slot_decl.Type.Name);
			if (decl != null)
			{
				foreach (IModule m in SDH.CH.ModuleHelpers.GetModuleRepository().AllModules)
				{
					// A module is compatible when its FB declaration implements the slot's type.
					// An unresolved slot type throws instead of returning an empty list.
					if (((Composer.ICompileInfo)SDH.CH.CompileHelpers.GetCompileInfo()).ImplementsInterface(m.FBDeclaration, decl))
					{
						res.Add(ScriptModule.CreateScriptModule(m));
					}
				}
			}
			else
				throw new System.NullReferenceException();
				
			return res;
		}
	
		public ScriptEngine.IExtendedObject<IScriptObject> add_submodule_instance(string stInstanceName, ScriptEngine.IExtendedObject<IScriptModule> scriptMd, IScriptModuleSlotInstance scriptSlot, int index)
		{
			// Only submodule slots accept new submodule instances; reference slots go through
			// add_reference_instance.
			if (scriptSlot.is_submodule_slot == false)
				throw new Exception(string.Format(ScriptStrings.Exception_SlotHasWrongType, ScriptStrings.Slot_Type_Submodule, scriptSlot.id));
			
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				throw new Exception(ScriptStrings.Exception_NoProject);
			
			Composer.IModuleInstanceObject mio = (scriptSlot as ScriptModuleSlotInstance).ModuleInstanceObject;
			if (mio == null)
					throw new Exception(string.Format(ScriptStrings.Exception_SlotHasNoMio, scriptSlot.id));
				
			IMetaObjectStub stub = SDH.GetStub(mio.MetaObject.ProjectHandle, mio.InstanceGuid);
			
			// Slot ids are compared case-insensitively and the first match wins. A match that is
			// not ISlotInstance2 also gives null and throws.
			Composer.ISlotInstance2 si = Fun.Find<Composer.ISlotInstance>(delegate(Composer.ISlotInstance s) {return String.Compare(s.SlotId, scriptSlot.id, StringComparison.InvariantCultureIgnoreCase) == 0;}, mio.Slots) as Composer.ISlotInstance2;
			if (si == null)
				throw new System.NullReferenceException();
				
			// The slot object is read from the same project as the owning module instance, using
			// the slot instance's guid.
			Composer.IModuleSlotObject mso = SDH.GetObjToRead<Composer.IModuleSlotObject>(mio.MetaObject.ProjectHandle, si.InstanceGuid);
			if (mso == null)
				throw new System.NullReferenceException();
				
			// The index is passed through unchanged, so position handling rests with
			// AddSubModuleAtIndex.
			Guid guid = SDH.CH.ModuleHelpers.AddSubModuleAtIndex(stInstanceName, (scriptMd.BaseObject as ScriptModule).Module, index, mso, stub);
			if (guid != Guid.Empty)
			    return SDH.CreateScriptObject(guid, null);
			else
			    return null;
		}
		
		public ScriptEngine.IExtendedObject<IScriptObject> add_reference_instance(ScriptEngine.IExtendedObject<IScriptObject> scriptObj, IScriptModuleSlotInstance scriptSlot, int index)
		{
			if (scriptSlot.is_reference_slot == false)
				throw new Exception(string.Format(ScriptStrings.Exception_SlotHasWrongType, ScriptStrings.Slot_Type_Reference, scriptSlot.id));
			
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				throw new Exception(ScriptStrings.Exception_NoProject);
			
			Composer.IModuleInstanceObject mio = (scriptSlot as ScriptModuleSlotInstance).ModuleInstanceObject;
			if (mio == null)
					throw new Exception(string.Format(ScriptStrings.Exception_SlotHasNoMio, scriptSlot.id));
				
			IMetaObjectStub stub = SDH.GetStub(mio.MetaObject.ProjectHandle, mio.InstanceGuid);
			
			
			// The referenced instance must resolve from the script object's base object before the
			// slot is searched.
			Composer.IModuleInstanceObject refInst = SDH.GetObjToRead<Composer.IModuleInstanceObject>(scriptObj.BaseObject);
			if (refInst == null)
				throw new System.NullReferenceException();
			
			Composer.ISlotInstance2 si = Fun.Find<Composer.ISlotInstance>(delegate(Composer.ISlotInstance s) {return String.Compare(s.SlotId, scriptSlot.id, StringComparison.InvariantCultureIgnoreCase) == 0;}, mio.Slots) as Composer.ISlotInstance2;
			if (si == null)
				throw new System.NullReferenceException();
				
			Composer.IModuleSlotObject mso = SDH.GetObjToRead<Composer.IModuleSlotObject>(mio.MetaObject.ProjectHandle, si.InstanceGuid);
			if (mso == null)
				throw new System.NullReferenceException();
			
			// Links the existing instance into the slot at the index rather than creating a new
			// module instance.
			Guid guid = SDH.CH.ModuleHelpers.AddReferenceToModule(refInst, index, mso, stub);
			if (guid != Guid.Empty)
			    return SDH.CreateScriptObject(guid, null);
			else
			    return null;
		}

		#region Singelton
		/// <summary>
		/// Created once when the class is initialised and shared by all internal callers.
		/// </summary>
		internal static readonly ScriptModuleRepository SINGLETON = new ScriptModuleRepository();
		#endregion
	}
}
