/*
 * Undoable deletion of a key from every language and from the view model. Redo records each
 * language's text in language order, storing a missing text as "", and then removes the key. Undo
 * re-adds only the non-empty texts, rebuilds the node from the same array, and resorts the view.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    internal class RemoveLocalizationAction : AbstractLocalizationControlAction
    {
        string _keyToRemove;
        string[] _languageTextsRemoved;

        internal RemoveLocalizationAction(StyleControlLocalization control, string key)
            : base(control)
        {
            this._keyToRemove = key;
        }

        protected override void DoRedo()
        {
            // memorize texts for undo
            List<string> buffer = new List<string>();
            foreach (LocalizationLanguage lang in Localization.GetAllLanguages())
            {
                string temp = lang.GetText(_keyToRemove);
                // Null becomes "", so the array keeps exactly one entry per language and undo can
                // tell which languages had no text.
                buffer.Add(temp == null ? string.Empty : temp);

                // remove from localization language
                lang.RemoveByKey(_keyToRemove);
            }

            // remove node from UI model
            _languageTextsRemoved = buffer.ToArray();
            LocalizationModel.RemoveNodeByKey(_keyToRemove);
        }

        protected override void DoUndo()
        {
            int i = 0;
            // Index i assumes GetAllLanguages returns the same languages in the same order as
            // during redo.
            foreach (LocalizationLanguage lang in Localization.GetAllLanguages())
            {
                if (_languageTextsRemoved[i] != string.Empty)
                    lang.AddText(_keyToRemove, _languageTextsRemoved[i]);
                i++;
            }

            LocalizationModel.AddNode(new StyleControlLocalizationNode(LocalizationModel, _keyToRemove, _languageTextsRemoved));
            LocalizationControl.TriggerResortModel();
        }
    }
}
