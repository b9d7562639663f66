/*
 * Holds fixed attestation data: two multiple-choice questions with two choices each, and one
 * survey that links question 1. The data is exposed as sync packages whose Updates are the shared
 * static arrays. The dates are computed from DateTime.Now once, when the class is first used, so
 * they stay the same for the life of the process.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Attestation;

namespace VelraNia.Mobile.WebApi.MockApi.Attestation
{
  internal class MockDataForAttestationApi
  {
    private static QuestionModel[] _questionModels = new[]
    {
      new QuestionModel
      {
        // Choice ids run on across questions (1-2 here, 3-4 on the second question), while Order
        // restarts at 1 for each question. Each QuestionId matches the Id of the question that
        // owns it.
        Choices = new List<ChoiceModel>
        {
          new ChoiceModel
          {
            Id = 1,
            DisplayText = "Option 1",
            Order = 1,
            QuestionId = 1
          },
          new ChoiceModel
          {
            Id = 2,
            DisplayText = "Option 2",
            Order = 2,
            QuestionId = 1
          }
        },
        Id = 1,
        ResponseType = QuestionResponseType.MultipleChoice,
        DisplayText = "What do you think is UI test For?",
        DateCreated = DateTime.Now.AddDays(-5),
        DateUpdated = DateTime.Now.AddDays(-4),
      },
      new QuestionModel
      {
        Choices = new List<ChoiceModel>
        {
          new ChoiceModel
          {
            Id = 3,
            DisplayText = "Option 1",
            Order = 1,
            QuestionId = 2
          },
          new ChoiceModel
          {
            Id = 4,
            DisplayText = "Option 2",
            Order = 2,
            QuestionId = 2
          }
        },
        Id = 2,
        ResponseType = QuestionResponseType.MultipleChoice,
        DisplayText = "What do you think is Mock Api for?",
        DateCreated = DateTime.Now.AddDays(-3),
        DateUpdated = DateTime.Now.AddDays(-2),
      },
    };

    private static SurveyModel[] _surveyModels = new[]
    {
      new SurveyModel()
      {
        // The survey reaches only question 1 through QuestionLinks, and that answer is required;
        // question 2 comes only through the question package.
        AssignedToEveryone = true,
        DateCreated = DateTime.Now.AddDays(-5),
        DateUpdated = DateTime.Now.AddDays(-4),
        GroupLinks = new List<int> { 1 },
        JobLinks = new List<int> { 1 },
        SurveyId = 1,
        QuestionLinks = new List<SurveyQuestionModel>
        {
          new SurveyQuestionModel
          {
            IsResponseRequired = true,
            Order = 1,
            QuestionId = 1
          },
        }
      }
    };

    /// <summary>
    /// Only Updates is set, so the other package members keep their default values.
    /// </summary>
    internal static SyncPackage<QuestionModel> GetQuestionSyncPackage() => new SyncPackage<QuestionModel>
    {
      Updates = _questionModels,
    };

    internal static SyncPackage<SurveyModel> GetSurveySyncPackage() => new SyncPackage<SurveyModel>
    {
      Updates = _surveyModels,
    };
  }
}
