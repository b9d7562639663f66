/*
 * Language settings contract that separates LanguageChanged from LanguageConfirmed. ConfirmChoice
 * returns a Task, so callers can await it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.UI.Settings.Language.Models;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Settings.Language
{
    public interface ILanguageSettingsView : IView
    {
        IObservable<LanguageOption> LanguageChanged { get; }

        IObservable<LanguageOption> LanguageConfirmed { get; }

        void LoadData(IEnumerable<LanguageOption> languageList);

        Task ConfirmChoice(LanguageOption languageOption);

        void ReloadView();
    }
}
