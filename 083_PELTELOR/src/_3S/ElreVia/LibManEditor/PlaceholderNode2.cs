using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor
{
    // Represents one row of data in the placeholder table used on the library manager's references tab.
    internal class PlaceholderNode2 : ITreeTableNode
    {
        // ----- public constructors:

        public PlaceholderNode2(PlaceholderModel2 model, string name, string redirection, string resolutionWithoutRedirection, string resolutionInfo)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            this.Model = model;
            this.Name = name;
            this.InitialRedirection = redirection;
            this.CurrentRedirection = redirection;
            this.ResolutionWithoutRedirection = resolutionWithoutRedirection;
            // A null hint becomes an empty string, so GetResolutionInfoText never returns null
            // while there is no redirection.
            this.ResolutionInfo = (resolutionInfo ?? string.Empty);
        }


        // ----- public properties:

        /// <summary>
        /// Gets whether <see cref="CurrentRedirection"/> is different from the initial redirection. 
        /// </summary>
        public bool Changed
        {
            get
            {
                // Plain string comparison: restoring the initial redirection, or resetting one
                // that started as null, reads as unchanged.
                return this.CurrentRedirection != this.InitialRedirection;
            }
        }

        /// <summary>
        /// Gets whether this placeholder is flagged as NotRequried, i.e. it has no reference and no redirection.
        /// </summary>
        public bool NotRequired
        {
            get
            {
                // Only an empty string counts here. A null resolution without a redirection is not
                // flagged and shows as an empty cell instead.
                return (CurrentRedirection == null && ResolutionWithoutRedirection == string.Empty);
            }
        }


        #region ITreeTableNode Members

        public int ChildCount
        {
            get
            {
                // this node does not have any children
                return 0;
            }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            // This node never has children, so every index is out of range.
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public object GetValue(int nColumnIndex)
        {
            if (nColumnIndex == 0)
            {
                // placeholder name
                return this.Name;
            }
            else if (nColumnIndex == 1)
            {
                // resolution
                if (this.NotRequired)
                {
                    return Strings.NotRequired;
                }
                // A redirection always wins over the unredirected resolution. With neither, the
                // cell is empty.
                return this.CurrentRedirection ?? this.ResolutionWithoutRedirection ?? string.Empty;
            }
            else if (nColumnIndex == 2)
            {
                // hint
                return GetResolutionInfoText();
            }

            throw new ArgumentOutOfRangeException("nColumnIndex");
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public bool IsEditable(int nColumnIndex)
        {
            // only the resolution is editable
            return nColumnIndex == 1;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // Column 1 is reported editable, but the redirection changes only through
            // SetRedirection and ResetRedirection.
            throw new NotSupportedException();
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            throw new ArgumentOutOfRangeException("nIndex1");
        }

        #endregion


        public PlaceholderNode2Actions GetActions()
        {
            var result = new PlaceholderNode2Actions();

            // Reset is offered only when removing the redirection leaves a non-blank resolution to
            // fall back to.
            if (this.CurrentRedirection != null && !string.IsNullOrWhiteSpace(this.ResolutionWithoutRedirection))
            {
                result.Reset = this.ResolutionWithoutRedirection;
            }

            // This is the displayed text, so it may be a redirection rather than a real resolution.
            // The localized not-required text is not taken.
            var currentResolution = this.NotRequired ? null : (string)GetValue(1);
            if (!string.IsNullOrWhiteSpace(currentResolution))
            {
                // we are in the redirection tab of the library manager
                var otherVersions = new HashSet<Version>();

                string title;
                AbstractVersion v1;
                string company;
                // If the text does not parse, no versions are collected and OtherVersions ends up
                // as an empty array.
                if (Common.ParseDisplayName(currentResolution, out title, out v1, out company))
                {
                    foreach (var lib in Common.ManagedLibraryMgr.GetAllLibraries(true))
                    {
                        // A library whose display name cannot be parsed or compared is skipped
                        // instead of aborting the whole list.
                        try
                        {
                            string title2;
                            AbstractVersion v2;
                            string company2;
                            // Same title and company ignoring case, exact versions only, and never
                            // the version already shown. The set drops libraries listed twice with
                            // the same version.
                            if (Common.ParseDisplayName(lib.DisplayName, out title2, out v2, out company2)
                                && string.Equals(title, title2, StringComparison.OrdinalIgnoreCase)
                                && string.Equals(company, company2, StringComparison.OrdinalIgnoreCase)
                                && v2 is ExactVersion
                                && !AreVersionsEqual(v1, v2))
                            {
                                otherVersions.Add(((ExactVersion)v2).ToVersion());
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }

                result.Title = title;
                result.Company = company;
                result.OtherVersions = otherVersions.ToArray();
                Array.Sort(result.OtherVersions);
                Array.Reverse(result.OtherVersions);
            }
            else
            {
                // we are in the referenced libraries tab of the library manager

                result.Candidates = Common.FindNewestCandidatesForPlaceholder(Name);
            }

            return result;
        }

        /// <summary>
        /// Removes the redirection of this row. Calling this method can be undone by assigning a new resolution/redirection.
        /// </summary>
        public void ResetRedirection()
        {
            this.CurrentRedirection = null;
            // The view must be told, since the resolution cell, the hint and the bold font all
            // depend on CurrentRedirection.
            Model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
        }

        /// <summary>
        /// Assigns a new display name as resolution/redirection.
        /// </summary>
        /// <param name="displayName">
        /// The new resolution/redirection given as a display name in the form "title: company, version. context".
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="displayName"/> is a null reference.
        /// </exception>
        public void SetRedirection(string displayName)
        {
            if (displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }

            this.CurrentRedirection = displayName;
            // Any non-null string is accepted without parsing, including an empty one.
            Model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
        }

        /// <summary>
        /// Gets a string informing the user why this row ended up in the library manager.
        /// </summary>
        public string GetResolutionInfoText()
        {
            // An empty unredirected resolution is not null, so with a redirection it takes the
            // last branch.
            if (CurrentRedirection == null)
            {
                return this.ResolutionInfo;
            }
            else if (ResolutionWithoutRedirection == null)
            {
                return Strings.ResolutionInfoUser;
            }
            else
            {
                return Strings.ResolutionInfoRedirection;
            }
        }


        // ----- private properties:

        private PlaceholderModel2 Model
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the name of the placeholder.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the redirection set in the project (maybe <b>null</b>).
        /// </summary>
        private string InitialRedirection
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the redirection as in this moment (maybe <b>null</b>). This will written to the project
        /// as soon as the user clicks on the OK button of the library manager.
        /// </summary>
        public string CurrentRedirection
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the resolution used by the project when redirections are ignored.
        /// </summary>
        private string ResolutionWithoutRedirection
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the resolution information tooltip as transfered to the constructor.
        /// </summary>
        private string ResolutionInfo
        {
            get;
            set;
        }


        // ----- private methods:

        private static bool AreVersionsEqual(AbstractVersion v1, AbstractVersion v2)
        {
            // Null equals only null, and different runtime types never match. Two exact versions
            // compare by version value; any other two versions of the same type count as equal.
            if (v1 == null)
            {
                return (v2 == null);
            }
            else if (v2 == null)
            {
                return false;
            }

            var type = v1.GetType();
            if (type != v2.GetType())
            {
                return false;
            }
            else if (v1 is ExactVersion)
            {
                return ((ExactVersion)v1).ToVersion() == ((ExactVersion)v2).ToVersion();
            }

            return true;
        }
    }
}
