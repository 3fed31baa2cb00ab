// Part of the stand-in for the platform: the IEC-to-.NET conversion service ({104FBF72}), as far as the visual element repository (part 122) calls it. It lives here, not in stubs/, because its interfaces are this part's.
// It builds the application that the caller generated with the compiler of the stand-in language model and hands back that build's
// messages as conversion messages; it has no IEC-to-.NET translator, so it builds no assembly (the result path is null).
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.IECCodeConverter
{
	[TypeGuid("{104FBF72-2F99-4edd-BEFA-67BC3C3E5915}")]
	public class ConversionService : IConversionService4
	{
		private readonly IConversionOptions _options = new ConversionOptions();

		public IConversionOptions Options
		{
			get { return _options; }
		}

		public string Execute(Guid applGuid, string stPou, IConversionConfiguration conversionConfiguration, string stVersionInfo, out List<IConverterMessage> messages, out string stBuildResultFilePath)
		{
			messages = new List<IConverterMessage>();
			SystemInstances.LanguageModelMgr.Compile(applGuid);
			IMessage[] compilerMessages = SystemInstances.LanguageModelMgr.GetCompilerMessages(applGuid);
			if (null != compilerMessages)
			{
				foreach (IMessage message in compilerMessages)
					messages.Add(new ConverterMessage(message));
			}
			stBuildResultFilePath = null;
			return string.Empty;
		}

		public string Execute(Guid applGuid, string stPou, IConversionConfiguration conversionConfiguration, string stVersionInfo, out List<IConverterMessage> messages, out string stBuildResultFilePath, string stProfileToLink, string stExtensionName, IVisualElementInterface elementInterface)
		{
			return Execute(applGuid, stPou, conversionConfiguration, stVersionInfo, out messages, out stBuildResultFilePath);
		}

		/// <summary>No obfuscation: each identifier stands for itself; the two counters after them (highest upper and lower case
		/// obfuscating identifier) are empty.</summary>
		public string[] DetermineObfuscatedElementInterface(IConversionConfiguration conversionConfiguration, string[] stElementInterface, IdentifierType[] identifierTypes)
		{
			string[] result = new string[stElementInterface.Length + 2];
			stElementInterface.CopyTo(result, 0);
			result[stElementInterface.Length] = string.Empty;
			result[stElementInterface.Length + 1] = string.Empty;
			return result;
		}

		public string[] DetermineObfuscatedElementInterface(IConversionConfiguration conversionConfiguration, string[] stElementInterface, IdentifierType[] identifierTypes, IVisualElementInterface prevElementInterface)
		{
			return DetermineObfuscatedElementInterface(conversionConfiguration, stElementInterface, identifierTypes);
		}

		/// <summary>No interface assembly is loaded here, so none declares a published function.</summary>
		public string[] DeterminePublishedFunctions(string[] stPredefinedInterfaceAssemblies)
		{
			return new string[0];
		}

		public string[] DeterminePublishedFunctions(string[] stPredefinedInterfaceAssemblies, Guid applicationGuid)
		{
			return new string[0];
		}

		/// <summary>The C# compiler is the one beside the running framework; no Java SDK is installed.</summary>
		private sealed class ConversionOptions : IConversionOptions
		{
			public string JavaSdkInstallationDir { get { return string.Empty; } }
			public string CSharpCompilerDir { get { return System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(); } }
			public int CompileTimeSeconds { get { return 0; } }
			public string CSharpOutputDir { get { return Path.GetTempPath(); } }
			public string JavaOutputDir { get { return Path.GetTempPath(); } }
			public string JavaBuildDir { get { return Path.GetTempPath(); } }
		}

		/// <summary>A compiler message handed on as a conversion message.</summary>
		private sealed class ConverterMessage : IConverterMessage
		{
			private readonly IMessage _message;

			internal ConverterMessage(IMessage message)
			{
				_message = message;
			}

			public string Text { get { return _message.Text; } }
			public Severity Severity { get { return _message.Severity; } }
			public int ProjectHandle { get { return _message.ProjectHandle; } }
			public Guid ObjectGuid { get { return _message.ObjectGuid; } }
			public long Position { get { return _message.Position; } }
			public short Length { get { return _message.Length; } }

			public ErrorId GetErrorId()
			{
				return ErrorId.Undefined;
			}
		}
	}
}
