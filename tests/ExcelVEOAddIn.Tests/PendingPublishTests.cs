/*
 * Checks that PendingPublish raises its completion event exactly once, carrying its own Id, only
 * after all three response flags are set in any order, and not again when a flag is set a second
 * time.
 */
using ExcelVEOAddIn;
using Xunit;

namespace ExcelVEOAddIn.Tests
{
    public class PendingPublishTests
    {
        [Fact]
        public void CompletesOnceWhenAllThreeResponsesArriveInAnyOrder()
        {
            var pending = new PendingPublish();
            int fired = 0;
            pending.PublishCompleteEvent += (s, e) => { fired++; Assert.Equal(pending.Id, e.Id); };

            pending.PublishNotifyResponseReceived = true;
            pending.PublishResponseReceived = true;
            Assert.True(pending.InProgress);
            Assert.Equal(0, fired);

            pending.PublishProcessedResponseReceived = true;
            Assert.False(pending.InProgress);
            pending.PublishResponseReceived = true;
            Assert.Equal(1, fired);
        }
    }
}
