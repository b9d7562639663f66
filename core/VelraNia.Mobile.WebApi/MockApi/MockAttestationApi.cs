/*
 * Feeds survey and question sync from a fixed data set. Both calls ignore lastSync and return a
 * package whose Updates is the whole static array, so every sync looks like a full refresh. The
 * arrays are built once, when MockDataForAttestationApi is first used, and the same instances go
 * out on each call. Only Updates is set on the package; its other members keep their defaults.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Attestation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockAttestationApi : IAttestationApi
    {
        public Task<SyncPackage<SurveyModel>> GetSurveySyncPackage(DateTime lastSync)
        {
            return Task.FromResult(MockDataForAttestationApi.GetSurveySyncPackage());
        }

        public Task<SyncPackage<QuestionModel>> GetQuestionSyncPackage(DateTime lastSync)
        {
            return Task.FromResult(MockDataForAttestationApi.GetQuestionSyncPackage());
        }
    }

    internal static class MockDataForAttestationApi
    {
        /// <summary>
        /// Each choice's QuestionId matches the Id of its parent question. Choice Ids run from 1 to
        /// 4 across both questions, so none repeat.
        /// </summary>
        private static readonly QuestionModel[] QuestionModels = new[]
        {
            new QuestionModel
            {
                // Dates are offsets from the clock at type initialization; this question, for
                // example, was created five days and updated four days before that moment. For
                // both questions DateUpdated therefore comes after DateCreated.
                Id = 1,
                DisplayText = "What do you think is UI test For?",
                ResponseType = QuestionResponseType.SelectSingle,
                Choices = new List<ChoiceModel>
                {
                    new ChoiceModel
                    {
                        // Order starts again at 1 within each question rather than running across
                        // the whole array.
                        Id = 1,
                        QuestionId = 1,
                        DisplayText = "Option 1",
                        Order = 1
                    },
                    new ChoiceModel
                    {
                        Id = 2,
                        QuestionId = 1,
                        DisplayText = "Option 2",
                        Order = 2
                    }
                },
                DateCreated = DateTime.UtcNow.AddDays(-5),
                DateUpdated = DateTime.UtcNow.AddDays(-4),
                DateDeleted = null
            },
            new QuestionModel
            {
                Id = 2,
                DisplayText = "What do you think is Mock Api for?",
                ResponseType = QuestionResponseType.SelectSingle,
                Choices = new List<ChoiceModel>
                {
                    new ChoiceModel
                    {
                        Id = 3,
                        QuestionId = 2,
                        DisplayText = "Option 1",
                        Order = 1
                    },
                    new ChoiceModel
                    {
                        Id = 4,
                        QuestionId = 2,
                        DisplayText = "Option 2",
                        Order = 2
                    }
                },
                DateCreated = DateTime.UtcNow.AddDays(-3),
                DateUpdated = DateTime.UtcNow.AddDays(-2),
                DateDeleted = null
            }
        };
        /// <summary>
        /// The single survey links only question 1, so question 2 reaches the client without
        /// belonging to any survey. The ids in JobLinks and GroupLinks are plain numbers with no
        /// matching data in this class.
        /// </summary>
        private static readonly SurveyModel[] SurveyModels = new[]
        {
            new SurveyModel
            {
                SurveyId = 1,
                AssignedToEveryone = true,
                DisplayOnSwitch = false,
                QuestionLinks = new List<SurveyQuestionModel>
                {
                    new SurveyQuestionModel
                    {
                        QuestionId = 1,
                        IsResponseRequired = true,
                        Order = 1
                    }
                },
                JobLinks = new List<int>
                {
                    1
                },
                GroupLinks = new List<int>
                {
                    1
                },
                DateCreated = DateTime.UtcNow.AddDays(-5),
                DateUpdated = DateTime.UtcNow.AddDays(-4),
                DateDeleted = null
            }
        };

        internal static SyncPackage<QuestionModel> GetQuestionSyncPackage()
        {
            // Updates is given the array itself, not a copy, so a caller that casts it back and
            // edits it changes the data for later calls.
            return new SyncPackage<QuestionModel> { Updates = QuestionModels };
        }

        internal static SyncPackage<SurveyModel> GetSurveySyncPackage()
        {
            return new SyncPackage<SurveyModel> { Updates = SurveyModels};
        }
    }

}
