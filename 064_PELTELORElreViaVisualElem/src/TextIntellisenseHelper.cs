/*
 * Keeps a set of default-language texts read from a text list file and offers them as completion
 * entries. The texts live in a static hashtable that UpdateTextDatabase replaces as a whole. A
 * reload happens when StandardTextFile receives a new path and, through a FileSystemWatcher, when
 * the file is written. Each completion call first assigns the configured path, then returns one
 * entry per distinct text with the shared icon and an empty description. Instances come from
 * Singleton; constructing one directly after that throws.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms ;

namespace PELTELOR.ElreVia.VisualElem
{
	public class TextIntellisenseHelper
	{
		private static System.Collections.Hashtable s_ht = new System.Collections.Hashtable();
		private static FileSystemWatcher fsw = null;
		/// <summary>
		/// Set while a load runs, so watcher events that arrive meanwhile do not start another
		/// load.
		/// </summary>
		private bool InUpdate = false;

		private static TextIntellisenseHelper s_singleton = null;

		public TextIntellisenseHelper()
		{
			if (s_singleton != null)
				throw new System.InvalidOperationException("This constructor is for internal use only. Please use the TextIntellisenseHelper.Singleton property instead.");		
			
			s_TextListIcon = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.TextListSmall.ico");
		}

		private static System.Drawing.Icon s_TextListIcon = null;
		
		private static String s_stStandardTextFile;

		public void _fsw_Changed(object sender, System.IO.FileSystemEventArgs e)
		{
			if (!InUpdate)
				UpdateTextDatabase (false);
		}

		private void UpdateTextDatabase (bool bRegisterFileSystemWatcher)
		{
			InUpdate = true;

			if (bRegisterFileSystemWatcher)
			{
				// Detaches and disposes any existing watcher before a new one is created for the
				// new path.
				if (fsw != null)
				{
					fsw.EnableRaisingEvents = false;
					fsw.Changed -= new System.IO.FileSystemEventHandler(this._fsw_Changed);
					fsw.Dispose();
					fsw = null;
				}
				try
				{
					fsw = new System.IO.FileSystemWatcher (System.IO.Path.GetDirectoryName(s_stStandardTextFile), System.IO.Path.GetFileName(s_stStandardTextFile));
					fsw.NotifyFilter = System.IO.NotifyFilters.LastWrite;
					fsw.Changed += new System.IO.FileSystemEventHandler(this._fsw_Changed);
					fsw.EnableRaisingEvents = true;
				}
				catch (System.ArgumentException)
				{
					// An invalid directory leaves the file unwatched; the load below still runs.
					fsw = null;
				}
			}

			// The old texts are replaced by those read here. A failure part way keeps only the lines
			// read before it.
			System.Collections.Hashtable ht = new System.Collections.Hashtable();
			try
			{
				using (FileStream textStream = new FileStream(s_stStandardTextFile, FileMode.Open, FileAccess.Read))
				{
				if (textStream != null)
				{
					StreamReader reader = new StreamReader(textStream, System.Text.Encoding.Default);

					char [] splitChars = { '\t' };

					// first line with headers
					String stLine = reader.ReadLine();
					String [] arrHeaders = stLine.Split(splitChars);

					// When the header has no tab, the character after "TextList" (index 8) or
					// after "Id" (index 2) is used as the separator instead.
					if ( ( arrHeaders.Length < 2 ) && stLine.StartsWith ( "TextList" ) )
					{
						// first is a TextList sign.
						splitChars[0] = stLine [ 8 ] ;
						arrHeaders = stLine.Split(splitChars);
					}

					if ( ( arrHeaders.Length < 2 ) && ( stLine.StartsWith ( "Id" ) || stLine.StartsWith ( "ID" ) ) )
					{
						// first is an Id column.
						splitChars[0] = stLine [ 2 ] ;
						arrHeaders = stLine.Split(splitChars);
					}
					
					// Column 2 holds the texts unless a header reads "Default" in any letter case.
					int defaultTextColumn = 2;
					// search the corresponding column which stands for the deafult language text
					for (int i = 0; i < arrHeaders.Length; i++)
					{
						if (String.Compare(arrHeaders[i], "Default", StringComparison.OrdinalIgnoreCase) == 0)
						{
							defaultTextColumn = i;
							break;
						}
					}
					String s = reader.ReadLine();
					// Reading stops at the first empty line or at the end of the file. Each text
					// is both key and value, so duplicates collapse into one entry.
					while (!String.IsNullOrEmpty(s))
					{
						String[] fields = s.Split(splitChars);
						String t = fields[defaultTextColumn];
						ht[t] = t;
						s = reader.ReadLine();
					}
				}
				}
			}
			catch (System.Exception)
			{
			}
			s_ht = ht;
			
			InUpdate = false;
		}
		
		public void TextIntellisenseCallbackHelper ( string stAccessPath, 
		                                                out System.Drawing.Icon[] icons, 
		                                                out string[] texts, 
		                                                out string[] descriptions,
	                                                out bool bIncludeKeywordsIfAppropriate,
	                                                int nProjectHandle,
	                                                Guid gdObject)
	{
	    bool bSuppressKeywords = false;
	    // Keywords are never included.
	    bIncludeKeywordsIfAppropriate = bSuppressKeywords;
		icons = null;
		texts = null;
		descriptions = null;
	    
		this.StandardTextFile = OptionHelper.StandardTextFile;

		// The local reference keeps the enumeration on one table, even if a reload replaces s_ht
		// meanwhile.
		System.Collections.Hashtable ht = s_ht;
		int iEntryCount = ht.Count;
		int i = 0;
		icons = new System.Drawing.Icon[ iEntryCount ];
		texts = new String[ iEntryCount ];
		descriptions = new String[ iEntryCount ];

		String stText = String.Empty;
	    foreach (System.Collections.DictionaryEntry de in ht )
	    {
			stText = (String)de.Key;
			icons [ i ] = s_TextListIcon;
			texts [ i ] = stText;
			descriptions [ i ] = String.Empty;

	    	i++;
		}
		}

		public String StandardTextFile
		{
			get
			{
				return s_stStandardTextFile;
			}
			set
			{
				// Reloads and re-creates the watcher only when no path is stored yet or the new
				// path differs in a case-sensitive comparison.
				if (String.IsNullOrEmpty(s_stStandardTextFile) || String.Compare(s_stStandardTextFile, value, false) != 0)
				{
					s_stStandardTextFile = value;

					UpdateTextDatabase (true);
				}
			}
		}
		
		public static TextIntellisenseHelper Singleton
		{
			get
			{
				if (s_singleton == null)
				{
					TextIntellisenseHelper inst = new TextIntellisenseHelper();
					s_singleton = inst;
				}
				return s_singleton;
			}
		}
	}
}
