/*
 * Answers overwrite and error questions raised while a project archive is extracted, by prompting
 * through the engine's message service and mapping its answers. When that service also implements
 * IMessageService2, the prompt offers "Apply to all", and the answer is remembered under a key
 * unique to this handler.
 */
using System;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PackageManagement {
	class NotifyHandler : IExtractProjectArchiveNotifyHandler {
		#region IExtractProjectArchiveNotifyHandler Members

		/// <summary>
		/// A fresh GUID per handler instance, so a remembered answer applies only to prompts from
		/// this handler.
		/// </summary>
		private string _stStoredResultKey = Guid.NewGuid().ToString("B");

		public PromptOverwriteResult PromptOverwrite(string stItemOrFile, string stAdditionalText) {
			// Passing additional text clears the remembered answer, so the user is asked again
			// instead of the stored choice being reused.
			if (stAdditionalText != null && SystemInstances.Engine.MessageService is IMessageService2) {
				((IMessageService2)SystemInstances.Engine.MessageService).ResetStoredResult(_stStoredResultKey);
			}
			if (stAdditionalText == null) {
				stAdditionalText = string.Empty;
			}
			PromptResult result;
			if (SystemInstances.Engine.MessageService is IMessageService2) {
				result = ((IMessageService2)SystemInstances.Engine.MessageService).Prompt("Test", PromptChoice.YesNo, PromptResult.No, "Apply to all",_stStoredResultKey);
			} else {
				result = SystemInstances.Engine.MessageService.Prompt("Test", PromptChoice.YesNo, PromptResult.No);
			}
			// Any answer other than Yes, No or Cancel is treated as No.
			switch (result) {
				case PromptResult.Yes: return PromptOverwriteResult.Yes;
				case PromptResult.No: return PromptOverwriteResult.No;
				case PromptResult.Cancel: return PromptOverwriteResult.Cancel;
				default: return PromptOverwriteResult.No;
			}
		}

		/// <summary>
		/// OK means ignore the error and go on; any other answer cancels.
		/// </summary>
		public PromptErrorResult PromptError(string stItemOrFile, string stReason) {
			PromptResult result = SystemInstances.Engine.MessageService.Prompt("Test", PromptChoice.OKCancel, PromptResult.Cancel);
			if (result != PromptResult.OK)
				return PromptErrorResult.Cancel;
			return PromptErrorResult.Ignore;
		}

		#endregion
	}
}
