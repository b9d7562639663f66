/*
 * Retrieves sync packages of surveys and of questions from the v2 attestation route. Each call
 * sends the caller's last sync time as a query parameter and hands the request and deserialization
 * to the injected IWebApi, which is the only state the class holds.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Attestation;

namespace VelraNia.Mobile.WebApi
{
    public class AttestationApi : IAttestationApi
    {
        private const string V2_ROUTE = "api/mobile/v2/attestation";
        private readonly IWebApi _webApi;

        #region Constructors

        public AttestationApi(IWebApi webApi)
        {
            _webApi = webApi;
        }
        #endregion

        public Task<SyncPackage<SurveyModel>> GetSurveySyncPackage(DateTime lastSync)
        {
            // Invariant culture keeps the date format independent of the device locale, and
            // EscapeDataString percent-encodes its slashes, space and colons so the value stays a
            // single query parameter.
            var date = Uri.EscapeDataString(lastSync.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var route = $"{V2_ROUTE}/surveys/syncpackage?LastSync={date}";

            return _webApi.GetAsync<SyncPackage<SurveyModel>>(route);
        }
        public Task<SyncPackage<QuestionModel>> GetQuestionSyncPackage(DateTime lastSync)
        {
            var date = Uri.EscapeDataString(lastSync.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var route = $"{V2_ROUTE}/questions/syncpackage?LastSync={date}";

            return _webApi.GetAsync<SyncPackage<QuestionModel>>(route);
        }
    }
}
