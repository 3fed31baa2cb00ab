/*
 * Declares the contract a selector offers to input assistance: collection callbacks, the project
 * and object it targets, type filters, a replaceable walker, a category, and a set of option bits
 * read and written through SetFlag and GetFlag.
 */
#region using

using System;
using System.Collections.Generic;


using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.InputAssistant
{
	#region Selector

	public interface ISelector
	{
		Common.CollectSignaturesCallback		signatureCallback { get; }
		Common.CollectVariablesCallback			variableCallback { get; }
		Common.CollectSubSignaturesCallback		subSignatureCallback { get; }
		int nProjectHandle { get; }
		Guid objectGuid { get; }
		List<Type> typesToExclude { get; }
		TypeClass[] typeClasses { get; }
		/// <summary>
		/// sfFlags may combine several SelectorFlags values, because the enum is a bit field.
		/// </summary>
		void SetFlag(SelectorFlags sfFlags, bool bSetTrue);
		bool GetFlag(SelectorFlags sfFlags);

		PreCompileContextWalker Walker { get; set; }
		IInputAssistantCategory2 Category { get; }
	}

	#region SelectorFlags

	/// <summary>
	/// Each member is a distinct power of two, so values combine with bitwise OR; for example,
	/// StructuredView | InstanceCalls gives 0x11.
	/// </summary>
	[Flags]
	public enum SelectorFlags
	{
		None						= 0x00,
		StructuredView				= 0x01,
		TopLevelSignaturesOnly		= 0x02,
		TestIfEmpty					= 0x04,
		UseStructuringNames			= 0x08,
		InstanceCalls				= 0x10,
		SubSignaturesOnly			= 0x20,
		SignaturesSelectable		= 0x40,
	}

	#endregion

	#endregion
}
