using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Attestation;

namespace VelraNia.Mobile.Services.Attestation
{
    public interface IAttestationService
    {
        /// <summary>
        /// Questions depend on the clock event and the switching flag. Each Synchronize method
        /// takes one kind of sync package.
        /// </summary>
        IReadOnlyCollection<SurveyQuestion> GetQuestions(ClockEvent clockEvent, bool switching);
        bool SynchronizeSurveys(SyncPackage<SurveyModel> syncPackage);
        bool SynchronizeQuestions(SyncPackage<QuestionModel> syncPackage);
    }
}
