/*
 * Plain holder for feedback state (a flag, three timestamps, a counter, a message and a score),
 * with no key attribute or comparison method.
 */
using System;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class Feedback
    {
        public bool FirstRequirement { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DatePosted { get; set; }

        public DateTime LastChecked { get; set; }

        public int Counter { get; set; }

        public string Message { get; set; }

        public int Score { get; set; }
    }
}
