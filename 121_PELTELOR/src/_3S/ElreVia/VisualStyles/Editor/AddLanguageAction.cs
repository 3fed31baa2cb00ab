/*
 * Undoable action that adds a language to the localization resource and to the editor's view
 * model, optionally seeding it with every text of an existing language. DoRedo adds the language
 * and copies the texts, writing each one into the resource, the view node and the refreshed row.
 * DoUndo removes the language by name from both the resource and the view model.
 */
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    internal class AddLanguageAction : AbstractLocalizationControlAction
    {
        string _newLangName;
        string _optCopyTextsFrom;

        internal AddLanguageAction(StyleControlLocalization control, string newLangName, string optCopyTextsFrom)
            : base(control)
        {
            _newLangName = newLangName;
            _optCopyTextsFrom = optCopyTextsFrom;
        }

        protected override void DoUndo()
        {
            Localization.RemoveLanguage(_newLangName);
            LocalizationModel.RemoveLanguage(_newLangName);
        }

        protected override void DoRedo()
        {
            // add to localization resource and view model
            LocalizationLanguage newLanguage = Localization.AddLanguage(_newLangName);
            // AddLanguage returns the view-model column for the new language, and the copied texts
            // are written into that column.
            int insertColumn = LocalizationModel.AddLanguage(_newLangName);

            // optionally copy texts from another language
            if (_optCopyTextsFrom != null)
            {
                // find existing logalization language ("copy texts from")
                LocalizationLanguage sourceLanguage = Fun.Find(lang => lang.Language == _optCopyTextsFrom, Localization.GetAllLanguages());

                // add texts to new resource
                foreach (System.Collections.Generic.KeyValuePair<string, string> entry in sourceLanguage.GetAllTexts())
                {
                    newLanguage.AddText(entry.Key, entry.Value);

                    // add texts to view model and refresh view
                    StyleControlLocalizationNode node = LocalizationModel.FindNodeByKey(entry.Key);
                    node.SetText(insertColumn, entry.Value);
                    LocalizationControl.RefreshNodeByKey(entry.Key);
                }
            }
        }
    }
}
