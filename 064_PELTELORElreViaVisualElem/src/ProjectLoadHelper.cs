/*
 * Finds library projects, referenced by the primary project's library managers, whose project info
 * marks them as providing visualization structures or elements, and finishes loading them.
 * AllProjectHandlesToLoad gathers one handle per library name, HaveToLoadProject checks the
 * project info flags, and FinishLoadNeededVisuProjects loads the projects that qualify.
 * HaveToLoadProjects reports whether any qualifying project has not finished loading yet.
 * VisualMessage is a message bound to the primary project's handle, or to -1 when none exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace PELTELOR.ElreVia.VisualElem
{
    internal class ProjectLoadHelper
	{
		public void FinishLoadNeededVisuProjects()
		{
			//need to find projects within primary lib list that actually contain visu stuff
			int[] iProjArr = AllProjectHandlesToLoad;
			// Every candidate is checked first, and FinishLoadProject is only called in the second
			// loop, after all checks are done.
			ArrayList hndlsToLoad = new ArrayList(); //to store handle which really have to be loaded

			foreach (int i in iProjArr)
			{
				if (HaveToLoadProject(i))
					hndlsToLoad.Add(i);
			}
			foreach ( int i in hndlsToLoad )
			{
				SystemInstances.ObjectMgr.FinishLoadProject( i );
			}
		}

		/// <summary>
		/// Returns true only when a ProjectInfoObject exists and either flag holds a boxed bool
		/// true. A false value or a value of another type is ignored, and the second flag is still
		/// checked.
		/// </summary>
		private static bool HaveToLoadProject( int iProjHandle )
		{
			//take current PELTELOR-lib projects needs to be checked/loaded but only if visu-specific
			if ( SystemInstances.ObjectMgr.ExistsObject( iProjHandle, Guids.ProjectInfoObject ) )
			{
				IMetaObject iMoProjInfo = SystemInstances.ObjectMgr.GetObjectToRead( iProjHandle, Guids.ProjectInfoObject );
				Debug.Assert( iMoProjInfo != null );

				IProjectInfoObject projInfo = ( IProjectInfoObject )iMoProjInfo.Object;
				Debug.Assert( projInfo != null );
				
				if ( projInfo.ContainsValue( Common.VisuLibProperties.ProvidesVisuStructures ) )
				{
					object val = projInfo.GetValue( Common.VisuLibProperties.ProvidesVisuStructures );
					if ( val.GetType() == typeof( bool ) && ( bool )val == true )
						return true;
                }


                // some library coders forgot to add the ProvidesVisuStructures attribute to their drawing elements
                // so we need to check for Elements too
                if (projInfo.ContainsValue(Common.VisuLibProperties.ProvidesElements))
                {
                    object val = projInfo.GetValue(Common.VisuLibProperties.ProvidesElements);
                    if (val.GetType() == typeof(bool) && (bool)val == true)
                    {
                        return true;
                    }
                }
			}
			return false;
		}

        public bool HaveToLoadProjects
        {
            get
            {
                int iStaMsg = 0;
                int[] iProjArr = AllProjectHandlesToLoad;
                foreach (int i in iProjArr)
                {
                    // The left operand is evaluated first, so HaveToLoadProject runs only for
                    // projects whose load is not finished. The status value from
                    // IsLoadProjectFinished is not used.
                    if ((!SystemInstances.ObjectMgr.IsLoadProjectFinished(i, out iStaMsg)) && HaveToLoadProject(i))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns an empty array when there is no primary project. Only referenced libraries whose
        /// name matches a project ID and whose project has the ProvidesLanguageModel attribute are
        /// kept. The order follows the Hashtable, not the reference order.
        /// </summary>
        private static int[] AllProjectHandlesToLoad
        {
            get
            {
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                Hashtable libIDs = new Hashtable(); //to store lib-Ids
                if (project != null)
                {
                    /*now to find such libraries you need to start searching for all libmanager
                    * - take every libman-object then
                    * - take the list of referenced libs
                    * - given his PELTELOR-lib-id and open such project */
                    Guid[] objGuids = SystemInstances.ObjectMgr.GetAllObjects(project.Handle);
                    foreach (Guid objGuid in objGuids)
                    {
                        IMetaObjectStub ms = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, objGuid);
                        Debug.Assert(ms != null);

                        if (typeof(ILibManObject).IsAssignableFrom(ms.ObjectType))
                        {
                            IMetaObject iMoLib = SystemInstances.ObjectMgr.GetObjectToRead(ms.ProjectHandle, ms.ObjectGuid);
                            Debug.Assert(iMoLib != null);

                            ILibManObject libObj = (ILibManObject)iMoLib.Object;
                            Debug.Assert(libObj != null);
                            ILibManItem[] libItemArr = libObj.GetAllLibraries(true);


                            foreach (ILibManItem libItem in libItemArr)
                            {
                                //Only one per Library ID
                                if (!libIDs.ContainsKey(libItem.Name.ToUpperInvariant()))
                                {
                                    IProject proj = GetProjectById(libItem.Name);
                                    if (proj != null && proj.HasAttribute(Core.ProjectAttributes.ProvidesLanguageModel))
                                        libIDs.Add(libItem.Name.ToUpperInvariant(), proj.Handle);
                                }
                            }
                        }
                    }
                }

                int[] retArray = new int[libIDs.Values.Count];
                libIDs.Values.CopyTo(retArray, 0);
                return retArray;
            }
		}

		/// <summary>
		/// Compares ordinally and ignores case against each project's Id. It returns the first
		/// match, or null when no project matches.
		/// </summary>
		private static IProject GetProjectById( string stId )
		{
			IProject[] projects = SystemInstances.Engine.Projects.Projects;
			Debug.Assert( projects != null );
			foreach ( IProject prj in projects )
			{
				if ( String.Compare( stId, prj.Id, StringComparison.OrdinalIgnoreCase ) == 0 )
					return prj;
			}
			return null;
		}
	}

	/// <summary>
	/// Represents a single message emitted by this plugin
	/// </summary>
	internal class VisualMessage : PELTELOR.ElreVia.Utilities.MessageStorageMessage, PELTELOR.ElreVia.Core.Messages.IMessage, PELTELOR.ElreVia.Core.Messages.IMessage2
	{
		/// <summary>
		/// Each constructor binds the message to the handle that ProjectHandleIntern gives at
		/// construction time and sets all position fields to zero. Without an explicit GUID, the
		/// object GUID is Guid.Empty.
		/// </summary>
		public VisualMessage( string stText ) : base( ProjectHandleIntern, Guid.Empty, stText, 16, 0, 0, 0 ) { }
		public VisualMessage( PELTELOR.ElreVia.Core.Messages.Severity sev, string stText ) : base( ProjectHandleIntern, Guid.Empty, stText, (int)sev, 0, 0, 0 ) { }
		public VisualMessage( PELTELOR.ElreVia.Core.Messages.Severity sev, string stText, Guid objGuid )
			: base( ProjectHandleIntern, objGuid, stText, (int)sev, 0, 0, 0 ) { }

		public PELTELOR.ElreVia.Core.Messages.Severity Severity
		{
			get { return (PELTELOR.ElreVia.Core.Messages.Severity)SeverityInt; }
		}

		/// <summary>
		/// Falls back to -1 when the engine, its project list or the primary project is missing.
		/// </summary>
		private static int ProjectHandleIntern
		{
			get {
				if ( SystemInstances.Engine != null && SystemInstances.Engine.Projects != null && SystemInstances.Engine.Projects.PrimaryProject != null )
					return SystemInstances.Engine.Projects.PrimaryProject.Handle;
				else
					return -1;
			}
		}

		//This is necessary to avoid the compiler error CS0592 with Mono
		#region IMessage Members
		int PELTELOR.ElreVia.Core.Messages.IMessage.ProjectHandle { get { return ProjectHandle; } }
		/// <summary>
		/// These explicit interface members only forward to the base class properties.
		/// </summary>
		Guid PELTELOR.ElreVia.Core.Messages.IMessage.ObjectGuid { get { return ObjectGuid; } }
		long PELTELOR.ElreVia.Core.Messages.IMessage.Position { get { return Position; } }
		short PELTELOR.ElreVia.Core.Messages.IMessage2.PositionOffset { get { return PositionOffset; } }
		short PELTELOR.ElreVia.Core.Messages.IMessage.Length { get { return Length; } }
		string PELTELOR.ElreVia.Core.Messages.IMessage.Text { get { return Text; } }
		#endregion
	}
}
