/*
 * Undoable insertion of a new key with one text per language. Redo rejects a duplicate key, adds
 * the non-empty texts to the languages by position, adds a view node, clears the empty row and
 * resorts the view. Undo removes the key everywhere and can refill the empty row with the same
 * texts. The Redo override returns the key to the caller.
 */
using PELTELOR.ElreVia.VisualStyles.Resources;
using System;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    internal class InsertLocalizationAction : AbstractLocalizationControlAction
    {
        string _newKey;
        string[] _languageTexts;
        bool _fillEmptyNodeOnUndo;

        internal InsertLocalizationAction(StyleControlLocalization control, string newKey, string[] languageTexts, bool fillEmptyNodeOnUndo)
            : base(control)
        {
            this._newKey = newKey;
            // The texts are cloned so that later changes to the caller's array do not alter what
            // redo and undo replay.
            this._languageTexts = (string[])languageTexts.Clone();
            this._fillEmptyNodeOnUndo = fillEmptyNodeOnUndo;
        }

        public override object Redo()
        {
            base.Redo();
            return _newKey;
        }

        protected override void DoRedo()
        {
            // The duplicate check runs before any change, so the exception leaves both the
            // resource and the view model untouched.
            if (DoesAnyLanguageContainText(_newKey) || DoesViewModelContainText(_newKey))
                throw new InvalidOperationException(string.Format(Strings.DuplicateTexts, _newKey));

            // add to localization language
            int i = 0;
            // _languageTexts[i] is paired with the i-th language, so the array needs at least one
            // entry per language. Empty strings are skipped, so that language stores no entry for
            // the key.
            foreach (LocalizationLanguage lang in Localization.GetAllLanguages())
            {
                if (_languageTexts[i] != string.Empty)
                    lang.AddText(_newKey, _languageTexts[i]);
                i++;
            }

            LocalizationModel.AddNode(new StyleControlLocalizationNode(LocalizationModel, _newKey, _languageTexts));
            LocalizationModel.ClearEmptyNode();

            LocalizationControl.TriggerResortModel();
            LocalizationControl.RefreshNodeByKeyAndFocus(_newKey, 0);
        }

        protected override void DoUndo()
        {
            // remove from all localization languages
            foreach (LocalizationLanguage lang in Localization.GetAllLanguages())
                lang.RemoveByKey(_newKey);
            LocalizationModel.RemoveNodeByKey(_newKey);
            // With the flag set, undo puts the texts back into the empty row instead of discarding
            // them.
            if (_fillEmptyNodeOnUndo)
                LocalizationModel.FillEmptyNode(_languageTexts);

            // note: no need to resort, so refresh should be sufficient
            LocalizationControl.RefreshNodeByKeyAndFocus(string.Empty, 0);
        }
    }
}
