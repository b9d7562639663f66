/*
 * Contract for fetching survey and question sync packages, each limited by the caller's last sync
 * time.
 */
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Attestation;

namespace VelraNia.Mobile.WebApi
{
  public interface IAttestationApi
  {
    Task<SyncPackage<SurveyModel>> GetSurveySyncPackage(DateTime lastSync);
    Task<SyncPackage<QuestionModel>> GetQuestionSyncPackage(DateTime lastSync);
  }
}
