/*
 * Holds identity data for one alarm and measures text for alarm table cells. AlarmVariableInfo
 * bases equality and hashing on alarm group plus ID, and builds IEC paths into a generated group
 * array. StringMeasurer takes zero-terminated IEC character buffers and measures them with a
 * pixel-sized font. It can word-wrap each line to a maximum width, and it reports the widest line
 * and the line count through the wrapper out-parameters.
 */
using System.Collections.Generic;
using System.Text;
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable.MetaObjectStubs;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable {
	internal sealed class AlarmVariableInfo {
		private long _uiId;
		private string _stAlarmGroup;
		private string _stAlarmGroupArray;
		private int _iIndex;
		/// <summary>
		/// Builds from a configured alarm group: the index serves both as the ID and as the array
		/// subscript used by GetFullyQualifiedVariable.
		/// </summary>
		internal AlarmVariableInfo(IAlarmManagerToolkit alarmManagerToolkit, IAlarmGroupObject alarmGroup, int iIndex) {
			_uiId = iIndex;
			_stAlarmGroup = alarmGroup.MetaObject.Name;
			_stAlarmGroupArray = alarmManagerToolkit.GetGeneratedArrayName(alarmGroup);
			_iIndex = iIndex;
		}
		/// <summary>
		/// Array name and index stay unset here (null and 0), so only ID, group, equality and
		/// hashing carry data for instances built this way.
		/// </summary>
		internal AlarmVariableInfo(IAlarmMetaObjectStub3 alarmMetaObjectStub, IGlobalContext globalContext) {
			_uiId = alarmMetaObjectStub.GetID(globalContext);
			_stAlarmGroup = alarmMetaObjectStub.GetAlarmGroup(globalContext);
		}
		/// <summary>
		/// For array name A, index 3 and variable x this yields "A[3]^.x": the array element is
		/// dereferenced before the member access.
		/// </summary>
		internal string GetFullyQualifiedVariable(string stVariable) {
			return string.Format("{0}[{1}]^.{2}", _stAlarmGroupArray, _iIndex, stVariable);
		}
		internal long GetId() {
			return _uiId;
		}
		internal string GetAlarmGroup() {
			return _stAlarmGroup;
		}
		/// <summary>
		/// Group and ID joined by a dot, e.g. group G with ID 7 gives "G.7". Equals and GetHashCode
		/// both use it, so instances from either constructor compare equal when group and ID match.
		/// </summary>
		private string GetKey() {
			return string.Format("{0}.{1}", _stAlarmGroup, _uiId);
		}

		public override bool Equals(object obj) {
			if(obj is AlarmVariableInfo) {
				AlarmVariableInfo avi = (AlarmVariableInfo) obj;
				return GetKey().Equals(avi.GetKey());
			}
			return false;
		}
		public override int GetHashCode() {
			return GetKey().GetHashCode();
		}
	}

	internal sealed class StringMeasurer : IStringApproxMeasurer {
		private static readonly String[] LINE_BREAK_CHARACTERS = { StringMeasurer.LINE_BREAK_CHARACTER };
		private const string LINE_BREAK_CHARACTER = "\r\n";
		public void MeasureRepresentativeCharacters(short[] pabyCharWidths, IVisuStructClientData pCurrentClientData, IGlobalContext globalContext) {
		}

		public bool FinishMeasureRepresentativeCharacters(short[] pabyCharWidths, IVisuStructEvent pEvent, IGlobalContext globalContext) {
			return true;
		}

		public char[] MeasureStringApproximately(short[] pabyCharWidths, char[] pbyString, short iBufferSize, string sFontName, short iFontHeight, long dwFontFlags, short iMaxLength, ShortWrapper iLength, ShortWrapper iCountLines, IGlobalContext globalContext) {
			char[] result = pbyString;
			if(null != pbyString) {
				System.Drawing.Font font = new System.Drawing.Font(sFontName, iFontHeight, (System.Drawing.FontStyle) dwFontFlags, System.Drawing.GraphicsUnit.Pixel);

				// Finds the first NUL; a buffer without one is returned unchanged and iLength
				// keeps its old value.
				int iZeroTerminatedLength = 0;
				bool bFound = false;
				while(!bFound && iZeroTerminatedLength < pbyString.Length) {
					bFound = ('\0' == pbyString[iZeroTerminatedLength]);
					if(!bFound) {
						iZeroTerminatedLength++;
					}
				}

				if(bFound) {
					string stString = new string(pbyString, 0, iZeroTerminatedLength);
					// A buffer size of zero means measure only: width and line count are computed,
					// but no line breaks are inserted.
					bool bInsertLineBreaks = !(0 == iBufferSize);
					stString = this.MeasureString(stString, font, iMaxLength, bInsertLineBreaks, out iLength.value, out iCountLines.value);
					result = AlarmTableComplexElementCall.ToIecCharArray(stString);
				}
				font.Dispose();
			}
			// The line count is never reported below 1, also when the input is null or has no
			// terminator.
			if(0 == iCountLines.value) {
				iCountLines.value = 1;
			}
			return result;
		}
		private string MeasureString(string stString, System.Drawing.Font font, short iMaxLength, bool bInsertLineBreaks, out short sLength, out short sCountLines) {
			string result = stString;
			sLength = 0;
			sCountLines = 0;
			// Splits on CRLF and keeps empty pieces, so "a\r\n\r\nb" counts as three lines. Line
			// counts add up, while the width is the maximum over all pieces.
			String[] inputLines = stString.Split(StringMeasurer.LINE_BREAK_CHARACTERS, int.MaxValue, StringSplitOptions.None);

			for(int i = 0; i < inputLines.Length; i++) {
				short lengthOfString = 0;
				short countLinesOfString = 0;
				inputLines[i] = MeasureLine(inputLines[i], font, iMaxLength, bInsertLineBreaks, out lengthOfString, out countLinesOfString);
				sCountLines += countLinesOfString;
				sLength = Math.Max(lengthOfString, sLength);
			}

			if(bInsertLineBreaks) {
				result = String.Join(StringMeasurer.LINE_BREAK_CHARACTER, inputLines);
			}

			return result;
		}
		/// <summary>
		/// A line that fits reports its width and one line. Otherwise words split on single spaces
		/// are packed greedily while the candidate stays within iMaxLength. With iMaxLength 50, if
		/// "aa bb" measures 45 and "aa bb cc" measures 70, line one is "aa bb" and "cc" starts line
		/// two.
		/// </summary>
		private string MeasureLine(string stString, System.Drawing.Font font, short iMaxLength, bool bInsertLineBreaks, out short sLength, out short sCountLines) {
			string result = stString;
			sLength = 0;
			sCountLines = 0;
			System.Drawing.Size size = System.Windows.Forms.TextRenderer.MeasureText(stString, font);

			if(size.Width > iMaxLength) {
				string[] worte = stString.Split(' ');
				List<string> lines = new List<string>();
				string line = String.Empty;
				int iWidth = 0;
				int lastWidth = 0;
				int wort = 0;
				StringBuilder sb = new StringBuilder();
				while(!(wort >= worte.Length)) {
					if(0 < lastWidth) {
						sb.Append(" ");
					}
					sb.Append(worte[wort]);
					string candidate = sb.ToString();
					System.Drawing.Size dimension = new System.Drawing.Size(10, 20);
					size = System.Windows.Forms.TextRenderer.MeasureText(candidate, font, dimension, System.Windows.Forms.TextFormatFlags.NoPadding);
					// The first word of a line is always accepted, so a word wider than iMaxLength
					// still gets a line of its own instead of looping forever.
					if(size.Width <= iMaxLength || 0 == lastWidth) {
						line = candidate;
						iWidth = size.Width;
					} else {
						if(bInsertLineBreaks) {
							lines.Add(line);
						}
						sCountLines++;

						// Steps back one word so the rejected word is retried at the start of the
						// next line; zeroing size.Width makes lastWidth 0, so that retry gets no
						// leading space.
						wort--;
						sLength = Math.Max(sLength, (short) iWidth);
						size.Width = 0;

						sb = new StringBuilder();
					}
					lastWidth = size.Width;
					wort++;
				}
				// The loop only emits a line when a later word overflows, so the last accumulated
				// line is added and counted here.
				lines.Add(line);
				sCountLines++;
				sLength = Math.Max(sLength, (short) iWidth);
				if(bInsertLineBreaks) {
					result = String.Join(StringMeasurer.LINE_BREAK_CHARACTER, lines);
				}
			} else {
				sLength = (short) size.Width;
				sCountLines = 1;
			}


			return result;
		}
	}
}
