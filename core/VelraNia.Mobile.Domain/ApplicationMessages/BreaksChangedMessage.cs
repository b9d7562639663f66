/*
 * Immutable message that carries two sequences of clock event breaks, one for breaks started and
 * one for breaks ended, both set once by the constructor.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public class BreaksChangedMessage : ApplicationMessage
    {
        public IEnumerable<ClockEventBreak> BreaksStarted { get; }

        public IEnumerable<ClockEventBreak> BreaksEnded { get; }

        public BreaksChangedMessage(object sender, IEnumerable<ClockEventBreak> breaksStarted, IEnumerable<ClockEventBreak> breaksEnded)
            : base(sender)
        {
            // A null argument becomes an empty sequence, so handlers can enumerate both properties
            // without checking for null.
            BreaksStarted = breaksStarted ?? Enumerable.Empty<ClockEventBreak>();
            BreaksEnded = breaksEnded ?? Enumerable.Empty<ClockEventBreak>();
        }
    }
}
