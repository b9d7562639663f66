/*
 * Persists a single Feedback record under one key and decides when to ask the user for feedback.
 * ShouldAskFeedback counts distinct UTC days on which it runs. Once the count reaches 20, it asks
 * and switches to FirstRequirement mode. From then on it asks only when DatePosted and LastChecked
 * are both at least 160 days old. Every change goes back to the store through SetFeedback.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.UserFeedback;
using System;

namespace VelraNia.Mobile.Core.UserFeedback
{
    public class FeedbackService : IFeedbackService
    {
        private const string FeedbackKey = "Feedback";

        private readonly IKeyValueStore _kvs;

        public FeedbackService(IKeyValueStore kvs)
        {
            _kvs = kvs;
        }

        public Feedback GetFeedback()
        {
            // On first use a default record is stored, then read back, so callers always get the
            // stored copy.
            if(_kvs.GetObject<Feedback>(FeedbackKey) == null)
                SetFeedback(new Feedback()
                {
                    FirstRequirement = false,
                    DateCreated = DateTime.UtcNow,
                    DatePosted = DateTime.UtcNow,
                    LastChecked = DateTime.UtcNow,
                    Counter = 0,
                    Message = string.Empty,
                    Score = -1
                });

            return _kvs.GetObject<Feedback>(FeedbackKey);
        }

        public void SetFeedback(Feedback feedback)
        {
            _kvs.SetObject<Feedback>(FeedbackKey, feedback);
        }

        public bool ShouldAskFeedback()
        {
            var fb = GetFeedback();

            // If 160 days passed since posting and 160 days passed from last check
            if (fb.FirstRequirement)
            {
                // Both ages must pass. Resetting LastChecked on a prompt keeps later prompts at
                // least 160 days apart.
                if ((DateTime.UtcNow - fb.DatePosted).TotalDays >= 160)
                {
                    if ((DateTime.UtcNow - fb.LastChecked).TotalDays >= 160)
                    {
                        fb.LastChecked = DateTime.UtcNow;
                        SetFeedback(fb);
                        return true;
                    }
                }
            }
            else
            {
                // This is checked before the daily increment. The record starts with Counter 0 and
                // LastChecked set to today, and each later UTC day adds one. After 20 such days,
                // the next call asks.
                if (fb.Counter >= 20)
                {
                    fb.LastChecked = DateTime.UtcNow;
                    fb.FirstRequirement = true;
                    SetFeedback(fb);
                    return true;
                }

                // Comparing dates rather than times means several calls on the same UTC day add
                // only one to the counter.
                if (DateTime.UtcNow.Date > fb.LastChecked.Date)
                {
                    fb.LastChecked = DateTime.UtcNow;
                    fb.Counter++;
                    SetFeedback(fb);
                }

                return false;
            }

            return false;
        }
    }
}
