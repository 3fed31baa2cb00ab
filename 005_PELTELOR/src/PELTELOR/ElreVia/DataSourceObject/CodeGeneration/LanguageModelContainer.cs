/*
 * Pairs a language model with a LanguageModelHelper so that POU objects can write their content
 * into that model. The first constructor looks up the project by handle and creates a new model
 * from the builder with the given application and object GUIDs. The second constructor takes an
 * existing model and helper as they are. AddContent then passes the helper's builder and the model
 * to the POU, which adds its own statements.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	/// <summary>
	/// Wrapper class for a language model with the basic helper.
	/// </summary>
	class LanguageModelContainer
	{
		readonly ILanguageModel _result;
		readonly LanguageModelHelper _helper;

		internal LanguageModelContainer(ILanguageModelBuilder3 lmBuilder, Guid applicationGuid, Guid objectGuid, int projectHandle)
		{
			Debug.Assert(lmBuilder != null, "lmBuilder != null");

			IProject project 
					= SystemInstances.Engine.Projects.GetProjectByHandle(projectHandle);
			Debug.Assert(project != null, "project != null");

			// Library projects pass their Id as the optional identifier, and every other project
			// passes an empty string.
			string optionalId = (project.Library ? project.Id : string.Empty);

			_helper = new LanguageModelHelper(lmBuilder);
			// The second GUID argument is always Guid.Empty here, so only the application and
			// object GUIDs and the optional identifier vary per model.
			_result = 
				lmBuilder.CreateLanguageModel(applicationGuid, Guid.Empty, 
					objectGuid, optionalId);
		}// LanguageModelContainer(ILanguageModelBuilder3, Guid, Guid, int)

		internal LanguageModelContainer(ILanguageModel result, LanguageModelHelper lmHelp)
		{
			Debug.Assert(result != null, "result != null");
			Debug.Assert(lmHelp != null, "lmHelp != null");

			_result = result;
			_helper = lmHelp;
		}// LanguageModelContainer(ILanguageModel, LanguageModelHelper) 

		internal ILanguageModel Result
		{
			get {
				return _result;
			}
		} // Result


		internal LanguageModelHelper LMHelp
		{
			get {
				return _helper;
			}
		} // LMHelp


		/// <summary>
		/// Each POU decides itself what it adds, so calling this twice with the same POU asks it to
		/// add its content twice.
		/// </summary>
		internal void	AddContent(BasePOU pou)
		{
			Debug.Assert(pou != null, "pou != null");
			pou.AddToLanguageModel(_helper.Builder, _result);
		} // AddContent(BasePOU)

	} // class LanguageModelContainer
}// namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
