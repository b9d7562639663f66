/*
 * Maps a user's survey answer from the UI model to a Response entity, supporting that direction
 * only.
 */
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI.Attestation.Models;
using System;

namespace VelraNia.Mobile.Core.Attestation
{
    public class ResponseDomainUIMapper : IDomainMapper<Response, UserResponse>
    {
        Response IDomainMapper<Response, UserResponse>.MapToEntity(UserResponse model)
        {
            return new Response
            {
                QuestionId = model.QuestionId,
                ChoiceId = model.ChoiceId,
                Value = model.Text
            };
        }

        /// <summary>
        /// Responses are never converted back into UI models, so this direction always throws.
        /// </summary>
        UserResponse IDomainMapper<Response, UserResponse>.MapToModel(Response entity)
        {
            throw new NotSupportedException();
        }
    }
}
