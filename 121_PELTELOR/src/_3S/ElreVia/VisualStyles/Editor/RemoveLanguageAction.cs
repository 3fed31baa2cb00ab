/*
 * Undoable removal of a language. Redo copies all of the language's key/text pairs into a fresh
 * dictionary and then removes the language from the resource and the view model. Undo re-adds the
 * language and writes the saved texts back into both, refreshing each row. Undo relies on the
 * dictionary filled by the most recent Redo.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    internal class RemoveLanguageAction : AbstractLocalizationControlAction
    {
        string _language;
        Dictionary<string, string> _dictTexts;

        internal RemoveLanguageAction(StyleControlLocalization control, string language)
            : base(control)
        {
            _language = language;
        }

        protected override void DoUndo()
        {
            // re-add language
            LocalizationLanguage lang = Localization.AddLanguage(_language);
            // Restored texts go into whatever column AddLanguage returns, not into a remembered
            // index.
            int column = LocalizationModel.AddLanguage(_language);

            // re-add texts to new resource
            foreach (KeyValuePair<string, string> entry in _dictTexts)
            {
                lang.AddText(entry.Key, entry.Value);

                // re-add texts to view model and refresh view
                StyleControlLocalizationNode node = LocalizationModel.FindNodeByKey(entry.Key);
                node.SetText(column, entry.Value);
                LocalizationControl.RefreshNodeByKey(entry.Key);
            }
        }

        protected override void DoRedo()
        {
            // remember texts
            LocalizationLanguage lang = Fun.Find(test => test.Language == _language, Localization.GetAllLanguages());
            _dictTexts = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> entry in lang.GetAllTexts())
                _dictTexts.Add(entry.Key, entry.Value);

            // remove language
            Localization.RemoveLanguage(_language);
            LocalizationModel.RemoveLanguage(_language);
        }
    }
}
