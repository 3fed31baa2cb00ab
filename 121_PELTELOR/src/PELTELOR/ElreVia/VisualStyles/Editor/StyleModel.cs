using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElemRepository;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	// Style model
	[TypeGuid("{DB613CB4-4201-4cf8-9EA0-CA46EED465CA}")]
	public class StyleModel : IStyleContentModel
	{
		// Read only status
		private bool _readOnly = false;

		// Modified status
		private bool _modified = false;
		
		// Style model data
		private StyleDataModel _dataModel = null;

		// Path of the style file this data is from, may be null
		private string _optPath = null;

		// Optional visualization profile to offer style entries from
		private IRepositoryProfile _optInformationalVisuProfile = null;

		// Notifies of modified changed
		public event EventHandler ModifiedChanged;

		/// <summary>
		/// Initialize style model
		/// </summary>
		/// <param name="bReadOnly">Take a readonly model into account?</param>
		public void Initialize(bool bReadOnly)
		{
			_readOnly = bReadOnly;
		}

		/// <summary>
		/// Load the style model from the specified file
		/// </summary>
		/// <param name="stFile">File to load this model from</param>
		public void Load(string stFile)
		{
			_dataModel = StylesParser.ParseFileToDataModel(stFile);
			_optPath = stFile;
			// The remembered profile is looked up by file path, so it follows the style file and
			// _optPath has to be set first.
			_optInformationalVisuProfile = EditorOptions.GetLastUsedVisualizationProfile(_optPath);
		}

		/// <summary>
		/// Create a new style file at the specified path
		/// </summary>
		/// <param name="path">Style file path</param>
		/// <param name="optVisuProfile">Optional visualization profile supplying initial style entries to choose</param>
		public void CreateNew(string path, string optVisuProfile)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}

			_optPath = path;
			_optInformationalVisuProfile = EditorOptions.GetLastUsedVisualizationProfile(_optPath);

			// GetFileNameWithoutExtension runs twice to strip two extensions, e.g.
			// "Plant.style.xml" becomes "Plant.style" and then "Plant". A name that strips down to
			// empty makes the StyleDataModel constructor throw.
			string stStyleName = Path.GetFileNameWithoutExtension(path);
			stStyleName = Path.GetFileNameWithoutExtension(stStyleName);
			// Name and company both start as the file name, because the constructor rejects empty
			// values for either. A new style always starts at version 1.0.0.0.
			_dataModel = new StyleDataModel(stStyleName, stStyleName, new Version(1, 0, 0, 0), new LocalizationTable());

			// Throws ArgumentException if no profile has this name. By then the path and the empty
			// model are already assigned.
			if (optVisuProfile != null)
			{
				FillFromVisualizationProfile(optVisuProfile);
			}

			// A newly created model counts as modified even without edits, so it still needs a
			// save.
			SetModified();
		}

		/// <summary>
		/// Perform an internal validation of the model
		/// </summary>
		/// <returns>Error message or null if validated successfully</returns>
		public string Validate()
		{
			IEnumerable<ValidationMessage> msgs;
			
			// Needs Load or CreateNew to have run first, because _dataModel is null until then.
			if (!_dataModel.Validate(_optInformationalVisuProfile, out msgs))
			{
				// The ellipsis line appears only above ten messages: eleven messages get " <...>",
				// exactly ten do not.
				bool bMoreMessages = Fun.Count(msgs) > 10;
				IEnumerable<string> trimedMessages = Fun.TakeN(10, Fun.Map<ValidationMessage, string>(msg => msg.Message, msgs));

				StringBuilder sb = new StringBuilder();
				sb.AppendLine(Resources.Strings.ErrorsInStyle);
				sb.AppendLine();

				foreach (string line in trimedMessages)
				{
					sb.AppendLine(" • " + line);
				}
				if (bMoreMessages)
				{
					sb.AppendLine(" <...>");
				}
				
				sb.AppendLine();

                return sb.ToString();
			}

			// Success is null, not an empty string, and DoSave tests for null.
			return null;
		}

		/// <summary>
		/// Save the style model at the specified path
		/// </summary>
		/// <param name="path">Path to save the file at</param>
        public bool Save(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

			// Update this object
            bool bSaved = DoSave(path);
            // This runs after DoSave because DoSave compares the previous _optPath with the target
            // to decide whether images need copying. The path is adopted only when DoSave succeeds.
            if (bSaved)
            {
                _optPath = path;
                SaveVisuProfileToOptions();
            }

            return bSaved;
        }

		/// <summary>
		/// Modified status
		/// </summary>
		public bool Modified
		{
			get { return _modified; }
		}

		/// <summary>
		/// Read only status
		/// </summary>
		public bool ReadOnly
		{
			get { return _readOnly; }
		}

		/// <summary>
		/// Optional informational visualization profile for colors
		/// </summary>
		internal IRepositoryProfile InformationalVisuProfile
		{
			get
			{
				return _optInformationalVisuProfile;
			}
			set
			{
				IRepositoryProfile prevValue = _optInformationalVisuProfile;
				_optInformationalVisuProfile = value;
				// The options are written even when the value is unchanged. The event fires only
				// when the reference actually changes.
				SaveVisuProfileToOptions();

				if (prevValue != _optInformationalVisuProfile)
				{
					RaiseInformationalProfileChanged();
				}
			}
		}

		/// <summary>
		/// Optional file path. May be null.
		/// </summary>
		internal string OptionalFilePath
		{
			get { return _optPath; }
		}

		/// <summary>
		/// Notifies of Saved
		/// </summary>
		internal event EventHandler Saved;

		/// <summary>
		/// The informational profile changed 
		/// </summary>
		internal event EventHandler InformationalProfileChanged;

		/// <summary>
		/// Set modified status
		/// </summary>
		internal void SetModified()
		{
			SetModified(true);
		}

		/// <summary>
		/// Set modified status
		/// </summary>
		/// <param name="bNewModifiedValue">New modified value</param>
		internal void SetModified(bool bNewModifiedValue)
		{
			// The event fires only on a real transition, so repeated SetModified(true) calls raise
			// it once.
			bool bModifiedValueChanged = _modified != bNewModifiedValue;

			_modified = bNewModifiedValue;
			if (bModifiedValueChanged)
			{
				RaiseModifiedChanged();
			}
		}

		/// <summary>
		/// Gets the data model
		/// </summary>
		internal StyleDataModel DataModel
		{
			get { return _dataModel; }
		}

		// Save visu-profile to options so that it is remembered when this style is loaded again
		private void SaveVisuProfileToOptions()
		{
			// A model without a path has nowhere to attach the profile, so nothing is stored for
			// it.
			if (_optPath != null)
			{
				EditorOptions.SetLastUsedVisualizationProfile(
					_optPath,
					_optInformationalVisuProfile != null ? _optInformationalVisuProfile.Profile.Name : null);
			}
		}

		private bool DoSave(string path)
		{
			// Validate and display errors if validation fails
			string stValidationMessage = Validate();
			// A failed validation shows the errors and returns false without writing, and the
			// modified flag stays set.
			if (stValidationMessage != null)
			{
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(stValidationMessage);
                return false;
			}

			// Is there an old path used as base for relative image paths?
			if (_optPath != null)
			{
				// The case-insensitive comparison matches Windows paths. The normalized comparison
				// below also catches the same folder written in different forms.
				if (!Path.GetDirectoryName(_optPath).Equals(Path.GetDirectoryName(path), StringComparison.OrdinalIgnoreCase))
				{
					// The file path changed and we are not saving into the same directory, so copy all relative images to the new place
					string stOldPath = Utilities.NormalizePath(Path.GetDirectoryName(_optPath), true);
					string stNewPath = Utilities.NormalizePath(Path.GetDirectoryName(path), true);
					if (stOldPath != stNewPath)
					{
						CopyAllRelativeImages(stOldPath, stNewPath);
					}
				}
			}

			// Save
            StyleSerializer ss = new StyleSerializer(DataModel, DataModel.Encoding);
            // Encoding may be null, which means autodetection.
            ss.Save(path);

			// Done
            SetModified(false);
			RaiseSaved();

			return true;
		}

		// Copy all relative images to the new path
		private void CopyAllRelativeImages(string oldPath, string newPath)
		{
			foreach (StyleDataEntry entry in _dataModel.Entries)
			{
				if (entry.Type == VisualizationStyleEntryType.Picture)
				{
					VisualizationStyleImage img = entry.Value as VisualizationStyleImage;

					// An image whose relative path equals its full path is not relative and is
					// left where it is.
					if (img != null && img.RelativePath != img.ImageFilePath)
					{
						// Only images stored below the old style folder are copied.
						if (Utilities.IsRelativePathBelow(oldPath, img.ImageFilePath))
						{
							// The relative path is kept, so the entry still resolves from the new
							// folder.
							string stNewFilepath = Path.Combine(newPath, img.RelativePath);
							try
							{
								Directory.CreateDirectory(Path.GetDirectoryName(stNewFilepath));
								// File.Copy does not overwrite, so an existing target lands in the
								// catch and is compared by content.
								File.Copy(img.ImageFilePath, stNewFilepath);
							}
							catch (Exception ex)
							{
								// file exists, are the two image files have the same content?
								if (!Utilities.IsFileContentIdentical(img.ImageFilePath, stNewFilepath))
								{
									// Differing content aborts the save before the style file is
									// written. Images copied earlier in this loop stay in place.
									throw new VisualStylesException(String.Format(Resources.Strings.ImageFileAlreadyExisting, img.ImageFilePath), ex);
								}

								// Otherwise: Identical files in target path, so nothing to worry about
							}
						}
					}
				}
			}
		}

		private void RaiseModifiedChanged()
		{
			if (ModifiedChanged != null)
			{
				ModifiedChanged(this, EventArgs.Empty);
			}
		}

		private void RaiseSaved()
		{
			if (Saved != null)
			{
				Saved(this, EventArgs.Empty);
			}
		}

		private void RaiseInformationalProfileChanged()
		{
			if (InformationalProfileChanged != null)
			{
				InformationalProfileChanged(this, EventArgs.Empty);
			}
		}

		// Fill "dataModel" from the visu-profile with the specified name
		private void FillFromVisualizationProfile(string profileName)
		{
			IRepositoryProfile profile = Utilities.FindVisuProfileByName(profileName);

			if (profile == null)
			{
				throw new ArgumentException("Visualizationprofile \"" + profileName + "\" not found", "profileName");
			}

			// Names already added. An entry referenced by several elements, or in several lists,
			// is added only once.
			HashSet<string> entries = new HashSet<string>();

			// walk through all elements of the visu-profile
		    foreach (var o in profile.Content.Elements)
		    {
		        IVisualElementIdentification5 element = o as IVisualElementIdentification5;

		        if (element != null)
		        {
		            StyleEntriesVisualElementAttributesEvaluator evaluator = new StyleEntriesVisualElementAttributesEvaluator();

		            evaluator.Initialize(element);

		            // collect required and optional style-entries, add them to "_dataModel.Entries" with default values if possible
		            List<IReferencedStyleEntry> required = new List<IReferencedStyleEntry>();
		            required.AddRange(evaluator.AllRequiredStyleEntries());
		            required.AddRange(evaluator.AllRecommendedStyleEntries());
		            // The order matters, because the first reference to a name decides its type
		            // and default. Required entries win over recommended entries, and those win
		            // over initializations.
		            required.AddRange(evaluator.GetStyleInitializations());

		            foreach (IReferencedStyleEntry reference in required)
		            {
		                if (!entries.Contains(reference.StyleEntryName))
		                {
		                    object defaultValue = null;
		                    IReferencedStyleEntryWithValue agreeingReference = reference as IReferencedStyleEntryWithValue;
		                    
		                    if (agreeingReference != null && agreeingReference.DefaultValue != null)
		                    {
		                        // Integer defaults are stored as text because CheckValue requires
		                        // strings for these types and validation parses them from strings.
		                        if (reference.Type == VisualizationStyleEntryType.DInt || reference.Type == VisualizationStyleEntryType.UDint)
		                        {
		                            defaultValue = agreeingReference.DefaultValueAsString;
		                        }
		                        else
		                        {
		                            defaultValue = agreeingReference.DefaultValue;
		                        }
		                    }

		                    if (defaultValue == null)
		                    {
		                        // GetDefaultValue throws for types it has no case for.
		                        defaultValue = StyleDataModel.GetDefaultValue(reference.Type);
		                    }

		                    _dataModel.AddEntry(
		                        reference.StyleEntryName,
		                        reference.Type,
		                        defaultValue,
		                        string.Empty,
		                        new string[0]);

		                    entries.Add(reference.StyleEntryName);
		                }
		            }
		        }
		    }

		    // add an English language, copying all default values
		    {
		        // Runs after all entries are seeded, so every entry gets an English text equal to
		        // its own name.
		        LocalizationLanguage enLanguage = _dataModel.Localization.AddLanguage("en");
		        foreach (StyleDataEntry entry in _dataModel.Entries)
		        {
		            enLanguage.AddText(entry.Name, entry.Name);
		        }
		    }
		}
	}
}
