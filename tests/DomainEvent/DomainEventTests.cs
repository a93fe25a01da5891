/*
 * Checks two paths for domain events. In process mode, the static DomainEvent passes a raised
 * event only to handlers of that event's type. A DomainEventDispatcher stops calling a handler
 * once more than seven days have passed since it was registered. The second test moves the clock
 * through TimeProvider and restores the real clock in a finally block, so a failed assertion
 * cannot leave the clock fixed.
 */
using System;
using System.Collections.Generic;
using DomainEvent;
using SupportLibrary.Helpers;
using Xunit;

namespace Backend.Tests.DomainEvent
{
    public class DomainEventTests
    {
        private class TestEvent : IDomainEvent
        {
            public string Text { get; set; }
        }

        private class OtherEvent : IDomainEvent
        {
        }

        private class RecordingHandler : IHandlesDomainEvent<TestEvent>
        {
            public List<string> Received { get; } = new List<string>();
            public string Id { get; set; }
            public void Handle(TestEvent args) => Received.Add(args.Text);
        }

        [Fact]
        public void InProcessModeARegisteredHandlerReceivesTheRaisedEvent()
        {
            // The mode and the dispatcher are static, and this test does not reset them
            // afterwards.
            global::DomainEvent.DomainEvent.SetMode(global::DomainEvent.DomainEvent.AppModes.Process);
            global::DomainEvent.DomainEvent.EventDispatcher = new DomainEventDispatcher();
            var handler = new RecordingHandler { Id = "page-1" };
            global::DomainEvent.DomainEvent.RegisterDomainHandler(handler);

            global::DomainEvent.DomainEvent.Raise(new TestEvent { Text = "stamp saved" });
            // RecordingHandler handles only TestEvent, so this raise must add nothing to Received.
            global::DomainEvent.DomainEvent.Raise(new OtherEvent());

            Assert.Equal(new[] { "stamp saved" }, handler.Received);
        }

        [Fact]
        public void HandlerRegisteredMoreThanAWeekAgoIsDropped()
        {
            var dispatcher = new DomainEventDispatcher();
            var handler = new RecordingHandler { Id = "page-2" };
            try
            {
                TimeProvider.SetCurrentDateTime(new DateTime(2024, 3, 1, 12, 0, 0));
                dispatcher.RegisterDomainHandler(handler);

                // Exactly seven days after registration the handler still runs; one second later
                // it no longer does, so a full seven days still counts.
                TimeProvider.SetCurrentDateTime(new DateTime(2024, 3, 8, 12, 0, 0));
                dispatcher.Raise(new TestEvent { Text = "after seven days" });
                TimeProvider.SetCurrentDateTime(new DateTime(2024, 3, 8, 12, 0, 1));
                dispatcher.Raise(new TestEvent { Text = "after more than seven days" });
            }
            finally
            {
                TimeProvider.CurrentTime = new TimeProvider.CurrentTimeProvider();
            }

            Assert.Equal(new[] { "after seven days" }, handler.Received);
        }
    }
}
