using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualStyles.Editor;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Utility class
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Sets the buffer size for CopyStream; each read moves at most 4096 bytes.
		/// </summary>
		private static byte[] s_buffer = new byte[4096];

		/// <summary>
		/// Determines whether a string is a valid identifier.
		/// </summary>
		/// <param name="st"></param>
		/// <returns></returns>
		public static bool IsValidIdentifier(string st)
		{
			// The four flags are passed as they stand.
			var scanner = SystemInstances.LanguageModelMgr.CreateScanner(st, true, true, true, true);
			IToken token;
			// Any positive result from Match counts as a valid identifier.
			return scanner.Match(TokenType.Identifier, true, out token) > 0;
		}

		/// <summary>
		/// Normalizes a file name to use the specified extension.
		/// </summary>
		/// <param name="stEntryName">Target file name (with or without extensions).</param>
		/// <param name="stSrcPath">File name to take the extension from.</param>
		/// <returns>Normalized file name (entry name + extension from path).</returns>
		public static string NormalizeImageFileName(string stEntryName, string stSrcPath)
		{
			if (stEntryName == null)
				throw new ArgumentNullException("stEntryName");
			if (stSrcPath == null)
				throw new ArgumentNullException("stSrcPath");

			// A dummy extension is added so that ChangeExtension replaces it and not a dotted part
			// of the entry name. For example, "logo.v2" with source "c:\img\pic.png" becomes
			// "logo.v2.xxx" and then "logo.v2.png". Without the dummy, the result would be
			// "logo.png".
			var stFakeFile = stEntryName + ".xxx";
			stFakeFile = System.IO.Path.ChangeExtension(stFakeFile, System.IO.Path.GetExtension(stSrcPath));
			return stFakeFile;
		}

		/// <summary>
		/// Translates a string to a <see cref="VisualizationStyleEntryType"/> enum that has the expected
		/// serialization form. The conversion is case-insensitive.
		/// </summary>
		/// <param name="st">Type string.</param>
		/// <param name="bValid">Set to <em>true</em> if mapping was successful, <em>false</em> otherwise.</param>
		/// <returns>Enum value.</returns>
		public static VisualizationStyleEntryType EvaluateTypeString(string st, out bool bValid)
		{
			bValid = true;
			// Leading and trailing spaces and letter case are ignored, so " DINT " maps to Dint. A
			// null string throws here.
			switch (st.Trim().ToLowerInvariant())
			{
				case "udint":
					return VisualizationStyleEntryType.Udint;
				case "dint":
					return VisualizationStyleEntryType.Dint;
				case "string":
					return VisualizationStyleEntryType.String;
				case "image":
					return VisualizationStyleEntryType.Image;
				case "font":
					return VisualizationStyleEntryType.Font;
				case "color":
					return VisualizationStyleEntryType.Color;
				// Unknown strings still return Color, so callers must check bValid and not the
				// returned value.
				default:
					bValid = false;
					return VisualizationStyleEntryType.Color;
			}
		}

		/// <summary>
		/// Translates a <see cref="VisualizationStyleEntryType"/> enum to its string representation.
		/// </summary>
		/// <param name="type">Type enum value.</param>
		/// <returns>String serialization.</returns>
		public static string TypeToString(VisualizationStyleEntryType type)
		{
			// Returns the same lower-case strings that EvaluateTypeString accepts, so the two
			// round-trip.
			switch (type)
			{
				case VisualizationStyleEntryType.Color:
					return "color";
				case VisualizationStyleEntryType.Dint:
					return "dint";
				case VisualizationStyleEntryType.Font:
					return "font";
				case VisualizationStyleEntryType.Image:
					return "image";
				case VisualizationStyleEntryType.String:
					return "string";
				case VisualizationStyleEntryType.Udint:
					return "udint";
				// Reached only for values outside the declared enum members.
				default:
					return "<unexpected type>";
			}
		}

		/// <summary>
		/// Gets a string containing a comma separated list of all <see cref="FontStyle"/> states enabled in the passed enum.
		/// </summary>
		/// <param name="style">The font style whose string representation to retrieve.</param>
		/// <returns>Comma separated list of all enabled <see cref="FontStyle"/> states in the enum.</returns>
		public static string FontStyleToString(FontStyle style)
		{
			// Flags are always listed in this fixed order. For example, Bold|Underline gives
			// "Bold,Underline", and Regular (no flags) gives an empty string.
			List<string> styleStrings = new List<string>();
			if ((style & FontStyle.Bold) == FontStyle.Bold)
				styleStrings.Add("Bold");
			if ((style & FontStyle.Italic) == FontStyle.Italic)
				styleStrings.Add("Italic");
			if ((style & FontStyle.Strikeout) == FontStyle.Strikeout)
				styleStrings.Add("Strikeout");
			if ((style & FontStyle.Underline) == FontStyle.Underline)
				styleStrings.Add("Underline");

			return string.Join(",", styleStrings.ToArray());
		}

		/// <summary>
		/// Adds the cultures to the auto completion group.
		/// </summary>
		/// <param name="tb">The tb.</param>
		internal static void AddCulturesToAutoCompletion(System.Windows.Forms.TextBox tb)
		{
			foreach (System.Globalization.CultureInfo info in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures))
				tb.AutoCompleteCustomSource.Add(info.Name);
		}

		/// <summary>
		/// Rules for every entry: not empty and at most 80 characters. Image keys must also contain
		/// no invalid file name character and no dot.
		/// </summary>
		internal static void ValidateStyleNameOrThrow(string nameToCheck, VisualizationStyleEntryType type)
		{
			// Only the empty string is checked here; a null name fails on the Length check below
			// instead.
			if (nameToCheck == string.Empty)
				throw new VisualStylesException(Resources.Strings.EmptyStyleEntryNameNotAllowed);

			if (nameToCheck.Length > 80)
				throw new VisualStylesException(string.Format(Resources.Strings.StyleEntryKeyTooLong, nameToCheck));

			if (type == VisualizationStyleEntryType.Image)
			{
				char cInvalid;
				if (ContainsInvalidPathChar(nameToCheck, out cInvalid))
					throw new VisualStylesException(string.Format(Resources.Strings.CharNotAllowedInImageKey, cInvalid, nameToCheck));

				if (nameToCheck.Contains("."))
					throw new VisualStylesException(string.Format(Resources.Strings.CharNotAllowedInImageKey, '.', nameToCheck));
			}
		}

		/// <summary>
		/// Returns the name unchanged if it is free; otherwise it appends "_n" with the smallest
		/// free n starting at 0. For example, "Red" with {"Red","Red_0"} gives "Red_1". The result
		/// is not added to forbiddenNames, so the caller must add it before the next call or the
		/// same name comes back.
		/// </summary>
		internal static string UniquifyName(string nameToUniquify, HashSet<string> forbiddenNames)
		{
			if (!forbiddenNames.Contains(nameToUniquify))
				return nameToUniquify;
			else
			{
				// The doubled braces leave a literal "{0}" in the template, so "Red" becomes
				// "Red_{0}" for the formats below.
				var stNueName = string.Format("{0}_{{0}}", nameToUniquify);
				int nCount = 0;
				var stNewName = string.Format(stNueName, nCount);
				while (forbiddenNames.Contains(stNewName))
				{
					nCount++;
					stNewName = string.Format(stNueName, nCount);
				}
				return stNewName;
			}
		}

		/// <summary>
		/// Returns an instance of <see cref="IEnumerable{T}"/> that contains only <see cref="StyleDataEntry"/>s with the passed <see cref="VisualizationStyleEntryType"/>.
		/// </summary>
		/// <param name="entries">Entries to filter.</param>
		/// <param name="type">Type to filter for.</param>
		/// <returns>Filtered entries</returns>
		internal static IEnumerable<StyleDataEntry> FilterEntriesByType(IEnumerable<StyleDataEntry> entries, VisualizationStyleEntryType type)
		{
			return FilterEntriesByTypes(entries, new [] {type});
		}

		internal static IEnumerable<StyleDataEntry> FilterEntriesByTypes(IEnumerable<StyleDataEntry> entries, VisualizationStyleEntryType[] types)
		{
			// An entry matches when its type is anywhere in types; an empty array matches nothing.
			return Fun.Filter((StyleDataEntry entry) => Array.IndexOf(types, entry.Type) >= 0, entries);
		}

		/// <summary>
		/// Determines whether the passed string contains at least one character that is invalid as part of a file name.
		/// </summary>
		/// <param name="str">String to check.</param>
		/// <returns><em>true</em>, if the string contains at least 1 char invalid in a file name, <em>false</em> otherwise.</returns>
		/// <seealso cref="System.IO.Path.GetInvalidFileNameChars"/>
		public static bool ContainsInvalidPathChar(string str)
		{
			char cInvalid;
			return ContainsInvalidPathChar(str, out cInvalid);
		}

		/// <summary>
		/// 	<para>Determines whether the passed string contains at least one character that is invalid as part of a file name.</para>
		/// </summary>
		/// <param name="str">String to check.</param>
		/// <param name="cInvalid">The first invalid path char or a space, if the string has no invalid path chars.</param>
		/// <returns><em>true</em>, if the string contains at least 1 char invalid in a file name, <em>false</em> otherwise.</returns>
		/// <seealso cref="System.IO.Path.GetInvalidFileNameChars"/>
		public static bool ContainsInvalidPathChar(string str, out char cInvalid)
		{
			if (str == null)
				throw new ArgumentNullException("str");

			// The outer loop runs over the invalid characters, so cInvalid is the first match in
			// GetInvalidFileNameChars order, not the first bad character in str.
			foreach (var cInvalidLoop in System.IO.Path.GetInvalidFileNameChars())
			{
				foreach (var cStrLoop in str)
				{
					if (cInvalidLoop == cStrLoop)
					{
						cInvalid = cInvalidLoop;
						return true;
					}
				}
			}

			// A space is not an invalid file name character, so it cannot be confused with a real
			// hit.
			cInvalid = ' ';
			return false;
		}

		/// <summary>
		/// Normalizes a file system path. Two path strings that represent the same location will compare equal after passing normalized versions to
		/// <see cref="String.Compare(string,string,System.StringComparison)"/> using the ordinal comparison option.
		/// </summary>
		/// <param name="stPath">Either a relative or an absolute path.</param>
		/// <param name="bCaseInsensitive">
		/// <para><em>true</em>, if string comparisons of normalized paths should happen case insensitively.</para>
		/// <para><em>false</em>, if strings comparisons of normalized paths should distinguis between lower case and uppercase letters.</para></param>
		/// <returns>A normalized string representing the same path as the indicated path. Remains a relative path if a relative path was passed.</returns>
		public static string NormalizePath(string stPath, bool bCaseInsensitive)
		{
			bool bIsValid;
			return NormalizePath(stPath, bCaseInsensitive, out bIsValid);
		}

		/// <summary>
		/// Normalizes a file system path. Two path strings that represent the same location will compare equal after passing normalized versions to
		/// <see cref="String.Compare(string,string,System.StringComparison)"/> using the ordinal comparison option.
		/// </summary>
		/// <param name="stPath">Either a relative or an absolute path.</param>
		/// <param name="bCaseInsensitive">
		/// <para><em>true</em>, if string comparisons of normalized paths should happen case insensitively.</para>
		/// <para><em>false</em>, if strings comparisons of normalized paths should distinguis between lower case and uppercase letters.</para></param>
		/// <param name="bIsValid">Set to <em>true</em> if path resembled a valid file system path.</param>
		/// <returns>A normalized string representing the same path as the indicated path. Remains a relative path if a relative path was passed.</returns>
		public static string NormalizePath(string stPath, bool bCaseInsensitive, out bool bIsValid)
		{
			try
			{
				bIsValid = true;
				// Uri throws for relative paths. Those come back unchanged, with bIsValid false
				// and no lower-casing.
				var uri = new Uri(stPath);
				// LocalPath turns file URIs and forward slashes into a plain Windows path and
				// resolves "..". For example, "C:/Data/../Styles" becomes "C:\Styles". Non-file
				// URIs keep the original string.
				stPath = uri.IsFile ? uri.LocalPath : stPath;
			}
			catch
			{
				bIsValid = false;
				return stPath;
			}

			// Only reached for paths that parsed, so only those are lower-cased.
			if (bCaseInsensitive)
				stPath = stPath.ToLowerInvariant();

			return stPath;
		}

		/// <summary>
		/// Determines whether a file folder is below some other folder (the parent) in the same file system.
		/// </summary>
		/// <param name="parentFolderAbsolute">Absolute folder name of parent path.</param>
		/// <param name="childFolderToCheckAbsolute">Absolute folder name of child path.</param>
		/// <returns>
		/// <para><em>true</em>, if the child is below the parent folder.</para>
		/// <para><em>false</em>, if the child is not below the parent folder.</para>
		/// </returns>
		public static bool IsRelativePathBelow(string parentFolderAbsolute, string childFolderToCheckAbsolute)
		{
			if (parentFolderAbsolute == null)
				throw new ArgumentNullException("parentFolderAbsolute");

			if (childFolderToCheckAbsolute == null)
				throw new ArgumentNullException("childFolderToCheckAbsolute");

			// Comparing whole segments keeps "c:\ab" from counting as below "c:\a". Equal paths
			// return true, so a folder counts as below itself.
			var parentSplit = NormalizePath(parentFolderAbsolute, true).Split('\\');
			var childSplit = NormalizePath(childFolderToCheckAbsolute, true).Split('\\');

			if (parentSplit.Length > childSplit.Length)
				return false;

			for (int i = 0; i < parentSplit.Length; i++)
			{
				if (parentSplit[i] != childSplit[i])
					return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether two files exist and are identical in their content.
		/// </summary>
		/// <param name="file1">Absolute path to file 1.</param>
		/// <param name="file2">Absolute path to file 2.</param>
		/// <returns>see summary</returns>
		public static bool IsFileContentIdentical(string file1, string file2)
		{
			try
			{
				using (var fsFile = System.IO.File.OpenRead(file1))
				{
					using (var fsFileToCopy = System.IO.File.OpenRead(file2))
					{
						// Files differ if they have different size
						if (fsFile.Length != fsFileToCopy.Length)
							return false;

						int b;
						while ((b=fsFile.ReadByte()) >= 0) // >= 0 means EOF not reached
						{
							// The equal-length check above guarantees this read never hits end of
							// file before the first stream does.
							int bCopied = fsFileToCopy.ReadByte();
							if (b != bCopied)
								return false;
						}

						return true;
					}
				}
			}
			catch
			{
				// Missing or unreadable files also report false, so false does not prove the
				// contents differ.
				return false;
			}
		}

		/// <summary>
		/// Copies the contents of the source stream into the destination stream.
		/// </summary>
		/// <param name="source">Source stream. Requires read access.</param>
		/// <param name="dest">Destination stream. Requires write access.</param>
		public static void CopyStream(System.IO.Stream source, System.IO.Stream dest)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (dest == null)
				throw new ArgumentNullException("dest");

			int bytesRead;
			var buffer = new byte[s_buffer.Length];
			// Copies from each stream's current position until Read returns 0. Neither stream is
			// rewound, flushed or closed.
			while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
				dest.Write(buffer, 0, bytesRead);
		}

		/// <summary>
		/// Limits the given string builder to a maximum of 20 lines.
		/// </summary>
		/// <param name="sbProblems">The string to limit.</param>
		/// <returns>The limited string.</returns>
		public static string LimitNumberOfLines(System.Text.StringBuilder sbProblems)
		{
			return LimitNumberOfLines(sbProblems, 20);
		}

		/// <summary>
		/// Limits the given string builder to a maximum number of lines.
		/// </summary>
		/// <param name="sbProblems">The string to limit.</param>
		/// <param name="numLines">The allowed number of lines.</param>
		/// <returns>The limited string.</returns>
		public static string LimitNumberOfLines(System.Text.StringBuilder sbProblems, int numLines)
		{
			if (sbProblems == null)
				throw new ArgumentNullException("sbProblems");

			if (numLines < 0)
				throw new ArgumentException("numLines");

			// Splitting on both '\r' and '\n' with RemoveEmptyEntries makes "\r\n" count as one
			// line and drops blank lines from the count.
			string[] astLines = sbProblems.ToString().Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			// Short input is returned as is, blank lines included. With numLines 0, non-empty input
			// gives only the "<...>" marker.
			if (astLines.Length <= numLines)
				return sbProblems.ToString();

			StringBuilder sbCapped = new StringBuilder();
			for (int i = 0; i < numLines; i++)
				sbCapped.AppendLine(astLines[i]);
			sbCapped.AppendLine("<...>");

			return sbCapped.ToString();
		}

		/// <summary>
		/// 	<para>Show an appropriate message box for the given inconsistencies if they exist. Text is cut after
		/// a certain number of lines (10 lines will be shown).</para>
		/// </summary>
		/// <param name="stPrefixText">Prefix to the message text like "Inconsistencies were found while loading..."</param>
		/// <param name="messages">List of text messages to output.</param>
		public static void ShowConsistencyMessageBox(string stPrefixText, IEnumerable<string> messages)
		{
			if (stPrefixText == null)
				throw new ArgumentNullException("stPrefixText");

			if (messages == null)
				throw new ArgumentNullException("messages");

			StringBuilder sbProblems = new StringBuilder();
			int numLines = 0;
			bool bOverflow = false;
			foreach (var message in messages)
			{
				// Post-increment: the 11th message sets the overflow flag, so at most 10 bullets
				// are shown, and "<...>" appears only when more messages exist.
				if (numLines++ == 10)
				{
					bOverflow = true;
					break;
				}

				sbProblems.Append("• ");
				sbProblems.Append(message);
				sbProblems.Append(System.Environment.NewLine);
			}

			// No message box is shown for an empty message sequence.
			if (sbProblems.Length > 0)
			{
				var error = new StringBuilder();
				error.Append(stPrefixText);
				error.Append(System.Environment.NewLine);
				error.Append(System.Environment.NewLine);
				error.Append(sbProblems.ToString());
				if (bOverflow)
				{
					error.Append("<...>");
					error.Append(System.Environment.NewLine);
				}
				error.Append(System.Environment.NewLine);
				SystemInstances.Engine.MessageService.Error(error.ToString());
			}
		}

		/// <summary>
		/// Looks only at direct sub-objects and returns the first whose type implements
		/// IVisualManagerObject, or Guid.Empty if there is none.
		/// </summary>
		internal static Guid FindVisualManager(int nProjectHandle, Guid gdObject)
		{
			var metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
			foreach (var guid in metaObjectStub.SubObjectGuids)
			{
				var stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
				if (typeof (IVisualManagerObject).IsAssignableFrom(stub.ObjectType))
				{
					return guid;
				}
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Returns the first profile whose name matches exactly, case included. Profiles that do
		/// not implement IVisualizationProfile2 are skipped, and null means no match.
		/// </summary>
		internal static IRepositoryProfile FindVisuProfileByName(string profileName)
		{
			foreach (var visuProfile in Common.VisuProfileMgr.AvailableProfiles)
			{
				var curr = visuProfile as VisualElemRepository.Profiles.IVisualizationProfile2;
				if (curr != null && curr.Name == profileName)
				{
					return curr.RepositoryProfile;
				}
			}
			return null;
		}

		/// <summary>
		/// Decides by extension only; the file content is not inspected.
		/// </summary>
		internal static bool IsLikelyVectorImage(string path)
		{
			return path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The caller owns the returned image and must dispose it. A Bitmap built from a path keeps
		/// the file locked until it is disposed.
		/// </summary>
		internal static System.Drawing.Image LoadImageFromFile(string path)
		{
			if (IsLikelyVectorImage(path))
			{
				return Common.VectorbasedImageConverter.RenderVectorImageIntrinsicSize(path);
			}
			return new System.Drawing.Bitmap(path);
		}
	}
}
