/*
 * Collects per-element change descriptions declared in a visual element's signature and keeps
 * adding them to one list across calls. After the argument checks, the signature is wrapped, its
 * update attribute is read and split into NAME:VERSION entries, and each entry becomes a change
 * description tagged with the library title, vendor and the element's type name. A malformed
 * entry, or a version newer than the library, throws. Entries added earlier in the same call stay
 * in the list.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    public class VisualElementUpdatesHelper
    {
        #region public interface
        
        public void AddUpdatesFromSignature(string stLibTitle, string stLibCompany, Version versionLib, ISignature signElement)
        {
            if (stLibTitle == null)
            {
                throw new ArgumentNullException("stLibTitle");
            }
            if (stLibTitle.Length == 0)
            {
                throw new ArgumentException("stLibTitle");
            }
            if (stLibCompany == null)
            {
                throw new ArgumentNullException("stLibCompany");
            }
            if (stLibCompany.Length == 0)
            {
                throw new ArgumentException("stLibCompany");
            }
            if (versionLib == null)
            {
                throw new ArgumentNullException("versionLib");
            }
            if (signElement == null)
            {
                throw new ArgumentNullException("signElement");
            }
            VisualElementSignatureWrapper wrap = new VisualElementSignatureWrapper(signElement);
            if (!wrap.Valid)
            {
                throw new ArgumentException("invalid visual element signature", "signElement");
            }
            string stUpdates = wrap.VisualElementUpdateAttributeValue;
            // A missing attribute means there are no updates. An empty string is not caught here:
            // it fails below, because splitting it yields one entry that has no colon.
            if (stUpdates == null) return;

            // the entry is composed like OLD_UPDATER:VERSION;OLD_UPDATER2:VERSION2;...
            String[] allChangesArr = stUpdates.Split(new char[] { ';' });

            foreach (String curChangeEntry in allChangesArr)
            {
                // Each entry needs exactly one colon. "A:1.0" splits into two parts, while "A",
                // "A:1:2" or the empty piece left by a trailing ';' throws.
                String[] arr = curChangeEntry.Split(new char[] { ':' });
                if (arr.Length != 2)
                {
                    // invalid format
                    throw new InvalidVisuElementUpdateAttibuteException(Strings.TooFewParameters);
                }
                String stName = arr[0];
                try
                {
                    Version versionChange = new Version(arr[1]);
                    // Versions compare numerically by component. With a library at 3.5, "X:3.10"
                    // is rejected because 3.10 > 3.5, while "X:3.4.2" passes.
                    if (versionChange > versionLib)
                    {
                        // the profile depends on the library feature introduced in some
                        // version newer than the library itself. Since the library cannot
                        // be newer than the plugin, we have a dependency problem.
                        throw new InvalidVisuElementUpdateAttibuteException(Strings.VersionExceedingLibversion);
                    }
                    m_lstUpdates.Add(new ProfileSwitchElementChangeDescription(stName, stLibTitle, stLibCompany, versionChange, wrap.TypeName));
                }
                catch (InvalidVisuElementUpdateAttibuteException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new InvalidVisuElementUpdateAttibuteException(e);
                }
            }
        }
        
        public ICollection<ProfileSwitchElementChangeDescription> ResultingElementUpdates
        {
            get
            {
                // Returns the live list, not a copy, so later calls and any changes made by the
                // caller show up in it.
                return m_lstUpdates;
            }
        }
        #endregion
        
        private List<ProfileSwitchElementChangeDescription> m_lstUpdates = new List<ProfileSwitchElementChangeDescription>();
    }
}
