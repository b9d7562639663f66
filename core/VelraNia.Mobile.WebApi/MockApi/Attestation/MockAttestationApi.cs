/*
 * Implements IAttestationApi without any network call. It ignores the last sync time and returns
 * the fixed question and survey packages from MockDataForAttestationApi as already-completed
 * tasks.
 */
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Attestation;

namespace VelraNia.Mobile.WebApi.MockApi.Attestation
{
  public class MockAttestationApi : IAttestationApi
  {
    public Task<SyncPackage<QuestionModel>> GetQuestionSyncPackage(DateTime lastSync) =>
      Task.FromResult(MockDataForAttestationApi.GetQuestionSyncPackage());

    public Task<SyncPackage<SurveyModel>> GetSurveySyncPackage(DateTime lastSync) =>
      Task.FromResult(MockDataForAttestationApi.GetSurveySyncPackage());
  }
}
